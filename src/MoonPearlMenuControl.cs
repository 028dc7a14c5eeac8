/*
 * Shows a grid of pearls and a single chapter button that unlocks only once every pearl is earned.
 * Each pearl stands for one puzzle and is lit white when that puzzle's moon pearl is earned, black
 * otherwise. Start counts the pearls and decides the chapter button's state; on the first visit
 * after all pearls are earned, it saves chapter 10 as unlocked and sets unlockChapterOnShow. It
 * then calls Show, which fades everything in and hands off to OnCompleteShow through the chapter
 * button's show callback. OnCompleteShow either runs the unlock or completion coroutine or
 * releases Button.CurrentControl directly. Hide and the navigation handlers fade the menu out and
 * replace this object with the main or chapter menu.
 */
using UnityEngine;
using System.Collections;

public class MoonPearlMenuControl : MenuControl
{
	public Button audioButton;
	public Button backButton;
	public AudioDrawer audioDrawer;
	public ChapterButton chapterButton;
	public MainMenuControl mainMenuPrefab;
	public ChapterMenuControl chapterMenuPrefab;
	public Transform pearlsTransform;
	public GameObject glow;
	public Ditty unlockDittyPrefab;
	public AudioClip unlockSound;
	public AudioClip completeSound;
	
	public static Color BackgroundColor = new Color(0.2078f, 0.2157f, 0.2275f);
	
	/// <summary>
	/// Set only in Start, on the visit where chapter 10 first becomes unlocked; it lengthens Show's
	/// timings and routes OnCompleteShow to UnlockChapterCoroutine.
	/// </summary>
	bool unlockChapterOnShow = false;
	
	void Start()
	{
		audioButton.action = new ButtonDelegateAction(audioDrawer.Show);
		backButton.action = new ButtonDelegateAction(GoBack);
		chapterButton.action = new ButtonDelegateAction(GoToChapter);

		GameControl gc = GameControl.instance;
		
		int total = 0;
		int count = 0;
		// Each child of pearlsTransform is a group for chapter i + 1, and each grandchild j is
		// puzzle slot j of that chapter, so group 0, pearl 2 reads GetPuzzleName(1, 2).
		for (int i = 0; i < pearlsTransform.childCount; i++)
		{
			Transform child = pearlsTransform.GetChild(i);
			for (int j = 0; j < child.childCount; j++)
			{
				SpriteRenderer pearlRenderer = child.GetChild(j).GetComponent<SpriteRenderer>();
				PuzzleData data = gc.GetPuzzleData(gc.GetPuzzleName(i + 1, j));
				// A puzzle with no saved data counts as having no pearl; the colour starts fully
				// transparent so Show can fade it in.
				bool moonPearl = data != null ? data.moonPearl : false;
				pearlRenderer.color = Util.ClearAlpha(moonPearl ? Color.white : Color.black);
				Util.SyncMenuSpriteRenderer(pearlRenderer);
				if (moonPearl) count++;
				total++;
			}
		}

		// With no pearls at all, count equals total, so an empty grid is treated as complete.
		if (count < total)
		{
			chapterButton.state = ProgressState.Locked;
		}
		else
		{
			string name = gc.GetChapterName(10);
			ChapterData data = gc.GetChapterData(name);
			// The button is shown locked for now while Unsolved is saved, so the unlock animation
			// plays on this visit only and later visits read the saved state.
			if (data == null || data.state == ProgressState.Locked)
			{
				chapterButton.state = ProgressState.Locked;
				unlockChapterOnShow = true;
				gc.SetChapterState(name, ProgressState.Unsolved);
				gc.Save();
			}
			else
			{
				// While chapter 10 awaits its completion animation, the button keeps its current
				// state so CompleteChapterCoroutine can animate the change through Complete.
				if (gc.chapterToComplete != 10) chapterButton.state = data.state;
				chapterButton.moonPearl = data.moonPearl;
			}
		}
		
		Show();
	}

	public override void Show()
	{
		float duration = 0.5f;
		float delay = 0.6f;
		
		if (unlockChapterOnShow)
		{
			duration = 1;
			// The 5 second delay on the unlock visit holds the other buttons back while the unlock
			// ditty plays.
			delay = 5;
			Instantiate(unlockDittyPrefab);
		}
		
		// The buttons stay non-interactive until their tweens finish and call OnShow.
		audioButton.interactive = false;
		audioButton.spriteRenderer.color = Util.ClearAlpha(audioButton.spriteRenderer.color);
		LeanTween.alpha(audioButton.gameObject, 1, 0.4f).setDelay(delay).setOnComplete(audioButton.OnShow);

		backButton.interactive = false;
		ScreenAnchor backAnchor = backButton.GetComponent<ScreenAnchor>();
		LeanTween.value(backButton.gameObject, backAnchor.OnUpdateOffset, backAnchor.offset, -backAnchor.offset, 0.2f).setDelay(delay).setOnComplete(backButton.OnShow);

		// OnCompleteShow runs only when the chapter button's own show animation finishes, so the
		// unlock and complete steps follow it.
		chapterButton.Show(0.8f, new System.Action(OnCompleteShow));

		SpriteRenderer gr = glow.GetComponent<SpriteRenderer>();
		gr.color = Util.ClearAlpha(gr.color);
		
		for (int i = 0; i < pearlsTransform.childCount; i++)
		{
			Transform child = pearlsTransform.GetChild(i);
			
			for (int j = 0; j < child.childCount; j++)
			{
				LeanTween.alpha(child.GetChild(j).gameObject, 1, duration).setDelay(Random.value * 0.3f);
			}
		}
		
		// Claiming Button.CurrentControl blocks other button input until OnCompleteShow or one of
		// the coroutines sets it back to null.
		Button.CurrentControl = this;
	}
	
	void OnCompleteShow()
	{
		if (unlockChapterOnShow)
		{
			StartCoroutine(UnlockChapterCoroutine());
		}
		else
		{
			if (chapterButton.state != ProgressState.Locked)
			{
				ShowButtonGlow();
			}
			
			GameControl gc = GameControl.instance;
			if (gc.chapterToComplete == 10)
			{
				// The flag is cleared and saved before the animation starts, so the completion
				// plays once.
				gc.chapterToComplete = -1;
				gc.Save();
				StartCoroutine(CompleteChapterCoroutine());
			}
			else
			{
				Button.CurrentControl = null;
			}
		}
	}
	
	IEnumerator CompleteChapterCoroutine()
	{
		yield return new WaitForSeconds(0.5f);
		GameControl gc = GameControl.instance;
		ChapterData data = gc.GetChapterData(gc.GetChapterName(10));
		if (data != null)
		{
			// The button animates to whatever state was saved for chapter 10; if no data exists,
			// only input is released.
			chapterButton.Complete(data.state);
			AudioSource.PlayClipAtPoint(completeSound, Vector3.zero);
		}
		Button.CurrentControl = null;
	}
	
	IEnumerator UnlockChapterCoroutine()
	{
		yield return new WaitForSeconds(2);
		chapterButton.Unlock();
		AudioSource.PlayClipAtPoint(unlockSound, Vector3.zero);
		ShowButtonGlow();
		Button.CurrentControl = null;
	}
	
	void ShowButtonGlow()
	{
		glow.SetActive(true);
		// The glow fades to 0.5 over 3 seconds and then hands off to the endless pulse.
		LeanTween.alpha(glow, 0.5f, 3).setOnComplete(OnCompleteShowGlow);
	}
	
	void OnCompleteShowGlow()
	{
		// A loop count of -1 pulses between 0.5 and 0.3 until Hide cancels the tween.
		LeanTween.alpha(glow, 0.3f, 3).setLoopPingPong().setLoopCount(-1);
	}
	
	/// <summary>
	/// growChapterButton is passed to chapterButton.Hide and is true only when entering the
	/// chapter; base.Hide receives the callback and the next background colour.
	/// </summary>
	public void Hide(System.Action onComplete, Color bgColor, bool growChapterButton)
	{
		float chapterButtonDuration = 0.2f;
		
		audioButton.interactive = false;
		LeanTween.alpha(audioButton.gameObject, 0, 0.4f);

		backButton.interactive = false;
		ScreenAnchor backAnchor = backButton.GetComponent<ScreenAnchor>();
		LeanTween.value(backButton.gameObject, backAnchor.OnUpdateOffset, backAnchor.offset, -backAnchor.offset, 0.4f);
		LeanTween.alpha(backButton.gameObject, 0, 0.4f);
		
		chapterButton.Hide(chapterButtonDuration, growChapterButton);
		
		if (glow.activeSelf)
		{
			// The glow is active only if ShowButtonGlow ran; cancelling stops the pulse, which
			// would otherwise override the fade-out.
			LeanTween.cancel(glow);
			LeanTween.alpha(glow, 0, 0.4f);
		}
		
		for (int i = 0; i < pearlsTransform.childCount; i++)
		{
			Transform child = pearlsTransform.GetChild(i);

			for (int j = 0; j < child.childCount; j++)
			{
				LeanTween.alpha(child.GetChild(j).gameObject, 0, 0.2f).setDelay(Random.value * 0.2f);
			}
		}

		base.Hide(onComplete, bgColor);
	}

	void GoBack(Button button)
	{
		GameControl gc = GameControl.instance;
		
		LeanTween.moveLocalY(gameObject, -0.5f, 0.5f).setEase(LeanTweenType.easeInCubic).setDelay(0.1f);
		
		// An index of -1 means no chapter was open, so the back button returns to the main menu.
		// Otherwise the chapter menu is tinted with that chapter's colour, using zero-based ids:
		// chapter 3 uses BlockColor 2.
		if (gc.currentChapterIndex == -1)
		{
			Hide(new System.Action(ShowMainMenu), MainMenuControl.BackgroundColor, false);
		}
		else
		{
			Color bgColor = Block.ColorForId((BlockColor)(gc.currentChapterIndex - 1));
			Hide(new System.Action(ShowChapterMenu), bgColor, false);
		}
	}
	
	void GoToChapter(Button button)
	{
		StateButton stateButton = (StateButton)button;
		GameControl gc = GameControl.instance;
		// The chosen chapter is saved before hiding so the chapter menu opens on it.
		gc.currentChapterIndex = stateButton.itemIndex;
		gc.Save();
		Hide(new System.Action(ShowChapterMenu), Block.ColorForId((BlockColor)(stateButton.itemIndex - 1)), true);
	}
	
	void ShowChapterMenu()
	{
		Destroy(gameObject);
		Instantiate(chapterMenuPrefab);
	}
	
	void ShowMainMenu()
	{
		Destroy(gameObject);
		Instantiate(mainMenuPrefab);
	}

	void Update()
	{
		// Escape acts as back only while the back button is interactive, so it cannot trigger
		// navigation during an animation.
		if (Input.GetKeyDown(KeyCode.Escape) && backButton.interactive)
		{
			GoBack(null);
		}
	}
}
