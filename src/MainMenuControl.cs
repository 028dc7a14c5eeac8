/*
 * Drives the main menu. On start it wires the button actions, sets each chapter button's state
 * from saved chapter data and animates the title and buttons in. When the audio button's fade-in
 * ends, it plays a pending chapter completion and then a pending unlock; after completing chapter
 * 9 with nothing to unlock, it moves on to the moon pearl menu. Leaving fades everything out and
 * tweens the camera background; on completion it destroys this object and instantiates the next
 * menu prefab. Button.CurrentControl is set to this during the intro and cleared when the sequence
 * ends.
 */
using UnityEngine;
using System.Collections;
using System;
using TouchScript.Gestures;

public class MainMenuControl : MenuControl
{
	public Button infoButton;
	public Button moonButton;
	public Button audioButton;
	public AudioDrawer audioDrawer;

	public GameObject title;
	public StateButton[] chapterButtons;

	public ChapterMenuControl chapterMenuPrefab;
	public GameObject infoMenuPrefab;

	public AudioClip completeSound;
	public AudioClip unlockSound;

	/// <summary>
	/// The loader and GoToInfoMenu also use this as the camera background for this menu.
	/// </summary>
	public static Color BackgroundColor = new Color(0.9686f, 0.9569f, 0.9765f);
	
	void Start()
	{
		Util.SyncMenuSpriteRenderer(title.GetComponent<SpriteRenderer>());
		
		infoButton.action = GoToInfoMenu;
		audioButton.action = audioDrawer.Show;
		moonButton.action = GoToMoonPearlMenu;
		
		GameControl gc = GameControl.instance;
		foreach (StateButton button in chapterButtons)
		{
			button.action = GoToChapter;
			
			// A missing chapter name or missing chapter data falls through to the Locked default
			// below the loop body.
			string cName = gc.GetChapterName(button.itemIndex);
			if (cName != null)
			{
				ChapterData cData = gc.GetChapterData(cName);
				if (cData != null)
				{
					button.moonPearl = cData.moonPearl;
					// A chapter pending completion shows as Unsolved and one pending unlock as
					// Locked, so the later coroutines animate the change from those states.
					if (gc.chapterToComplete == button.itemIndex)
					{
						button.state = ProgressState.Unsolved;
					}
					else if (gc.chapterToUnlock == button.itemIndex)
					{
						button.state = ProgressState.Locked;
					}
					else
					{
						button.state = cData.state;
					}
					
					// Skips the Locked default, which is reached only when the name or data is
					// missing.
					continue;
				}
			}
			
			button.state = ProgressState.Locked;
		}
		
		Show();
	}

	public override void Show()
	{
		float infoDelay = 0.7f;
		float chapterDelay = 0f;

		SpriteRenderer titleSprite = title.GetComponent<SpriteRenderer>();
		titleSprite.color = Util.ClearAlpha(titleSprite.color);
		
		Vector3 titlePos = title.transform.localPosition;
		
		GameControl gc = GameControl.instance;
		// A chapterToComplete of 0 selects the long intro and is reset to -1 so it plays once. The
		// title starts at the centre and glides to its placed position over 4.5 s after 1 s; the
		// info and audio buttons wait 5.5 s and the chapter buttons 4 s.
		if (gc.chapterToComplete == 0)
		{
			gc.chapterToComplete = -1;
			
			infoDelay = 5.5f;
			chapterDelay = 4f;
			
			title.transform.localPosition = new Vector3(0, 0);
			
			LeanTween.moveLocal(title, titlePos, 4.5f).setEase(LeanTweenType.easeInOutCubic).setDelay(1f);
			LeanTween.alpha(title, 1f, 2f).setDelay(0.5f);
		}
		else
		{
			LeanTween.alpha(title, 1f, 0.8f).setDelay(0.2f);
			// Otherwise the title starts 0.1 units above its placed position and settles back down
			// as it fades in.
			title.transform.localPosition += new Vector3(0f, 0.1f);
			LeanTween.moveLocal(title, titlePos, 1f).setEase(LeanTweenType.easeInOutCubic);
		}
		
		infoButton.interactive = false;
		infoButton.spriteRenderer.color = Util.ClearAlpha(infoButton.spriteRenderer.color);
		LeanTween.alpha(infoButton.gameObject, 0.5f, 0.4f).setDelay(infoDelay).setOnComplete(infoButton.OnShow);
		
		audioButton.interactive = false;
		audioButton.spriteRenderer.color = Util.ClearAlpha(audioButton.spriteRenderer.color);
		// Only this tween's completion calls OnCompleteShow, so the completion and unlock sequence
		// starts after the audio button has faded in.
		LeanTween.alpha(audioButton.gameObject, 0.5f, 0.4f).setDelay(infoDelay).setOnComplete(OnCompleteShow);

		moonButton.interactive = false;
		ScreenAnchor anchor = moonButton.GetComponent<ScreenAnchor>();
		// The moon button slides in by tweening its anchor offset from offset to its negative.
		LeanTween.value(moonButton.gameObject, anchor.OnUpdateOffset, anchor.offset, -anchor.offset, 0.2f).setDelay(infoDelay).setOnComplete(moonButton.OnShow);
		
		MenuControl.ShowStateButtons(chapterButtons, chapterDelay);
		
		Button.CurrentControl = this;
	}

	void OnCompleteShow()
	{
		audioButton.interactive = true;

		GameControl gc = GameControl.instance;
		// Only indexes 1 to 9 count as pending; the coroutines use them as
		// chapterButtons[index-1].
		if (gc.chapterToComplete >= 1 && gc.chapterToComplete <= 9)
		{
			StartCoroutine(CompleteChapterCoroutine());
		}
		else if (gc.chapterToUnlock >= 1 && gc.chapterToUnlock <= 9)
		{
			StartCoroutine(UnlockChapterCoroutine());
		}
		else
		{
			Button.CurrentControl = null;
		}
	}

	IEnumerator CompleteChapterCoroutine()
	{
		yield return new WaitForSeconds(0.5f);

		GameControl gc = GameControl.instance;
		
		int chapIdx = gc.chapterToComplete;
		// The pending index is cleared and saved before the button animates, so the saved data no
		// longer holds it once the animation starts.
		gc.chapterToComplete = -1;
		gc.Save();

		ChapterData cDat = gc.GetChapterData(gc.GetChapterName(chapIdx));
		if (cDat != null)
		{
			// Chapter n's button is element n-1; completing chapter 3, for example, animates
			// chapterButtons[2].
			chapterButtons[chapIdx-1].Complete(cDat.state);
			
			AudioSource.PlayClipAtPoint(completeSound, Vector3.zero);
		}

		if (gc.chapterToUnlock >= 1 && gc.chapterToUnlock <= 9)
		{
			StartCoroutine(UnlockChapterCoroutine());
		}
		else if (chapIdx == 9)
		{
			StartCoroutine(WaitToGoToMoonPearl());
		}
		else
		{
			Button.CurrentControl = null;
		}
	}

	IEnumerator UnlockChapterCoroutine()
	{
		yield return new WaitForSeconds(0.5f);

		GameControl gc = GameControl.instance;

		int chapIdx = gc.chapterToUnlock;
		gc.chapterToUnlock = -1;
		gc.Save();

		chapterButtons[chapIdx-1].Unlock();

		AudioSource.PlayClipAtPoint(unlockSound, Vector3.zero);

		yield return new WaitForSeconds(0.25f);

		Button.CurrentControl = null;
	}

	IEnumerator WaitToGoToMoonPearl()
	{
		yield return new WaitForSeconds(0.5f);

		Button.CurrentControl = null;

		GoToMoonPearlMenu(null);
	}

	/// <summary>
	/// Used when entering a chapter, where itemIndex is zero-based. The info and audio buttons fade
	/// with the chosen button's delay, then the background tweens to that block colour. With 9
	/// buttons and itemIndex 2: delayFrames = max(6, 2) = 6, so 6×0.05 = 0.3, plus 0.1 for the
	/// goal, gives 0.4 s; the background starts at 0.6 s.
	/// </summary>
	public void Hide(Action onComplete, int itemIndex)
	{
		float delay = MenuControl.GetHideStateButtonDelay(itemIndex, itemIndex, chapterButtons.Length, 0f);
		
		LeanTween.alpha(title, 0f, 0.8f);
		
		infoButton.interactive = false;
		LeanTween.alpha(infoButton.gameObject, 0f, 0.4f).setDelay(delay);
		
		audioButton.interactive = false;
		LeanTween.alpha(audioButton.gameObject, 0f, 0.4f).setDelay(delay);
		
		moonButton.interactive = false;
		ScreenAnchor anchor = moonButton.GetComponent<ScreenAnchor>();
		LeanTween.value(moonButton.gameObject, anchor.OnUpdateOffset, anchor.offset, -anchor.offset, 0.4f).setDelay(delay);
		
		MenuControl.HideStateButtons(chapterButtons, itemIndex, 0f);
		
		Color bgColor = Camera.main.backgroundColor;
		Color blockColor = Block.ColorForId((BlockColor)itemIndex);
		
		LeanTween.value(Camera.main.gameObject, OnUpdateCameraBG, bgColor, blockColor, 0.3f).setDelay(delay+0.2f).setOnComplete(onComplete);
	}

	/// <summary>
	/// Generic hide. Info and audio fade after 0.4 s, the moon button slides and fades at once, and
	/// chapter buttons hide 0.05 s apart in order. The base class then tweens the background and
	/// calls onComplete.
	/// </summary>
	public override void Hide(Action onComplete, Color bgColor)
	{
		float delay = 0.4f;

		LeanTween.alpha(title, 0f, 0.8f);
		
		infoButton.interactive = false;
		LeanTween.alpha(infoButton.gameObject, 0f, 0.4f).setDelay(delay);
		
		audioButton.interactive = false;
		LeanTween.alpha(audioButton.gameObject, 0f, 0.4f).setDelay(delay);
		
		moonButton.interactive = false;
		ScreenAnchor anchor = moonButton.GetComponent<ScreenAnchor>();
		LeanTween.value(moonButton.gameObject, anchor.OnUpdateOffset, anchor.offset, -anchor.offset, 0.4f);
		LeanTween.alpha(moonButton.gameObject, 0f, 0.4f);
		
		MenuControl.HideStateButtons(chapterButtons, 0f);

		base.Hide(onComplete, bgColor);
	}

	void GoToInfoMenu(Button button)
	{
		// Slides the whole menu 0.5 units along x while it hides.
		LeanTween.moveLocalX(gameObject, 0.5f, 0.4f).setEase(LeanTweenType.easeInCubic).setDelay(0.4f);
		
		Hide(ShowInfoMenu, BackgroundColor);
	}

	void GoToChapter(Button button)
	{
		StateButton cButton = (StateButton)button;
		
		// The chosen chapter is stored and saved before the hide starts; itemIndex-1 turns the
		// one-based chapter into the zero-based button and colour index.
		GameControl.instance.currentChapterIndex = cButton.itemIndex;
		GameControl.instance.Save();
		
		Hide(ShowChapterMenu, cButton.itemIndex-1);
	}

	void ShowChapterMenu()
	{
		// Runs as the hide's completion callback, so the next menu appears only after the
		// background tween ends.
		Destroy(gameObject);
		
		Instantiate(chapterMenuPrefab);
	}

	void ShowInfoMenu()
	{
		Destroy(gameObject);
		
		Instantiate(infoMenuPrefab);
	}

	void Update()
	{
		// From the main menu, Escape quits the application; the info menu's Escape returns here
		// instead.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}
	}
}
