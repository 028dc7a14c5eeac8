/*
 * Restyles a puzzle button whenever its progress state changes. Locked buttons lose interactivity
 * and their label, and the shadow shows only while the puzzle is unsolved. Sprite alpha and label
 * colour are chosen per state, and the pearl copies the label colour.
 */
using UnityEngine;

public class PuzzleButton : StateButton
{
	protected override void StateChanged()
	{
		interactive = (_state != ProgressState.Locked);
		
		if (label.gameObject.activeSelf != interactive)
			label.gameObject.SetActive(interactive);
		
		if (shadow != null)
		{
			bool enableShadow = (_state == ProgressState.Unsolved);
			if (shadow.activeSelf != enableShadow)
				shadow.SetActive(enableShadow);
		}
		
		// Sprites are indexed by the enum's numeric value, so the order of stateSprites must
		// follow ProgressState.
		spriteRenderer.sprite = stateSprites[(int)_state];

		switch (_state)
		{
			case ProgressState.Locked:
				spriteRenderer.color = new Color(1, 1, 1, 0.15f);
				break;
			case ProgressState.Unsolved:
				spriteRenderer.color = new Color(1, 1, 1, 1);
				label.color = Block.ColorForId(colorId);
				break;
			case ProgressState.Solved:
				spriteRenderer.color = new Color(1, 1, 1, 0.2f);
				label.color = Color.white;
				break;
			case ProgressState.Mastered:
				spriteRenderer.color = new Color(1, 1, 1, 0.9f);
				label.color = Color.white;
				break;
		}
		
		// In the Locked case the label colour is left as it was, and the pearl copies that colour.
		pearlRenderer.color = label.color;
	}
}
