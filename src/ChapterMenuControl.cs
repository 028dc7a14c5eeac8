/*
 * Builds the chapter screen: one puzzle-list page per unlocked chapter, paged by PageControl, with
 * back, audio and moon buttons around it. Start creates the pages, Show fades the buttons in, and
 * OnCompleteShow re-enables paging. Page moves blend the camera background between the two
 * chapters' colors. The two Hide overloads fade everything out, one toward a given background
 * color and one timed from a tapped puzzle button. GoToMainMenu clears the current chapter, saves,
 * and replaces this screen with a new main menu.
 */
using UnityEngine;
using System.Collections;

// The chapter screen. It contains the audio drawer 
// and back button as well. And also changes the background color of the game.
public partial class ChapterMenuControl : MenuControl {
	
	public Button backButton;
	public Button audioButton;
	public Button moonButton;
	
	public AudioDrawer audioDrawer;
	
	// Instantiating a prefab
	public PuzzleListMenuControl puzzleListPrefab;
	public MainMenuControl mainMenuPrefab;
	public PageControl pageControl;
	
	private PuzzleListMenuControl currentPuzzleListControl {
		get { return (PuzzleListMenuControl)pageControl.currentPage; }
	}
	
	private void Start() {
		backButton.action = GoToMainMenu;
		audioButton.action = audioDrawer.Show;
		moonButton.action = GoToMoonPearlMenu;
		
		// chapterMenu here, and chapterIndex in the loop, are set on the prefab just before each
		// Instantiate, so each copy is made from those values.
		puzzleListPrefab.chapterMenu = this;
		
		GameControl gc = GameControl.instance;
		
		ArrayList pages = new ArrayList(10);
		int currentPage = 0;

		// Index 0 is skipped, and a chapter gets a page only if it has data and a state above
		// Locked. Example: if chapters 1 and 3 qualify and currentChapterIndex is 3, there are two
		// pages and currentPage is 1.
		for (int i = 1; i < gc.chapterList.Count; i++) {
			Chapter chapter = gc.chapterList[i];
			ChapterData data = gc.GetChapterData(chapter.name);
			if (data != null && data.state > ProgressState.Locked) {
				puzzleListPrefab.chapterIndex = i;
				
				PuzzleListMenuControl control = (PuzzleListMenuControl)Instantiate(puzzleListPrefab);
				pages.Add(control);
				
				if (gc.currentChapterIndex == i) {
					currentPage = pages.Count - 1;
				}
			}
		}

		pageControl.pages = (MenuControl[])pages.ToArray(typeof(MenuControl));
		pageControl.currentIndex = currentPage;
		pageControl.onMove = OnPageControlMove;
		
		Show();
	}
	
	private void OnPageControlMove (int ai, int bi, float t) {
		// Chapters start at 1, so subtracting one maps chapter i to BlockColor i-1; t blends from
		// page ai's color to page bi's.
		ai = ((PuzzleListMenuControl)pageControl.pages[ai]).chapterIndex - 1;
		bi = ((PuzzleListMenuControl)pageControl.pages[bi]).chapterIndex - 1;
		Camera.main.backgroundColor = Color.Lerp( Block.ColorForId((BlockColor)ai), Block.ColorForId((BlockColor)bi), t );
	}
	
	public override void Show() {
		backButton.interactive = false;
		Color c = backButton.spriteRenderer.color;
		c.a = 0;
		backButton.spriteRenderer.color = c;
		// The back button's completion restores only its own input; the audio button's completion
		// runs OnCompleteShow, which also re-enables paging.
		LeanTween.alpha(backButton.gameObject, 1, 0.4f).setDelay(0.7f).setOnComplete(backButton.OnShow);
		
		audioButton.interactive = false;
		c = audioButton.spriteRenderer.color;
		c.a = 0;
		audioButton.spriteRenderer.color = c;
		LeanTween.alpha(audioButton.gameObject, 1, 0.4f).setDelay(0.7f).setOnComplete(OnCompleteShow);
		
		moonButton.interactive = false;
		ScreenAnchor anchor = moonButton.GetComponent<ScreenAnchor>();
		// The anchor offset is tweened to its negation, and Hide does the same, so each call
		// mirrors the offset once more.
		LeanTween.value(moonButton.gameObject, anchor.OnUpdateOffset, anchor.offset, -anchor.offset, 0.2f).setDelay(0.7f).setOnComplete(moonButton.OnShow);
		
		pageControl.interactive = false;
		pageControl.indicator.Show(0.3f);
	}
	
	private void OnCompleteShow() {
		pageControl.interactive = true;
		audioButton.interactive = true;
		pageControl.interactive = true;
	}

	// Fade out all the UIs
	public override void Hide (System.Action onComplete, Color bgColor) {
		float hideDelay = 0.4f;
		
		backButton.interactive = false;
		LeanTween.alpha(backButton.gameObject, 0, 0.4f).setDelay(hideDelay);
		
		audioButton.interactive = false;
		LeanTween.alpha(audioButton.gameObject, 0, 0.4f).setDelay(hideDelay);
		
		moonButton.interactive = false;
		ScreenAnchor anchor = moonButton.GetComponent<ScreenAnchor>();
		LeanTween.value(moonButton.gameObject, anchor.OnUpdateOffset, anchor.offset, -anchor.offset, 0.4f);
		LeanTween.alpha(moonButton.gameObject, 0, 0.4f);
		
		// The current page fades on its own, while base.Hide receives onComplete and the target
		// background color.
		currentPuzzleListControl.Hide (null);
		pageControl.indicator.Hide (hideDelay);
		pageControl.interactive = false;
		
		base.Hide(onComplete, bgColor);
	}

	// chapter menu fades away
	public void Hide (System.Action onComplete, int itemIndex) {
		// Every fade below waits for this delay, computed from itemIndex and the page's puzzle
		// button count.
		float hideDelay = GetHideStateButtonDelay (itemIndex, itemIndex, currentPuzzleListControl.puzzleButtons.Length, 0f);
		
		backButton.interactive = false;
		LeanTween.alpha(backButton.gameObject, 0, 0.4f).setDelay(hideDelay);
		
		audioButton.interactive = false;
		LeanTween.alpha(audioButton.gameObject, 0, 0.4f).setDelay(hideDelay);
		
		moonButton.interactive = false;
		ScreenAnchor anchor = moonButton.GetComponent<ScreenAnchor>();
		LeanTween.value(moonButton.gameObject, anchor.OnUpdateOffset, anchor.offset, -anchor.offset, 0.4f).setDelay(hideDelay);
		
		currentPuzzleListControl.Hide(null, itemIndex);
		pageControl.indicator.Hide (0.4f);
		pageControl.interactive = false;
		
		Color currentBG = Camera.main.backgroundColor;
		// The target is the puzzle background for the current chapter, shifted by one as in
		// OnPageControlMove; onComplete runs only when this camera tween ends, 0.2 seconds after
		// the button fades begin.
		Color endBG = WallGrid.BackgroundColorForId( (BlockColor)(GameControl.instance.currentChapterIndex-1) );
		
		LeanTween.value(Camera.main.gameObject, MenuControl.OnUpdateCameraBG, currentBG, endBG, 0.3f).setDelay(hideDelay + 0.2f).setOnComplete( onComplete );
	}

	// Make the chapterControl disappear and main menu appear
    private void GoToMainMenu(Button button) {
		// -1 means no chapter is selected, and it is saved before the fade starts.
		GameControl.instance.currentChapterIndex = -1;
		GameControl.instance.Save();
		
		Hide (ShowMainMenu, MainMenuControl.BackgroundColor);
	}
	
	private void ShowMainMenu () {
		// Runs once the hide finishes; this screen is destroyed and a fresh main menu is
		// instantiated in its place.
		Destroy(gameObject);
		
		Instantiate(mainMenuPrefab);
	}
	
	private void Update() {
		// Escape goes back only while the back button accepts input, so it is ignored during the
		// fades.
		if( Input.GetKeyDown(KeyCode.Escape) && backButton.interactive ) {
			GoToMainMenu(null);
		}
	}
}
