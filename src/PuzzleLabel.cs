/*
 * Shows a "chapter . puzzle" label when a puzzle starts, then fades it out after 5 seconds and
 * destroys it.
 */
using UnityEngine;

public class PuzzleLabel : Label
{
	public override void Start()
	{
		base.Start();
		if (MetaCam.PreferredMenuResolution == MenuResolution.r1x)
		{
			// Halving the character size while doubling the font size keeps the on-screen size but
			// renders the glyphs at twice the resolution.
			textMesh.characterSize *= 0.5f;
			textMesh.fontSize *= 2;
		}
		if (MetaCam.PreferredMenuResolution == MenuResolution.r2x)
		{
			textMesh.characterSize *= 0.5f;
			textMesh.fontSize *= 2;
		}

		GameControl gc = GameControl.instance;
		int pi = 0;
		if (gc.currentChapterIndex >= 0)
		{
			pi = gc.chapterList[gc.currentChapterIndex].IndexOfPuzzle(gc.currentPuzzleName) + 1;
		}
		// With no current chapter (-1), pi stays 0 and the label reads "-1 . 0".
		textMesh.text = gc.currentChapterIndex + " . " + pi;
		
		LeanTween.alpha(gameObject, 0, 0.5f).setDelay(5).setDestroyOnComplete(true);
	}
}
