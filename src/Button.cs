/*
 * Handles press, drag and release for a sprite button, using the first touch or the left mouse
 * button; each Button polls input itself in Update. The static CurrentControl lets only one button
 * hold a press at a time. OnDown claims it when the pointer hits this collider, OnMove tracks
 * whether the pointer is still inside, and OnUp releases it, running action only if the release is
 * still over the collider. Show and Hide fade the sprite with LeanTween, and input stays off while
 * it fades.
 */
using UnityEngine;

// A button class to manage button colors and input. Will be extended to secondary 
// classes to control the subsequent screens button logic and functionality.
public class Button : MonoBehaviour {
	/// <summary>
	/// Shared by all buttons and non-null while one of them is pressed, so a press cannot start on
	/// a second button.
	/// </summary>
	public static object CurrentControl;
	
	public SpriteRenderer spriteRenderer;
	public TextMesh label;
	public AudioClip sound;
	
	protected Transform _transform;
	protected Collider2D _collider2D;
    
	protected bool _mouseDown;
	protected bool _inside;
	
	public ButtonDelegateAction action;
	protected bool _interactive = true;
	public float showAlpha = 1f;

	public virtual bool interactive {
		get {
			return _interactive;
		}
		set {
			_interactive = value;
		}
	}

	public bool mouseDown {
		get { return _mouseDown; }
	}

	private void Start() {
		_transform = transform;
		// These are cached in Start, and the input handlers depend on them.
		_collider2D = collider2D;

		SyncResolution();
    }
	
	public static bool ColliderIsHit(Vector3 position, Collider2D collider) {
		// Casts a ray through the screen point and checks every 2D collider it crosses, so a hit
		// still counts when another collider lies in front.
		Ray ray = Camera.main.ScreenPointToRay(position);
		RaycastHit2D[] hits = Physics2D.GetRayIntersectionAll(ray);
		foreach (RaycastHit2D hit in hits) {
			if (hit.collider == collider) {
				return true;
			}
		}
		return false;
	}
	
	// mouse actions passed to the button: DOWN, MOVE, UP
	private void OnDown(Vector3 position) {
		if (CurrentControl == null && interactive && !_mouseDown && ColliderIsHit(position, _collider2D)) {
			CurrentControl = this;
			_mouseDown = true;
			_inside = true;
			
			// The 1.07 scale is the pressed look; OnMove and OnUp set it back to one.
			_transform.localScale = Vector3.one * 1.07f;
		}
	}
	
	private void OnMove(Vector3 position) {
		if (_mouseDown) {
			bool hit = ColliderIsHit(position, _collider2D);
			
			if (hit && !_inside) {
				_inside = true;
				_transform.localScale = Vector3.one * 1.07f;
			} else if (_inside && !hit) {
				_inside = false;
				_transform.localScale = Vector3.one;
			}
		}
	}
	
	protected virtual void OnUp(Vector3 position) {
		if (_mouseDown) {
			_mouseDown = false;
			_transform.localScale = Vector3.one;
			
			// Both _inside and a fresh hit test are required, so dragging off and releasing
			// elsewhere does not click; CurrentControl is cleared either way.
			if (_inside && action != null && ColliderIsHit(position, _collider2D)) {
				if (sound != null) {
					AudioSource.PlayClipAtPoint( sound, Vector3.zero );
				}
				
				action( this );
			}
			_inside = false;
			
			CurrentControl = null;
		}
	}
	
	// touch and mouse events
	private void Update() {
		if (Input.touchCount > 0) {
			Touch touch = Input.GetTouch(0);
			switch (touch.phase) {
				case TouchPhase.Began:
					OnDown(touch.position);
					break;
				case TouchPhase.Moved:
					OnMove(touch.position);
					break;
				case TouchPhase.Ended:
					OnUp(touch.position);
					break;
				case TouchPhase.Canceled:
					// Clearing _inside first makes a cancelled touch end the press without running
					// action.
					_inside = false;
					OnUp(touch.position);
					break;
			}
		} else if (Input.mousePresent) {
			if (Input.GetMouseButtonDown(0)) {
				OnDown( Input.mousePosition );
			} else if (Input.GetMouseButtonUp(0) || (mouseDown && !Input.GetMouseButton(0))) {
				OnUp( Input.mousePosition );
			} else if (Input.GetMouseButton(0)) {
				OnMove( Input.mousePosition );
			}
		}
	}
	
	public void Cancel() {
		_inside = false;
		// With _inside false, OnUp short-circuits before the hit test, so the zero position is
		// never used and Cancel only resets state without firing action.
		OnUp (Vector3.zero);
	}

	public virtual void Show(float dur, float delay) {
		interactive = false;
		// Alpha is cleared first so the fade always starts from transparent, and input returns
		// only in OnShow after the tween ends.
		spriteRenderer.color = Util.ClearAlpha(spriteRenderer.color);
		LeanTween.alpha( gameObject, showAlpha, dur ).setDelay(delay).setOnComplete( OnShow );
	}
	
	public virtual void OnShow() {
		interactive = true;
	}
	
	public virtual void Hide(float dur, float delay) {
		interactive = false;
		LeanTween.alpha( gameObject, 0, dur ).setDelay(delay);
	}
	
	public virtual void SyncResolution() {
		if (spriteRenderer != null && spriteRenderer.sprite != null) {
			// The menu sprite set is tried first, falling back to the general set under the same
			// name.
			Sprite s = MetaCam.instance.sprites.GetMenuSpriteByName( spriteRenderer.sprite.name );
			if (s != null) {
				spriteRenderer.sprite = s;
			} else {
				spriteRenderer.sprite = MetaCam.instance.sprites.GetSpriteByName( spriteRenderer.sprite.name );
			}
		}
	}
	
	public void OnUpdateLabelAlpha (float a) {
		Color c = label.color;
		c.a = a;
		label.color = c;
	}
}
