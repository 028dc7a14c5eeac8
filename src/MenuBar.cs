/*
 * Runs the in-puzzle menu bar, which has a default face and a solved face switched by rotating the
 * bar about x while cross-fading their tint bars. On start it wires each button's action, hides
 * back, pearl and reset when currentChapterIndex is 0, and swaps tint and glow sprites for
 * menu-set versions. Leaving a puzzle saves or deletes its state, saves game control and asks the
 * puzzle controller to hide. Reset either undoes one move or opens a reset window. The audio
 * drawer it instantiates hides and restores the reset and pearl buttons through its show and hide
 * events.
 */
using UnityEngine;
using System;
using TouchScript.Gestures;

public class MenuBar : MonoBehaviour
{
	public static Color SolvedGreen = new Color(0, 0.8118f, 0f, 1f);
	private static float TintShowAlpha = 0.95f;
	private static float TintHideAlpha = 0.3f;

	public Transform defaultMenu;
	public SpriteRenderer defaultTintBar;
	public Button defaultBackButton;
	public Button defaultPearlButton;
	public UndoButton defaultResetButton;
	public Button defaultAudioButton;
	public AudioDrawer drawerPrefab;

	public AudioDrawer audioDrawer;

	public Transform solvedMenu;
	public SpriteRenderer solvedTintBar;
	public Button solvedBackButton;
	public Button solvedPearlButton;
	public Button solvedNextButton;
	public UndoButton solvedResetButton;
	public TextMesh solvedLabel;
	public GameObject masteredGlow;

	public ResetWindow resetWindowPrefab;
	
	/// <summary>
	/// _solved records which face is active; SetUndoState, GoToMenu and the face-switching methods
	/// branch on it.
	/// </summary>
	bool _solved = false;
	bool _mastered = false;
	public bool solved {
		get {
			return _solved;
		}
	}
	public bool mastered {
		get {
			return _mastered;
		}
		// Setting the current value does nothing, so the glow tween is not restarted. True
		// relabels the bar and pulses the glow alpha toward 0.5 over 4 s, ping-ponging without end
		// (loop count -1). False cancels that tween and resets the glow to opaque white.
		set {
			if (_mastered != value)
			{
				_mastered = value;
				
				if (_mastered)
				{
					solvedLabel.text = "ILLUMINATION";
					
					masteredGlow.SetActive(true);
					
					LeanTween.alpha(masteredGlow, 0.5f, 4f).setLoopPingPong().setLoopCount(-1);
				}
				else
				{
					solvedLabel.text = "SOLVED";
					
					masteredGlow.SetActive(false);
					LeanTween.cancel(masteredGlow);
					masteredGlow.GetComponent<SpriteRenderer>().color = Color.white;
				}
			}
		}
	}

	/// <summary>
	/// Only the visible face's reset button is animated through SetState; the hidden one gets the
	/// state assigned directly, so both hold the same state when the faces swap.
	/// </summary>
	public void SetUndoState(UndoState state)
	{
		if (solved)
		{
			solvedResetButton.SetState(state);
			defaultResetButton.state = state;
		}
		else
		{
			defaultResetButton.SetState(state);
			solvedResetButton.state = state;
		}
	}

	void Start()
	{
		audioDrawer = (AudioDrawer)Instantiate(drawerPrefab);
		// The drawer is parented to this bar's parent, not to the bar itself.
		audioDrawer.transform.parent = transform.parent;
		
		defaultBackButton.action = GoToMenu;
		defaultPearlButton.action = MoonPearlAction;
		defaultResetButton.action = Reset;
		defaultAudioButton.action = ShowAudioDrawer;
		
		audioDrawer.onDidShow += OnDidShowAudioDrawer;
		audioDrawer.onWillHide += OnWillHideAudioDrawer;
		
		solvedBackButton.action = GoToMenu;
		solvedResetButton.action = Reset;
		solvedNextButton.action = GoToNextPuzzle;
		solvedPearlButton.action = MoonPearlAction;

		// Chapter index 0 hides back, pearl and reset on both faces; OnWillHideAudioDrawer checks
		// the same index so closing the drawer does not bring them back.
		if (GameControl.instance.currentChapterIndex == 0)
		{
			defaultBackButton.gameObject.SetActive(false);
			solvedBackButton.gameObject.SetActive(false);
			
			defaultPearlButton.gameObject.SetActive(false);
			solvedPearlButton.gameObject.SetActive(false);

			defaultResetButton.gameObject.SetActive(false);
			solvedResetButton.gameObject.SetActive(false);
		}
		
		// The solved tint starts at 0.95 alpha. ShowSolvedMenu fades it to 0 and the default tint
		// to 0.3; HideSolvedMenu reverses both.
		solvedTintBar.color = new Color(1, 1, 1, TintShowAlpha);
		
		// Each sprite is replaced by the menu sprite set's sprite with the same name.
		defaultTintBar.sprite = MetaCam.instance.sprites.GetMenuSpriteByName(defaultTintBar.sprite.name);
		solvedTintBar.sprite = MetaCam.instance.sprites.GetMenuSpriteByName(solvedTintBar.sprite.name);
		
		SpriteRenderer glow = masteredGlow.GetComponent<SpriteRenderer>();
		glow.sprite = MetaCam.instance.sprites.GetMenuSpriteByName(glow.sprite.name);
	}

	public void SetDefaultMenuInteractive(bool interactive)
	{
		defaultBackButton.interactive = interactive;
		defaultPearlButton.interactive = interactive;
		defaultResetButton.interactive = interactive;
		defaultAudioButton.interactive = interactive;
	}

	public void SetSolvedMenuInteractive(bool interactive)
	{
		solvedBackButton.interactive = interactive;
		solvedNextButton.interactive = interactive;
		solvedPearlButton.interactive = interactive;
		solvedResetButton.interactive = interactive;
	}

	/// <summary>
	/// Fades the default face's buttons in from clear over dur after delay. They stay
	/// non-interactive until the audio button's fade ends, while onComplete fires when the back
	/// button's fade ends. The pearl child sprite, if present, fades with them.
	/// </summary>
	public void Show(float dur, float delay, Action onComplete)
	{
		SetDefaultMenuInteractive(false);
		
		defaultBackButton.spriteRenderer.color = Util.ClearAlpha(defaultBackButton.spriteRenderer.color);
		LeanTween.alpha(defaultBackButton.gameObject, 1f, dur).setDelay(delay).setOnComplete(onComplete);
		
		defaultPearlButton.spriteRenderer.color = Util.ClearAlpha(defaultPearlButton.spriteRenderer.color);
		LeanTween.alpha(defaultPearlButton.gameObject, 1f, dur).setDelay(delay);
		if (defaultPearlButton.transform.childCount > 0)
		{
			GameObject pearl = defaultPearlButton.transform.GetChild(0).gameObject;
			SpriteRenderer pearlRenderer = pearl.GetComponent<SpriteRenderer>();
			pearlRenderer.color = Util.ClearAlpha(pearlRenderer.color);
			LeanTween.alpha(pearl, 1f, dur).setDelay(delay);
		}
		
		defaultResetButton.Show(dur, delay);
		
		defaultAudioButton.spriteRenderer.color = Util.ClearAlpha(defaultAudioButton.spriteRenderer.color);
		LeanTween.alpha(defaultAudioButton.gameObject, 1f, dur).setDelay(delay).setOnComplete(OnShowComplete);
	}

	void OnShowComplete()
	{
		SetDefaultMenuInteractive(true);
	}

	/// <summary>
	/// Ignored when already solved. Cancels any running flip and tint tweens so a reverse flip in
	/// progress is cut off. It then enables the solved face and rotates the bar to -90° on x over
	/// 0.25 s; both faces stay non-interactive until the rotation completes.
	/// </summary>
	public void ShowSolvedMenu()
	{
		if (!_solved)
		{
			LeanTween.cancel(gameObject);
			LeanTween.cancel(solvedTintBar.gameObject);
			LeanTween.cancel(defaultTintBar.gameObject);
			
			_solved = true;
			
			SetDefaultMenuInteractive(false);
			SetSolvedMenuInteractive(false);
			
			solvedMenu.gameObject.SetActive(true);
			
			LeanTween.rotateX(gameObject, -90, 0.25f).setOnComplete(OnShowSolvedComplete);
			LeanTween.alpha(solvedTintBar.gameObject, 0f, 0.25f).setEase(LeanTweenType.linear);
			LeanTween.alpha(defaultTintBar.gameObject, TintHideAlpha, 0.25f).setEase(LeanTweenType.easeInQuad);
		}
	}

	void OnShowSolvedComplete()
	{
		// Acts only if the bar is still solved when the rotation ends, then enables the solved
		// face and deactivates the default one.
		if (_solved)
		{
			SetSolvedMenuInteractive(true);
			defaultMenu.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Mirror of ShowSolvedMenu: cancels tweens, reactivates the default face and rotates back to
	/// 0°. The solved face is deactivated when the rotation completes.
	/// </summary>
	public void HideSolvedMenu()
	{
		if (_solved)
		{
			LeanTween.cancel(gameObject);
			LeanTween.cancel(solvedTintBar.gameObject);
			LeanTween.cancel(defaultTintBar.gameObject);
			
			_solved = false;
			
			SetDefaultMenuInteractive(false);
			SetSolvedMenuInteractive(false);
			
			defaultMenu.gameObject.SetActive(true);
			
			LeanTween.rotateX(gameObject, 0f, 0.25f).setOnComplete(OnHideSolvedComplete);
			LeanTween.alpha(solvedTintBar.gameObject, TintShowAlpha, 0.25f).setEase(LeanTweenType.linear);
			LeanTween.alpha(defaultTintBar.gameObject, 0f, 0.25f).setEase(LeanTweenType.easeOutQuad);
		}
	}

	void OnHideSolvedComplete()
	{
		SetDefaultMenuInteractive(true);
		solvedMenu.gameObject.SetActive(false);
	}

	/// <summary>
	/// Deletes a solved puzzle's saved state or saves an unsolved one under the loaded level name.
	/// If a chapter completion or unlock is pending, currentChapterIndex becomes -1; MenuLoader,
	/// reading -1, builds the main or moon pearl menu rather than a chapter menu.
	/// </summary>
	public void GoToMenu(Button button)
	{
		SetSolvedMenuInteractive(false);
		SetDefaultMenuInteractive(false);
		
		GameControl gc = GameControl.instance;
		PuzzleController pc = PuzzleController.instance;
		
		if (solved)
		{
			PuzzleState.Delete(gc.currentPuzzleName);
		}
		else
		{
			pc.state.Save(Application.loadedLevelName);
		}
		
		gc.currentPuzzleName = null;
		
		if (gc.chapterToComplete != -1 || gc.chapterToUnlock >= 0)
		{
			gc.currentChapterIndex = -1;
		}
		
		gc.Save();
		
		pc.Hide();
	}

	/// <summary>
	/// Opens the drawer from the pressed button and fades reset and pearl out over 0.2 s, staggered
	/// by 0.05 s and 0.1 s; OnDidShowAudioDrawer then deactivates them.
	/// </summary>
	void ShowAudioDrawer(Button button)
	{
		audioDrawer.Show(button);
		
		defaultResetButton.Hide(0.2f, 0.05f);
		defaultPearlButton.Hide(0.2f, 0.1f);
	}

	void OnDidShowAudioDrawer()
	{
		defaultResetButton.gameObject.SetActive(false);
		defaultPearlButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Reactivates and fades reset and pearl back in, except in chapter 0, where they stay hidden.
	/// </summary>
	void OnWillHideAudioDrawer()
	{
		if (GameControl.instance.currentChapterIndex == 0)
		{
			return;
		}

		defaultResetButton.gameObject.SetActive(true);
		defaultPearlButton.gameObject.SetActive(true);
		
		defaultResetButton.Show(0.2f, 0f);
		defaultPearlButton.Show(0.2f, 0.05f);
	}

	/// <summary>
	/// With moves since the undo snapshot (state count above undoState count), this takes one undo
	/// step. Otherwise, if any moves exist, it blocks puzzle and menu input and opens a reset
	/// window at the camera's position. With zero moves it does nothing.
	/// </summary>
	void Reset(Button button)
	{
		PuzzleController pc = PuzzleController.instance;

		if (pc.state.moveCount > pc.undoState.moveCount)
		{
			pc.Undo();
		}
		else if (pc.state.moveCount > 0)
		{
			pc.interactive = false;

			SetSolvedMenuInteractive(false);
			SetDefaultMenuInteractive(false);
			
			ResetWindow window = (ResetWindow)Instantiate(resetWindowPrefab, Camera.main.transform.position, Quaternion.identity);
			window.Show();
		}
	}

	/// <summary>
	/// Logs one of three random messages, chosen by whether the pearl button has a child; integer
	/// Range(0, 3) yields 0, 1 or 2.
	/// </summary>
	void MoonPearlAction(Button button)
	{
		if (defaultPearlButton.transform.childCount > 0)
		{
			switch (UnityEngine.Random.Range(0, 3))
			{
			case 0:
				Debug.Log("I bet the next puzzle is unlocked now.");
				break;
			case 1:
				Debug.Log("If one of these unlocks one puzzle, what happens with a whole bunch?");
				break;
			case 2:
				Debug.Log("Where do these all end up?");
				break;
			}
		}
		else
		{
			switch (UnityEngine.Random.Range(0, 3))
			{
			case 0:
				Debug.Log("I think something might go here…");
				break;
			case 1:
				Debug.Log("Hmm… if you find what goes here, I bet that would unlock the next puzzle.");
				break;
			case 2:
				Debug.Log("What is this?");
				break;
			}
		}
	}

	/// <summary>
	/// Unlike GoToMenu, always deletes the current puzzle's state, then advances to the next puzzle
	/// and saves before hiding.
	/// </summary>
	void GoToNextPuzzle(Button button)
	{
		SetSolvedMenuInteractive(false);
		SetDefaultMenuInteractive(false);
		
		GameControl gc = GameControl.instance;
		PuzzleController pc = PuzzleController.instance;
		
		PuzzleState.Delete(gc.currentPuzzleName);
		
		gc.SetCurrentPuzzleToNext();
		gc.Save();
		
		pc.Hide();
	}
}
