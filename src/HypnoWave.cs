/*
 * Keeps a static stack of inactive spiral sprites for reuse: UnusedHypnoWave pops one or loads a
 * new one, Show fades it in, Hide fades and grows it, and the finished fade pushes it back onto
 * the stack.
 */
using UnityEngine;
using System.Collections.Generic;

public class HypnoWave : MonoBehaviour {

	private static List<HypnoWave> cache = new List<HypnoWave>();
	public static HypnoWave UnusedHypnoWave() {
		if (cache.Count > 0) {
			int index = cache.Count-1;
			HypnoWave wave = cache[index];
			// Hide left the scale at up to 1.5, so reused waves are reset here.
			wave.transform.localScale = Vector3.one;
			wave.gameObject.SetActive(true);
			cache.RemoveAt(index);

			return wave;

		} else {
			return GameObject.Instantiate(Resources.Load<HypnoWave>("hypno_wave")) as HypnoWave;
		}
	}

	public static void CacheHypnoWave(HypnoWave wave) {
		wave.gameObject.SetActive(false);
		cache.Add(wave);
	}

	public static void ClearCache() {
		cache.Clear();
	}


	public void Show() {

		SpriteRenderer renderer = GetComponent<SpriteRenderer>();
		renderer.color = new Color(1, 1, 1, 0);
		if (PuzzleController.instance.menuBar.solved) {
			renderer.color *= Block.DarkenColor;
		}
		LeanTween.alpha(gameObject, 1, 0.3f);
	}

	public void Hide() {
		LeanTween.alpha(this.gameObject, 0, 0.3f).setOnComplete(OnHideComplete);
		LeanTween.scale(this.gameObject, Vector2.one * 1.5f, 0.4f);
	}

	void OnHideComplete() {
		// The 0.3s fade ends before the 0.4s scale tween, so that unfinished tween is stopped
		// here.
		LeanTween.cancel(this.gameObject);
		HypnoWave.CacheHypnoWave(this);
	}

	Transform _transform;
	void Start () {
		_transform = this.transform;
	}

	void Update () {
		// Spins clockwise at 240 degrees per second.
		_transform.Rotate(0, 0, -240 * Time.deltaTime);
	}
}
