/*
 * Fades an image in over half a second, holds it at full strength while any key or button stays
 * down, then fades it out over two seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

// Custom scroll bar.
public class FadeScrollBar : MonoBehaviour {
	public Image image;
	
	private bool fadingOut;
	
	float maxAlpha;
	
	private float alpha {
		get {
			// alpha is normalised so that 1 means the image's original alpha, captured in Start.
			return image.color.a / maxAlpha;
		}
		set {
			Color c = image.color;
			c.a = value * maxAlpha;
			image.color = c;
		}
	}
	
	private void Start () {
		maxAlpha = image.color.a;
		alpha = 0;
	}
	
	public void FadeItIn () {
		// A fade-in starts only from fully hidden or during a fade-out; clearing fadingOut ends
		// the running fade-out loop on its next frame.
		if (alpha == 0 || fadingOut) {
			fadingOut = false;
			StartCoroutine( DoFadeIn() );
		}
	}
	
	private IEnumerator DoFadeIn () {
		while (alpha < 1) {
			alpha += Time.deltaTime / 0.5f;
			yield return null;
		}
		
		alpha = 1;
		
		while (Input.anyKey) {
			yield return null;
		}
		
		StartCoroutine( DoFadeOut() );
	}
	
	private IEnumerator DoFadeOut () {
		fadingOut = true;
		
		while (alpha > 0 && fadingOut) {
			alpha -= Time.deltaTime / 2;
			yield return null;
		}
		
		if (fadingOut) {
			alpha = 0;
			fadingOut = false;
		}
	}
}
