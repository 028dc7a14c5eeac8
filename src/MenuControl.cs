/*
 * Base for menu screens, with static helpers that stagger chapter-button animations and tween the
 * camera background. Subclasses override Show and Hide. The base Hide tweens the background over
 * 0.6 s after 0.8 s and then calls onComplete; GoToMoonPearlMenu uses that callback to destroy
 * this menu and instantiate the moon pearl menu.
 */
using UnityEngine;
using System;
using TouchScript.Gestures;

public class MenuControl : MonoBehaviour
{
	public MoonPearlMenuControl moonPearlMenuPrefab;

	public static void OnUpdateCameraBG(Color c)
	{
		Camera.main.backgroundColor = c;
	}

	public static void ShowStateButtons(StateButton[] buttons, float baseDelay)
	{
		foreach (StateButton st in buttons)
		{
			// Each button gets a random extra 0 to 0.5 s so they do not appear in lockstep.
			float delay = UnityEngine.Random.value*0.5f + baseDelay;
			st.Show(delay);
		}
	}

	/// <summary>
	/// Hides close in on goalIndex: the farthest button gets baseDelay, each step nearer adds 0.05
	/// s, and the goal adds 0.1 s more. With count 5 and goal 1, delayFrames is 3, so i=4 gets 0,
	/// i=0 gets 0.1 and i=1 gets 0.25.
	/// </summary>
	public static float GetHideStateButtonDelay(int i, int goalIndex, int count, float baseDelay)
	{
		int delayFrames = Mathf.Max((count-1) - goalIndex, goalIndex);
		float delayTarget = baseDelay + (delayFrames - Mathf.Abs(i - goalIndex))*0.05f;
		if (i == goalIndex)
		{
			delayTarget += 0.1f;
		}
		return delayTarget;
	}

	public static void HideStateButtons(StateButton[] buttons, int goalIndex, float baseDelay)
	{
		int i = 0;
		foreach (StateButton st in buttons)
		{
			float delayTarget = GetHideStateButtonDelay(i, goalIndex, buttons.Length, baseDelay);
			
			st.Hide(delayTarget, (i == goalIndex));
			
			i += 1;
		}
	}

	/// <summary>
	/// Hides in array order, 0.05 s apart, with no button treated as the goal.
	/// </summary>
	public static void HideStateButtons(StateButton[] buttons, float baseDelay)
	{
		float delayTarget = baseDelay;
		foreach (StateButton st in buttons)
		{
			st.Hide(delayTarget, false);
			delayTarget += 0.05f;
		}
	}

	public virtual void Show()
	{}

	public virtual void Hide(Action onComplete, Color bgColor)
	{
		LeanTween.value(Camera.main.gameObject, OnUpdateCameraBG, Camera.main.backgroundColor, bgColor, 0.6f).setDelay(0.8f).setOnComplete(onComplete);
	}

	protected void GoToMoonPearlMenu(Button button)
	{
		LeanTween.moveLocalY(gameObject, 1.2f, 1.4f).setEase(LeanTweenType.easeInCubic);

		Hide(ShowMoonPearlMenu, MoonPearlMenuControl.BackgroundColor);
	}

	void ShowMoonPearlMenu()
	{
		Destroy(gameObject);
		
		Instantiate(moonPearlMenuPrefab);
	}
}
