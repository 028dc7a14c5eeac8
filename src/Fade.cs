/*
 * Draws a full-screen box in one color, with its alpha moving from startAlpha to endAlpha over
 * duration seconds. The color comes from a 1x1 texture that is rewritten every frame. Set fadeType
 * before Start, because Start writes startAlpha into the texture. Once time passes duration, OnGUI
 * calls onComplete a single time. An Out fade also removes itself and its GUILayer at that point.
 */
using UnityEngine;

public class Fade : MonoBehaviour {
	public CompleteFadeMethod onComplete;
	public float duration = 0.4f;

	private float startAlpha;
	private float endAlpha;
	/// <summary>
	/// A negative start holds the first alpha for a tenth of a second, because Clamp keeps t at 0.
	/// With duration 0.4, a time of 0.1 gives t = 0.25.
	/// </summary>
	private float time = -0.1f;
	private FadeType _fadeType;
	private Color _startColor;
	private Color _color;
	private GUILayer guiLayer;
	private bool complete;
	private GUIStyle style = new GUIStyle();

	public FadeType fadeType{
		get {
			return _fadeType;
		}
		set {
			_fadeType = value;
			if (value == FadeType.Out) {
				startAlpha = 1f;
				endAlpha = 0f;
			}
			else {
				startAlpha = 0f;
				endAlpha = 1f;
			}
		}
	}

	public Color color {
		get {
			return _startColor;
		}
		set {
			_startColor = value;
			_color = value;
		}
	}

	void Start () {
		_startColor.a = startAlpha;
		Texture2D t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
		t.SetPixel(0, 0, _startColor);
		t.wrapMode = TextureWrapMode.Repeat;
		t.Apply();
		style.normal.background = t;
		guiLayer = gameObject.AddComponent<GUILayer>();
	}

	void OnDestroy () {
		Destroy(style.normal.background);
	}

	void Update () {
		time += Time.deltaTime;
		_color.a = Mathf.Lerp(startAlpha, endAlpha, Mathf.Clamp(time, 0f, duration) / duration);
		style.normal.background.SetPixel(0, 0, _color);
		style.normal.background.Apply();
	}

	void OnGUI () {
		GUI.Box(camera.pixelRect, GUIContent.none, style);
		if (time > duration && !complete) {
			complete = true;
			if (fadeType == FadeType.Out) {
				Destroy(guiLayer);
				Destroy(this);
			}
			if (onComplete != null) {
				onComplete();
			}
		}
	}
}
