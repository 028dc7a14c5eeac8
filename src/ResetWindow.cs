/*
 * Shows a modal confirmation window over a puzzle, rendered by its own camera, which is kept
 * matched to the main camera. Show animates it in; Cancel or Escape hide it; Reset deletes the
 * puzzle's saved state first and then hides. When the fade-out ends, OnCompleteHide destroys the
 * window. It then either hides the puzzle after a reset or gives control back to the puzzle and
 * its menu bar.
 */
using UnityEngine;

public class ResetWindow : MonoBehaviour
{
	public SpriteRenderer bgRenderer;
	
	[Space(15)]
	public Transform windowTrans;
	public SpriteRenderer windowRenderer;
	public Transform iconTrans;
	public SpriteRenderer iconRenderer;
	
	[Space(10)]
	public Button resetButton;
	public Button cancelButton;
	
	/// <summary>
	/// Set by Reset and read by OnCompleteHide to choose between hiding the puzzle and restoring
	/// input.
	/// </summary>
	bool reset = false;
	
	// Use this for initialization
	void Start ()
	{
		cancelButton.action = new ButtonDelegateAction(Cancel);
		resetButton.action = new ButtonDelegateAction(Reset);
		
		Util.SyncMenuSpriteRenderer(bgRenderer);
		Util.SyncMenuSpriteRenderer(windowRenderer);
		Util.SyncMenuSpriteRenderer(iconRenderer);

		MetaCam.instance.onResize += Resize;
		Resize();
	}
	
	void OnDestroy()
	{
		if (MetaCam.instance != null)
			MetaCam.instance.onResize -= Resize;
	}
	
	void Cancel(Button button)
	{
		Hide();
	}
	
	void Hide()
	{
		// Both buttons are disabled at once, so neither can be pressed again during the fade.
		cancelButton.interactive = false;
		resetButton.interactive = false;
		LeanTween.alpha(iconRenderer.gameObject, 0, 0.2f).setDelay(0.1f);
		LeanTween.alpha(cancelButton.gameObject, 0, 0.2f);
		LeanTween.alpha(resetButton.gameObject, 0, 0.2f);
		LeanTween.alpha(windowRenderer.gameObject, 0, 0.2f);
		LeanTween.moveLocalY(windowTrans.gameObject, windowTrans.localPosition.y - 0.5f, 0.2f);
		// The background fades last, after 0.2 + 0.2 seconds, and its completion triggers
		// OnCompleteHide.
		LeanTween.alpha(bgRenderer.gameObject, 0, 0.2f).setDelay(0.2f).setOnComplete(OnCompleteHide);
	}
	
	void OnCompleteHide()
	{
		// Destroy takes effect at the end of the frame, so the rest of this method still runs.
		Destroy(gameObject);
		
		PuzzleController pc = PuzzleController.instance;
		if (reset)
		{
			pc.Hide();
		}
		else
		{
			pc.interactive = true;
			if (pc.menuBar.solved)
			{
				// Which part of the menu bar becomes interactive depends on whether the puzzle is
				// already solved.
				pc.menuBar.SetSolvedMenuInteractive(true);
			}
			else
			{
				pc.menuBar.SetDefaultMenuInteractive(true);
			}
		}
	}
	
	void Reset(Button button)
	{
		reset = true;
		GameControl gc = GameControl.instance;
		// The saved state is deleted before the animation, so it is gone even while the window is
		// still fading.
		PuzzleState.Delete(gc.currentPuzzleName);
		Hide();
	}
	
	void Resize()
	{
		// Copying the main camera's size and position keeps the overlay aligned after each screen
		// resize.
		GetComponent<Camera>().orthographicSize = Camera.main.orthographicSize;
		transform.position = Camera.main.transform.position;
	}

	public void Show()
	{
		// The buttons become interactive only when their scale tweens finish and call OnShow.
		cancelButton.interactive = false;
		resetButton.interactive = false;
		
		bgRenderer.color = Util.ClearAlpha(bgRenderer.color);
		windowRenderer.color = Util.ClearAlpha(windowRenderer.color);
		windowTrans.localScale = Vector3.one * 0.8f;
		iconRenderer.color = Util.ClearAlpha(iconRenderer.color);
		resetButton.spriteRenderer.color = Util.ClearAlpha(resetButton.spriteRenderer.color);
		cancelButton.spriteRenderer.color = Util.ClearAlpha(cancelButton.spriteRenderer.color);
		
		LeanTween.alpha(iconRenderer.gameObject, 0.25f, 0.3f);
		LeanTween.alpha(bgRenderer.gameObject, 0.5f, 0.3f).setDelay(0.1f);
		LeanTween.alpha(windowRenderer.gameObject, 1, 0.3f).setDelay(0.2f);
		
		ScreenStrech strech = windowTrans.GetComponent<ScreenStrech>();
		Vector3 endSize = strech.fixedSize;
		Vector3 startSize = endSize * 0.8f;
		
		// The window grows from 80% to its fixed size with an elastic overshoot, through
		// ScreenStrech's fixedSize.
		LeanTween.value(windowTrans.gameObject, strech.OnUpdateFixedSize, startSize, endSize, 0.5f).setDelay(0.2f).setEase(LeanTweenType.easeOutElastic);
		
		LeanTween.alpha(cancelButton.gameObject, 1, 0.2f).setDelay(0.3f);
		cancelButton.transform.localScale = Vector3.one * 0.5f;
		LeanTween.scale(cancelButton.gameObject, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutElastic).setDelay(0.3f).setOnComplete(cancelButton.OnShow);
		
		LeanTween.alpha(resetButton.gameObject, 1, 0.2f).setDelay(0.4f);
		resetButton.transform.localScale = Vector3.one * 0.5f;
		LeanTween.scale(resetButton.gameObject, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutElastic).setDelay(0.4f).setOnComplete(resetButton.OnShow);
	}
	
	void Update()
	{
		// Escape cancels only while the cancel button is interactive, that is, after Show finishes
		// and before Hide starts.
		if (Input.GetKeyDown(KeyCode.Escape) && cancelButton.interactive)
		{
			Hide();
		}
	}
}
