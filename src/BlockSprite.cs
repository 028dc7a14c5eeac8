/*
 * Builds and maintains a set of child sprite renderers that draw one block piece. The piece's name
 * is a type prefix followed by a nine-character 3x3 occupancy mask. ForceBlockName parses that
 * name and picks a sprite for each filled cell from the cell's filled neighbours. It reuses,
 * clones or destroys child renderers until the array matches the filled cells in x-then-y scan
 * order. The color, alpha and depth methods walk that same array, and FlattenCells and StepCells
 * rely on its order matching that scan of the shape.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BlockSprite : MonoBehaviour {
	static Vector2 SleepOffset = new Vector2(0.1f, 0.08f);

	/// <summary>
	/// Reads cell (c, r) of the row-major mask, so shape "010000000" gives true only for (1, 0).
	/// Coordinates outside 0..2 count as empty, so cells on the edge always see exposed sides.
	/// </summary>
	static bool Sh (string shape, int c, int r) {
		return c >= 0 && c < 3 && r >= 0 && r < 3 ? shape[r * 3 + c] == '1' : false;
	}

	[SerializeField]
	private SpriteRenderer[] spriteRenderers;

	[SerializeField] private string _blockName = "rg100000000";
	[SerializeField] private string _shape = "100000000";
	[SerializeField] private Color _color = Color.white;

	public void SyncResolution () {
		foreach (SpriteRenderer r in spriteRenderers) {
			r.sprite = MetaCam.instance.sprites.GetSpriteByName(r.sprite.name);
		}
	}

	public void ForceBlockName (string value) {
		_blockName = value;
		// The prefix ends at the first '0' or '1', so "rg100000000" splits into "rg" and
		// "100000000". The name must contain such a digit for the split to work.
		int i = _blockName.IndexOfAny(new char[] { '0', '1' });
		string blockType = _blockName.Substring(0, i);
		string shape = _blockName.Substring(i);
		_shape = shape;

		// Any other length stores the name and shape but leaves the existing sprites untouched.
		if (shape.Length != 9) {
			return;
		}

		// Height is the number of rows down to the lowest row with a filled cell, so "100100000"
		// gives 2. It only appears in rotating sprite names.
		int height = 1;
		if (Sh(shape, 0, 1) || Sh(shape, 1, 1) || Sh(shape, 2, 1)) {
			height = 2;
		}
		if (Sh(shape, 0, 2) || Sh(shape, 1, 2) || Sh(shape, 2, 2)) {
			height = 3;
		}
		bool drop = blockType == "sle";
		bool rot = blockType == "rg" || blockType == "cr";

		List<SpriteRenderer> results = spriteRenderers == null ? new List<SpriteRenderer>() : new List<SpriteRenderer>(spriteRenderers);
		int index = 0;
		for (int x = 0; x < 3; x++) {
			for (int y = 0; y < 3; y++) {
				if (Sh(shape, x, y)) {
					// Each character is '0' where that side or corner is covered and '1' where it
					// is exposed. A corner counts as covered only when both adjacent sides and the
					// diagonal are filled, so a lone cell yields "11111111".
					char[] spNum = new char[8];
					// Top left
					spNum[0] = Sh(shape, x - 1, y) && Sh(shape, x - 1, y - 1) && Sh(shape, x, y - 1) ? '0' : '1';
					// Up
					spNum[1] = Sh(shape, x, y - 1) ? '0' : '1';
					// Top right
					spNum[2] = Sh(shape, x + 1, y) && Sh(shape, x + 1, y - 1) && Sh(shape, x, y - 1) ? '0' : '1';
					// Left
					spNum[3] = Sh(shape, x - 1, y) ? '0' : '1';
					// Right
					spNum[4] = Sh(shape, x + 1, y) ? '0' : '1';
					// Bottom left
					spNum[5] = Sh(shape, x - 1, y) && Sh(shape, x - 1, y + 1) && Sh(shape, x, y + 1) ? '0' : '1';
					// Down
					spNum[6] = Sh(shape, x, y + 1) ? '0' : '1';
					// Bottom right
					spNum[7] = Sh(shape, x + 1, y) && Sh(shape, x + 1, y + 1) && Sh(shape, x, y + 1) ? '0' : '1';

					// Rotating types add height and row, e.g. "rg" + "11111111" + "h1r0".
					string spriteName = rot ? blockType + new String(spNum) + 'h' + height + 'r' + y : blockType + new String(spNum);
					Sprite sprite = MetaCam.instance.sprites.GetSpriteByName(spriteName);
					// Sleeping blocks get a perspective lift, plus SleepOffset on each axis where
					// the left or top side is exposed. Other blocks rise by PerspHeight only when
					// a filled cell sits above them.
					Vector2 offset = drop ? new Vector2(spNum[3] == '0' ? 0 : SleepOffset.x, Block.PerspHeight + 0.02f + (spNum[1] == '0' ? 0 : SleepOffset.y)) : new Vector2(0, spNum[1] == '1' ? 0 : Block.PerspHeight);

					// z is the plain row depth without the sprite offset. StepCells later resets z
					// to this same value.
					Vector3 newLoc = new Vector3(x * Block.Size.x + offset.x, y * Block.Size.y + offset.y, y * Block.Size.y);
					SpriteRenderer r = null;
					// Existing renderers are reused in order. A null slot, or running past the end
					// of the array, falls through to cloning.
					if (index < results.Count) {
						r = results[index];
						if (r != null) {
							r.transform.localPosition = newLoc;
						}
					}
					if (r == null) {
						// The first child acts as the template, so the object needs at least one
						// child.
						GameObject o = transform.GetChild(0).gameObject;
						o = (GameObject)Instantiate(o, newLoc, Quaternion.identity);
						o.name = this.name;
						o.transform.parent = this.transform;
						r = o.GetComponent<SpriteRenderer>();
						results.Add(r);
					}
					r.sprite = sprite;
					r.color = _color;
					index++;
				}
			}
		}
		// Renderers past the filled-cell count are destroyed and then trimmed from the array.
		for (int j = index; j < results.Count; j++) {
			if (results[j] != null) {
				Destroy(results[j].gameObject);
			}
		}
		spriteRenderers = results.GetRange(0, index).ToArray();
	}

	public string blockName {
		get {
			return _blockName;
		}
		set {
			// Ignores repeats of the current name and any string shorter than nine characters.
			if (_blockName != value && value.Length >= 9) {
				ForceBlockName(value);
			}
		}
	}

	public Color color {
		get {
			return _color;
		}
		set {
			_color = value;
			foreach (SpriteRenderer r in spriteRenderers) {
				r.color = value;
			}
		}
	}

	/// <summary>
	/// The tween passes each value to OnUpdateAlpha, which writes it into _color.a, so the color
	/// getter follows the fade.
	/// </summary>
	public LTDescr AnimateAlpha (float alpha, float dur) {
		return LeanTween.value (this.gameObject, OnUpdateAlpha, _color.a, alpha, dur);
	}

	void OnUpdateAlpha (float a) {
		_color.a = a;
		foreach (SpriteRenderer r in spriteRenderers) {
			r.color = _color;
		}
	}

	public void OnUpdateColor (Color c) {
		color = c;
	}

	/// <summary>
	/// The scan goes down each column, so the previous renderer is the cell directly above. Each
	/// vertical run therefore shares the z of its top cell; a column filled in rows 0 and 1 puts
	/// both at z 0.
	/// </summary>
	public void FlattenCells () {
		int index = 0;
		for (int x = 0; x < 3; x++) {
			for (int y = 0; y < 3; y++) {
				if (Sh(_shape, x, y)) {
					Transform t = spriteRenderers[index].transform;
					Vector3 newLoc = t.localPosition;
					newLoc.z = y > 0 && Sh(_shape, x, y - 1) ? spriteRenderers[index - 1].transform.localPosition.z : y * Block.Size.y;
					t.localPosition = newLoc;
					index++;
				}
			}
		}
	}

	/// <summary>
	/// Resets every cell to its own row depth, which undoes FlattenCells.
	/// </summary>
	public void StepCells () {
		int index = 0;
		for (int x = 0; x < 3; x++) {
			for (int y = 0; y < 3; y++) {
				if (Sh(_shape, x, y)) {
					Transform t = spriteRenderers[index].transform;
					Vector3 newLoc = t.localPosition;
					newLoc.z = y * Block.Size.y;
					t.localPosition = newLoc;
					index++;
				}
			}
		}
	}
}
