/*
 * Slides a panel holding sound and music check boxes in from the side and back out, writing each
 * box's state into Music.instance. Show fades out the button that opened it and tweens the
 * ScreenAnchor offset 3.12 units left. The boxes only take input again in OnShow, once the tween
 * ends. Update closes the drawer on any key or press while neither box reports mouseDown. Hide
 * reverses the slide, brings the button back and raises onWillHide, and OnHide deactivates the
 * object.
 */
using UnityEngine;

// Drawer which is on the chapter screen that 
// lets you click on the mute/unmute buttons
public class AudioDrawer : MonoBehaviour {
	public CheckBox soundCheck;
	public CheckBox musicCheck;
	
	public SpriteRenderer soundIconRenderer;
	public SpriteRenderer musicIconRenderer;
	
	private Button audioButton;
	private float audioButtonAlpha;
	
	// Use this for initialization
	void Start () {
		// The saved flags are copied into the boxes before the actions are wired, and setting on
		// does not call action, so Start never writes back to Music.
		soundCheck.on = Music.instance.sounds;
		soundCheck.action = ToggleSound;
		
		musicCheck.on = Music.instance.music;
		musicCheck.action = ToggleMusic;
		
		SyncResolution();
	}
	
	private void ToggleSound(Button button) {
		// The cast relies on this handler being attached only to a CheckBox; by the time it runs,
		// CheckBox.OnUp has already flipped on.
		CheckBox check = (CheckBox)button;
		Music.instance.sounds = check.on;
	}
	
	private void ToggleMusic(Button button) {
		CheckBox check = (CheckBox)button;
		Music.instance.music = check.on;
	}
	
	private void Update() {
		// musicCheck.interactive serves as the fully-open flag: it is false during both slides, so
		// presses made mid-animation cannot start a second Hide.
		if (Input.anyKeyDown && !soundCheck.mouseDown && !musicCheck.mouseDown && musicCheck.interactive) {
			Hide ();
		}
	}
	
	// slide the drawer in and hide the audio button
	public void Show(Button button) {
		gameObject.SetActive(true);
		
		audioButton = button;
		audioButton.Hide (0.2f, 0);
		
		musicCheck.interactive = false;
		soundCheck.interactive = false;
		
		ScreenAnchor anchor = GetComponent<ScreenAnchor>();
		Vector3 start = anchor.offset;
		// The slide is a fixed 3.12 units and Hide adds the same amount back, so the offset
		// returns to its start as long as each Show is matched by one Hide.
		Vector3 end = start - new Vector3 (3.12f, 0, 0);
		
		LeanTween.value (gameObject, anchor.OnUpdateOffset, start, end, 0.2f).setDelay(0.1f).setOnComplete(OnShow);
	}
	
	public event AudioDrawerEventHandler onWillHide;
	public event AudioDrawerEventHandler onDidShow;
	
	private void OnShow() {	
		audioButton.gameObject.SetActive(false);
		
		musicCheck.interactive = true;
		soundCheck.interactive = true;
		
		if (onDidShow != null) {
			onDidShow();
		}
	}
	
	// hide it
	private void Hide() {
		audioButton.gameObject.SetActive(true);
		audioButton.Show (0.2f, 0.1f);
		
		musicCheck.interactive = false;
		soundCheck.interactive = false;
		
		ScreenAnchor anchor = GetComponent<ScreenAnchor>();
		Vector3 start = anchor.offset;
		Vector3 end = start + new Vector3(3.12f, 0, 0);
		
		LeanTween.value (gameObject, anchor.OnUpdateOffset, start, end, 0.2f).setOnComplete(OnHide);
		
		if (onWillHide != null) {
			onWillHide();
		}
	}
	
	// done
	private void OnHide() {
		gameObject.SetActive(false);
		transform.localPosition = new Vector3(10, 10, transform.localPosition.z);
	}
	
	public void SyncResolution() {
		// Each icon is swapped for the sprite of the same name in the current menu sprite set.
		soundIconRenderer.sprite = MetaCam.instance.sprites.GetMenuSpriteByName( soundIconRenderer.sprite.name );
		musicIconRenderer.sprite = MetaCam.instance.sprites.GetMenuSpriteByName( musicIconRenderer.sprite.name );
	}
}
