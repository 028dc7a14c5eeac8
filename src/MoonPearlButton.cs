/*
 * Extends Button so showing and hiding also fade the first child's sprite, when a child exists.
 * That renderer is looked up on first use and cached. With no child only the base behaviour runs;
 * with one, Show also calls OnShow when the child's fade ends.
 */
using UnityEngine;
using TouchScript.Gestures;

public class MoonPearlButton : Button
{
	private SpriteRenderer _pearlRenderer;
	private SpriteRenderer pearlRenderer {
		get {
			if (_pearlRenderer == null && transform.childCount > 0)
			{
				_pearlRenderer = transform.GetChild(0).GetComponent<SpriteRenderer>();
			}
			return _pearlRenderer;
		}
	}

	public override void Show(float dur, float delay)
	{
		base.Show(dur, delay);
		
		if (pearlRenderer != null)
		{
			pearlRenderer.color = Util.ClearAlpha(pearlRenderer.color);
			LeanTween.alpha(pearlRenderer.gameObject, 1f, dur).setDelay(delay).setOnComplete(OnShow);
		}
	}

	public override void Hide(float dur, float delay)
	{
		base.Hide(dur, delay);
		
		if (pearlRenderer != null)
		{
			LeanTween.alpha(pearlRenderer.gameObject, 0f, dur).setDelay(delay);
		}
	}
}
