/*
 * Makes a chapter button reflect its progress state. Locked chapters take no input, hide their
 * label and use the lock material with a faint black tint; other states use the unlock material
 * and the chapter color. StateChanged picks the sprite by state index and places the label for the
 * current menu resolution.
 */
using UnityEngine;

public class ChapterButton : StateButton {
	public Material lockMaterial;
	public Material unlockMaterial;
	
	public ChapterButton() {
	}
	
	// Label positions for handheld and native menu resolutions
	private static Vector3 defaultLabelHandPos  = new Vector3(0, -0.16f, -0.2f);
	private static Vector3 unlockedLabelHandPos = new Vector3(0, 0, -0.2f);

	private static Vector3 defaultLabelPos  = new Vector3(0, -0.1f, -0.2f);
	private static Vector3 unlockedLabelPos = new Vector3(0, 0, -0.2f);
	
	protected override void StateChanged() {
		interactive = (_state != ProgressState.Locked);
		if (label.gameObject.activeSelf != interactive) {
			label.gameObject.SetActive(interactive);
		}
		// Resolutions below r1x use the handheld offsets; Unsolved centres the label at y 0, and
		// other states drop it by 0.16 or 0.1.
		if (MetaCam.PreferredMenuResolution < MenuResolution.r1x) {
			label.transform.localPosition = (_state == ProgressState.Unsolved) ? unlockedLabelHandPos : defaultLabelHandPos;
		} else {
			label.transform.localPosition = (_state == ProgressState.Unsolved) ? unlockedLabelPos : defaultLabelPos;
		}
		
		if (shadow != null) {
			bool enableShadow = (_state == ProgressState.Unsolved);
			if (shadow.activeSelf != enableShadow) {
				shadow.SetActive(enableShadow);
			}
		}

		// The state's integer value indexes stateSprites directly, so it needs an entry for every
		// ProgressState value.
		spriteRenderer.sprite = stateSprites[(int)_state];
		
		if (interactive) {
			spriteRenderer.sharedMaterial = unlockMaterial;
			spriteRenderer.color = Block.ColorForId(colorId);
		} else {
			spriteRenderer.sharedMaterial = lockMaterial;
			spriteRenderer.color = new Color (0, 0, 0, 0.08f);
		}
	}
}
