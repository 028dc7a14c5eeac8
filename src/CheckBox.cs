/*
 * A button that flips its on flag, and shows or hides the check mark to match, whenever a press
 * that stayed inside is released.
 */
using UnityEngine;

// A selectable box for music and sound settings.
public class CheckBox : Button {
	private bool _on;
	public bool on {
		get {
			return _on;
		}
		set {
			if (_on != value) {
				_on = value;
				if (check.activeSelf != _on) {
					check.SetActive(_on);
				}
			}
		}
	}
	
	public GameObject check;
	
	/// <summary>
	/// Unlike Button.OnUp, on flips before the final hit test, so a release outside the collider
	/// still toggles the box but plays no sound and runs no action.
	/// </summary>
	protected override void OnUp(Vector3 position) {
		if (_mouseDown) {
			_mouseDown = false;
			
			_transform.localScale = Vector3.one;
			if (_inside && action != null) {
				on = !on;
				
				if (ColliderIsHit(position, _collider2D)) {
					if (sound != null) {
						AudioSource.PlayClipAtPoint( sound, Vector3.zero );
					}
					
					action( this );
				}
			}
			
			CurrentControl = null;
			_inside = false;
		}
	}
	
	public override void SyncResolution() {
		base.SyncResolution();
		
		SpriteRenderer sr = check.GetComponent<SpriteRenderer>();
		sr.sprite = MetaCam.instance.sprites.GetMenuSpriteByName( sr.sprite.name );
	}
}
