/*
 * In a 2x menu resolution, halves the TextMesh character size and doubles its font size;
 * OnUpdateAlpha changes only the text's alpha.
 */
using UnityEngine;

public class Label : MonoBehaviour
{
	public TextMesh textMesh;
	
	int scale = 1;
	
	public virtual void Start()
	{
		textMesh = GetComponent<TextMesh>();
		
		// The scale field guards the adjustment so it is applied once per instance.
		if (scale == 1)
		{
			if (MetaCam.PreferredMenuResolution == MenuResolution.hand2x
				|| MetaCam.PreferredMenuResolution == MenuResolution.r2x)
			{
				scale = 2;
				textMesh.characterSize *= 0.5f;
				textMesh.fontSize *= 2;
			}
		}
	}
	
	public void OnUpdateAlpha(float a)
	{
		Color c = textMesh.color;
		c.a = a;
		textMesh.color = c;
	}
}
