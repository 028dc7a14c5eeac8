/*
 * Fades a UI canvas group in over half a second on start, blocking interaction until it is fully
 * opaque. It fades out when FadeOut runs or Escape is pressed, then destroys itself and
 * instantiates the main menu prefab. On non-handheld displays it keeps the canvas scaler matched
 * to orientation through the camera's resize event.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TouchScript.Gestures;

public class InfoMenuControl : MonoBehaviour
{
	public CanvasGroup canvasGroup;
	public MainMenuControl mainMenuPrefab;
	public CanvasScaler scaler;
	public GameObject rateButton;

	/// <summary>
	/// Set once fade-out begins; it stops the fade-in loop and keeps it from re-enabling
	/// interaction, and it blocks a second Escape press.
	/// </summary>
	bool fadingOut;

	void Start()
	{
		canvasGroup.alpha = 0;
		StartCoroutine(FadeInCoroutine());

		Destroy(rateButton);

		if (!MetaCam.instance.handheld && scaler != null)
		{
			OnResize();
			MetaCam.instance.onResize += OnResize;
		}
	}

	void OnDestroy()
	{
		if (MetaCam.instance != null && !MetaCam.instance.handheld && scaler != null)
		{
			MetaCam.instance.onResize -= OnResize;
		}
	}

	void OnResize()
	{
		// Landscape-left matches height (1); every other orientation matches width (0).
		scaler.matchWidthOrHeight = MetaCam.instance.orientation == ScreenOrientation.LandscapeLeft ? 1f : 0f;
	}

	IEnumerator FadeInCoroutine()
	{
		canvasGroup.interactable = false;

		while (canvasGroup.alpha < 1f && !fadingOut)
		{
			// Adding deltaTime/0.5 each frame takes alpha from 0 to 1 in about half a second; at
			// 60 fps each step is about 0.033.
			canvasGroup.alpha = Mathf.Min(canvasGroup.alpha + Time.deltaTime/0.5f, 1);
			yield return null;
		}

		if (!fadingOut)
		{
			canvasGroup.interactable = true;
		}
	}

	public void FadeOut()
	{
		audio.Play();
		StartCoroutine(FadeOutCoroutine());
	}

	IEnumerator FadeOutCoroutine()
	{
		fadingOut = true;

		canvasGroup.interactable = false;

		while (canvasGroup.alpha > 0f)
		{
			canvasGroup.alpha = Mathf.Max(canvasGroup.alpha - Time.deltaTime/0.5f, 0);
			yield return null;
		}

		Destroy(gameObject);

		Instantiate(mainMenuPrefab);
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && !fadingOut)
		{
			FadeOut();
		}
	}
}
