using UnityEngine;

/**
 * On the main camera of every scene: picks the sprite resolutions from the screen, fits the
 * camera to the board and tells listeners when the screen changes.
 */
public class MetaCam : MonoBehaviour {
	public static MetaCam instance;
	public static MenuResolution PreferredMenuResolution;
	public static SpriteResolution PreferredPuzzleResolution;

	// World area that must stay in view in portrait, turned in landscape: the area the puzzle's
	// shadow mask covers (WallMask, PuzzleController.BuildShadowMask).
	static Vector2 ViewSize = new Vector2(5.76f, 9.1f);

	public event MetaCamResizeHandler onResize;
	public MetaCamShouldRotateHander shouldRotate;

	public Spritesheet sprites { get; private set; }
	public bool handheld { get; private set; }
	public ScreenOrientation orientation { get; private set; }

	int width, height;

	void Awake() {
		instance = this;
		int side = Mathf.Min(Screen.width, Screen.height);
		// A phone, kept in portrait: a handheld narrower than tablets (768 px up) or longer than their 16:10 at most.
		handheld = SystemInfo.deviceType == DeviceType.Handheld && (side < 720 || Mathf.Max(Screen.width, Screen.height) > 1.65f * side);
		// By the short screen side: hand menus on phones, 2x menus from 640 px, puzzle sprites 1x to 4x, one step per 350 px.
		PreferredMenuResolution = side >= 640 ? (handheld ? MenuResolution.hand2x : MenuResolution.r2x) : (handheld ? MenuResolution.hand1x : MenuResolution.r1x);
		PreferredPuzzleResolution = (SpriteResolution)Mathf.Clamp(Mathf.RoundToInt(side / 350f), 1, 4);
		sprites = new Spritesheet(PreferredPuzzleResolution, PreferredMenuResolution);
		Fit();
	}

	void Update() {
		if (handheld || (Screen.width == width && Screen.height == height)) {
			return;
		}
		if (ScreenShape() != orientation && shouldRotate != null && !shouldRotate()) {
			return;
		}
		Fit();
		if (onResize != null) {
			onResize();
		}
	}

	ScreenOrientation ScreenShape() {
		return Screen.height >= Screen.width ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
	}

	void Fit() {
		width = Screen.width;
		height = Screen.height;
		orientation = ScreenShape();
		Vector2 view = orientation == ScreenOrientation.Portrait ? ViewSize : new Vector2(ViewSize.y, ViewSize.x);
		camera.orthographicSize = 0.5f * Mathf.Max(view.y, view.x * height / width);
	}

	void OnDestroy() {
		if (instance == this) {
			instance = null;
		}
	}
}
