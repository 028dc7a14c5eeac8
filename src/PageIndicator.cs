/*
 * Shows a row of dot sprites, one child per page, with the current dot at full opacity and size
 * and the others at half. Setting pageCount clones the first child or destroys the last until the
 * count matches, then centres and styles the row. Setting currentIndex only restyles the dots.
 * Show and Hide fade the dots one after another.
 */
using UnityEngine;

public class PageIndicator : MonoBehaviour
{
	int _currentIndex;
	
	public float spacing = 0.24f;
	
	public int currentIndex
	{
		get { return _currentIndex; }
		set {
			// The upper bound is pageCount rather than pageCount - 1, so a value equal to the
			// count highlights no dot.
			_currentIndex = Mathf.Clamp(value, 0, pageCount);
			Transform t = transform;
			for (int i = 0; i < t.childCount; i++)
			{
				Transform child = t.GetChild(i);
				SpriteRenderer renderer = child.GetComponent<SpriteRenderer>();

				if (i == _currentIndex)
				{
					renderer.color = Color.white;
					child.localScale = Vector3.one;
				}
				else
				{
					renderer.color = new Color(1, 1, 1, 0.5f);
					child.localScale = Vector3.one * 0.5f;
				}
			}
		}
	}
	
	public int pageCount
	{
		get { return transform.childCount; }
		set {
			Transform t = transform;

			// The first child serves as the template for the clones, so the indicator must start
			// with at least one dot.
			Transform goTransform = t.GetChild(0);
			SpriteRenderer spriteRenderer = goTransform.GetComponent<SpriteRenderer>();
			Util.SyncMenuSpriteRenderer(spriteRenderer);

			while (t.childCount < value)
			{
				Transform newTransform = (Transform)Instantiate(goTransform);
				newTransform.parent = t;
			}
			while (t.childCount > value)
			{
				DestroyImmediate(t.GetChild(t.childCount - 1).gameObject);
			}
			for (int i = 0; i < t.childCount; i++)
			{
				Transform child = t.GetChild(i);
				// Centres the row on the indicator: three dots at spacing 0.24 sit at -0.24, 0 and
				// 0.24.
				child.localPosition = new Vector3(spacing * i - Mathf.Max(t.childCount - 1, 0) * spacing * 0.5f, 0);
				SpriteRenderer renderer = child.GetComponent<SpriteRenderer>();

				if (i == _currentIndex)
				{
					renderer.color = Color.white;
					child.localScale = Vector3.one;
				}
				else
				{
					renderer.color = new Color(1, 1, 1, 0.5f);
					child.localScale = Vector3.one * 0.5f;
				}
			}
		}
	}
	
	public void Show(float delay)
	{
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++)
		{
			GameObject go = t.GetChild(i).gameObject;
			SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
			renderer.color = Util.ClearAlpha(renderer.color);
			// Each dot starts 0.05 seconds after the previous one and fades to the same alpha its
			// selection style uses.
			LeanTween.alpha(go, (i == _currentIndex) ? 1 : 0.5f, 0.1f).setDelay(delay + i * 0.05f);
		}
	}
	
	public void Hide(float delay)
	{
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++)
		{
			GameObject go = t.GetChild(i).gameObject;
			LeanTween.alpha(go, 0, 0.1f).setDelay(delay + i * 0.05f);
		}
	}
}
