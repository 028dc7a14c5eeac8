/*
 * Draws a symbol for one grid cell and animates it. Show raises it by Block.PerspHeight while
 * fading it to showAlpha, Glow tweens it to white and grows an aura child, Unglow reverses that
 * and destroys the aura, and Hide drops and fades it, then destroys the glyph. colorAnimId holds
 * the current color tween, so Glow and Unglow cancel only that one. The aura prefab is loaded once
 * and shared by all glyphs.
 */
using UnityEngine;

// Glyph are 2d computer graphics which clarify the positions of blocks, 
// doors, and locks to the player.
public class Glyph : MonoBehaviour {
		public static Color DefaultColor = new Color (0,0,0,0.18f);
		public static Color DarkenColor = new Color(0,0,0,0.47f);
		
		public float showAlpha = 0.05f;
		public float baseZ = 9.5f;
		public float baseY;
	
	// Glyphs sort by row, then by column
	public static int Compare (Glyph a, Glyph b) {
		if (a.cell.r < b.cell.r) {
			return -1;
		} else if (a.cell.r > b.cell.r) {
			return 1;
		} else {
			if (a.cell.c < b.cell.c) {
				return -1;
			} else if (a.cell.c > b.cell.c) {
				return 1;
			} else {
				return 0;
			}
		}
	}

	public bool glowing;
	public Cell cell;
	private int colorAnimId;

	private Transform _transform;
	/// <summary>
	/// The Transform is looked up on first use and cached after that.
	/// </summary>
	public new Transform transform {
		get {
			if (_transform == null) {
				_transform = GetComponent<Transform>();
			}
			return _transform;
		}
	}

	private SpriteRenderer _spriteRenderer;
	// Reference it so it's faster to get at.
	public SpriteRenderer spriteRenderer {
		get {
			if (_spriteRenderer == null) {
				_spriteRenderer = GetComponent<SpriteRenderer> ();
			}
			return _spriteRenderer;
		}
	}

	public Color color {
		get { 
			return this.spriteRenderer.color;
		}
		set {
			this.spriteRenderer.color = value;
		}
	}
	
	void Start () {
		Vector3 pos = transform.position;
		pos.z = baseZ;
		transform.position = pos;

		// Block grid is the gameboard. Cell is the a specific space in the grid.
		cell = BlockGrid.CellAt(transform.localPosition);
	}

	public void Show (float duration, bool aura) {
		// Every tween on the glyph is cancelled, including a Hide whose completion would destroy
		// it, before it starts over.
		LeanTween.cancel(gameObject);
		
		Vector3 p = transform.position;
		p.z = 1;
		transform.position = p;
		
		// baseY is the resting height; Show rises from it and Hide returns to it.
		baseY = p.y;
		SpriteRenderer r = GetComponent<SpriteRenderer>();
		r.color = Util.ClearAlpha(r.color);
		colorAnimId = LeanTween.alpha(gameObject, showAlpha, duration).setEase(LeanTweenType.easeInQuad).uniqueId;
		LeanTween.moveY (gameObject, baseY + Block.PerspHeight, duration).setEase(LeanTweenType.easeInQuad);

		if (aura) {
			glowing = true;
			Aura(duration);
		}
	}

	// Fade out, then destroy
    public void Hide() {
		LeanTween.cancel(gameObject);
		
		colorAnimId = LeanTween.alpha(gameObject, 0, 0.2f).uniqueId;
		// Destroy runs from the move tween's completion, so the fade and the drop both finish
		// first.
		LeanTween.moveY (gameObject, baseY, 0.2f).setOnComplete (OnHideComplete);
		

		if (_aura != null) {
			LeanTween.cancel(_aura);

			LeanTween.alpha (_aura, 0, 0.2f);
			LeanTween.scale (_aura, new Vector3 (0.5f, 0.5f, 0.5f), 0.2f);

		}
	}

	private void OnHideComplete () {
		Destroy ( gameObject );
	}

	// Glow brightly
	public void Glow(float duration) {
		if (!glowing) {
			glowing = true;
			
			// Only the color tween is cancelled, so a move started by Show keeps running.
			if (LeanTween.isTweening(colorAnimId)) {
				LeanTween.cancel( gameObject, colorAnimId );
			}
			
			colorAnimId = LeanTween.value(gameObject, OnUpdateColor, spriteRenderer.color, Color.white, duration).uniqueId;
			Aura (duration);
		}
	}
	
	
	private void OnUpdateColor(Color color) {
		spriteRenderer.color = color;
	}

	private static GameObject _auraPrefab;
	private GameObject _aura;
	
	private void Aura(float duration) {
		// An existing aura is reused with its tweens reset; a new one starts clear at half scale.
		// Both grow to full size and 0.8 alpha.
		if (_aura == null) {
			if (_auraPrefab == null) {
				_auraPrefab = Resources.Load<GameObject>( "solved-glyph-glow" );
			}
			
			// Instantiate the aura.
			_aura = (GameObject)Instantiate (_auraPrefab);
			Transform t = _aura.transform;
			t.parent = transform; // parent the aura
			t.localPosition = Vector3.zero;
			t.localScale = Vector3.one * 0.5f;
			
			SpriteRenderer r = _aura.GetComponent<SpriteRenderer> ();
			Color c = r.color;
			c.a = 0;
			r.color = c;
		} else {
			LeanTween.cancel(_aura);
		}
		
		LeanTween.alpha(_aura, 0.8f, duration);
		LeanTween.scale(_aura, Vector3.one, duration);
	}
	
	public void Unglow() {
		if (glowing) {
			glowing = false;
			
			if (LeanTween.isTweening(colorAnimId)) {
				LeanTween.cancel( gameObject, colorAnimId );
			}
			
			colorAnimId = LeanTween.alpha(gameObject, showAlpha, 0.2f).uniqueId;
			
			if (_aura != null) {
				LeanTween.cancel(_aura);
				
				// The aura is destroyed only when its fade ends; a Glow before then cancels these
				// tweens through Aura, so OnCompleteUnglow never runs.
				LeanTween.alpha(_aura, 0, 0.2f).setOnComplete( OnCompleteUnglow );
				LeanTween.scale(_aura, Vector3.one * 0.5f, 0.2f);
			}
		}
	}
	
	private void OnCompleteUnglow() {
		Destroy(_aura);
		_aura = null;
	}

	// Darken the glyph's color
	public void Darken () {
		LeanTween.value(gameObject, OnUpdateColor, spriteRenderer.color, DarkenColor, WallGrid.DarkenDuration);
	}
}
