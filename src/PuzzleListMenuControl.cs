/*
 * Shows one page of puzzle buttons for a chapter numbered from 1. Start colours the buttons and
 * loads each puzzle's saved state, and animates in only the page for the current chapter.
 * GoToPuzzle records the choice and saves. It then asks the chapter menu to hide before loading
 * the puzzle's scene.
 */
using UnityEngine;

public class PuzzleListMenuControl : MenuControl
{
	public const int PuzzleCount = 16;
	
	public SpriteRenderer iconRenderer;
	public TextMesh titleLabel;
	public StateButton[] puzzleButtons;
	public ChapterMenuControl chapterMenu;
	public int chapterIndex;
	
	public Sprite[] iconSprites;
	public string[] chapterTitles = { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X" };
	
	void Start()
	{
		// Colours, titles and icons are zero-based, so chapter 1 uses index 0 and title "I";
		// chapterList is indexed by chapterIndex itself.
		int ci = chapterIndex - 1;
		BlockColor color = (BlockColor)ci;
		Color textColor = Block.ColorForId(color);
		
		foreach (StateButton button in puzzleButtons)
		{
			button.colorId = color;
			button.label.color = textColor;
			button.pearlRenderer.color = textColor;

			string puzzleName = GameControl.instance.GetPuzzleName(chapterIndex, button.itemIndex);
			if (puzzleName != null)
			{
				PuzzleData data = GameControl.instance.GetPuzzleData(puzzleName);
				// A saved, unlocked state is applied. Otherwise, every slot except the first
				// (itemIndex 0) is locked, and the first keeps whatever state it already had.
				if (data != null && data.state != ProgressState.Locked)
				{
					button.moonPearl = data.moonPearl;
					button.state = data.state;
				}
				else if (button.itemIndex > 0)
				{
					button.state = ProgressState.Locked;
				}
			}
			button.action = new ButtonDelegateAction(GoToPuzzle);
			
			Chapter cd = GameControl.instance.chapterList[chapterIndex];
			// Slots beyond the chapter's puzzle count are forced to Locked, overriding any state
			// set above.
			if (button.itemIndex >= cd.puzzleNames.Count)
				button.state = ProgressState.Locked;
		}
		
		titleLabel.text = chapterTitles[ci];
		iconRenderer.sprite = iconSprites[ci];
		// Swaps in the menu sprite of the same name from MetaCam, so the icon matches the menu
		// resolution.
		iconRenderer.sprite = MetaCam.instance.sprites.GetMenuSpriteByName(iconRenderer.sprite.name);
		
		if (GameControl.instance.currentChapterIndex == chapterIndex)
			Show();
	}
	
	public override void Show()
	{
		Color iconColor = iconRenderer.color;
		iconColor.a = 0;
		iconRenderer.color = iconColor;
		
		LeanTween.alpha(iconRenderer.gameObject, 0.5f, 0.3f).setDelay(0.4f);

		Color textColor = titleLabel.color;
		textColor.a = 0;
		titleLabel.color = textColor;
		
		LeanTween.value(titleLabel.gameObject, OnUpdateLabelAlpha, 0, 0.5f, 0.3f).setDelay(0.1f);

		Vector3 pos = titleLabel.transform.localPosition;
		// The title starts 0.1 units higher and eases back to its place over one second while
		// fading in.
		titleLabel.transform.localPosition += new Vector3(0, 0.1f);
		LeanTween.moveLocal(titleLabel.gameObject, pos, 1f).setEase(LeanTweenType.easeInOutCubic);
		
		ShowStateButtons(puzzleButtons, 0f);
	}
	
	public void Hide(System.Action onComplete)
	{
		LeanTween.alpha(iconRenderer.gameObject, 0, 0.3f).setDelay(0.1f);
		
		LeanTween.value(titleLabel.gameObject, OnUpdateLabelAlpha, 0.5f, 0, 0.3f);
		
		HideStateButtons(puzzleButtons, 0.2f);
	}
	
	public void Hide(System.Action onComplete, int itemIndex)
	{
		LeanTween.alpha(iconRenderer.gameObject, 0, 0.3f).setDelay(0.1f);
		
		LeanTween.value(titleLabel.gameObject, OnUpdateLabelAlpha, 0.5f, 0, 0.3f);
		
		// itemIndex goes to HideStateButtons, which receives the tapped button's index, with no
		// delay.
		HideStateButtons(puzzleButtons, itemIndex, 0f);
	}
	
	void GoToPuzzle(Button button)
	{
		StateButton stateButton = (StateButton)button;
		GameControl.instance.currentPuzzleName = GameControl.instance.GetPuzzleName(chapterIndex, stateButton.itemIndex);
		if (GameControl.instance.currentPuzzleName != null)
		{
			GameControl.instance.Save();

			// The whole chapter menu hides, not just this page, and its completion calls
			// ShowPuzzle.
			chapterMenu.Hide(new System.Action(ShowPuzzle), stateButton.itemIndex);
			Music.instance.FadeOut(0.5f);
		}
		else
		{
			Debug.Log("No puzzle at " + (stateButton.itemIndex + 1) + " in Chapter " + GameControl.instance.currentChapterIndex + "! ");
		}
	}
	
	void ShowPuzzle()
	{
		// The puzzle name doubles as the name of the scene that is loaded.
		Application.LoadLevel(GameControl.instance.currentPuzzleName);
	}
	
	public void OnUpdateLabelAlpha(float a)
	{
		Color color = titleLabel.color;
		color.a = a;
		titleLabel.color = color;
	}
}
