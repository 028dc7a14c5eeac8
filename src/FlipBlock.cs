/*
 * A block that tips over one cell per step while tracking six face colors in colorIds, with index
 * 0 as its current colorId. SetStepNormal moves a pivot child to the leading edge and fixes the
 * start and end rotations. FinishStepped turns the pivot by step fraction t, then at t of 1 cycles
 * the colors by direction and commits the new cell. Rotate cycles the four side entries and spins
 * the pivot about the view axis.
 */
using System;
using UnityEngine;

public class FlipBlock : Block {
	public BlockColor[] colorIds = new BlockColor[6];
	public BlockColor oldColorId;

	private Transform _pivot;
	private GameObject _flipObject;
	private Transform _flipTransform;
	private Material topMaterial;
	private Vector3 anchor;
	private Vector3 pivotDir;
	private Quaternion startRot;
	private Quaternion endRot;
	private bool playSound;

	/// <summary>
	/// Left empty, so tinting goes through the flip materials instead.
	/// </summary>
	public override void SetColor (Color color) {
	}

	static string MaterialName (BlockColor colorId) {
		switch (colorId) {
		case BlockColor.Cyan:
			return "FlipCyan";
		case BlockColor.Red:
			return "FlipRed";
		case BlockColor.Orange:
			return "FlipOrange";
		case BlockColor.Purple:
			return "FlipPurple";
		case BlockColor.Teal:
			return "FlipTeal";
		case BlockColor.Yellow:
			return "FlipYellow";
		case BlockColor.Blue:
			return "FlipBlue";
		case BlockColor.Forest:
			return "FlipForest";
		case BlockColor.Lime:
			return "FlipLime";
		case BlockColor.Pink:
			return "FlipPink";
		}
		// None and any unlisted color give null, which makes FlipMaterial return null and GetColor
		// return white.
		return null;
	}

	static BlockColor ColorIdForMaterialName (string name) {
		switch (name) {
		case "FlipCyan":
			return BlockColor.Cyan;
		case "FlipRed":
			return BlockColor.Red;
		case "FlipOrange":
			return BlockColor.Orange;
		case "FlipPurple":
			return BlockColor.Purple;
		case "FlipTeal":
			return BlockColor.Teal;
		case "FlipYellow":
			return BlockColor.Yellow;
		case "FlipBlue":
			return BlockColor.Blue;
		case "FlipForest":
			return BlockColor.Forest;
		case "FlipLime":
			return BlockColor.Lime;
		case "FlipPink":
			return BlockColor.Pink;
		default:
			return BlockColor.None;
		}
	}

	/// <summary>
	/// Matches by name among the shared materials, so tinting the result affects every renderer
	/// sharing it.
	/// </summary>
	Material FlipMaterial (BlockColor colorId) {
		string name = MaterialName(colorId);
		Material[] mats = flipObject.renderer.sharedMaterials;
		foreach (Material m in mats) {
			if (m.name == name) {
				return m;
			}
		}
		return null;
	}

	public override Color GetColor () {
		Material m = FlipMaterial(colorId);
		return m != null ? m.color : Color.white;
	}

	/// <summary>
	/// Counter turns move entries 4, 3, 5, 1 into slots 1, 4, 3, 5; slots 1, 4, 3, 5 holding A, B,
	/// C, D become B, C, D, A. Slots 0 and 2 never change here.
	/// </summary>
	public override void Rotate (bool counter) {
		float amt = 0f;
		if (counter) {
			BlockColor newBot = colorIds[1];
			colorIds[1] = colorIds[4];
			colorIds[4] = colorIds[3];
			colorIds[3] = colorIds[5];
			colorIds[5] = newBot;
			amt = 90f;
		}
		else {
			BlockColor newBot = colorIds[1];
			colorIds[1] = colorIds[5];
			colorIds[5] = colorIds[3];
			colorIds[3] = colorIds[4];
			colorIds[4] = newBot;
			amt = -90f;
		}
		// Moves the pivot to the sprite's corner and shifts the mesh back by the same amount so it
		// stays in place, then spins it.
		Vector3 last = pivot.position;
		Vector3 newPivot = spriteTransform.localRotation * (new Vector3(1f, 1f) * Block.Size.x * 0.5f);
		pivot.position = spriteTransform.position + newPivot;
		flipTransform.position += last - pivot.position;
		pivot.Rotate(spriteTransform.localRotation * Vector3.forward, amt, Space.World);
		base.Rotate(counter);
	}

	public Transform pivot {
		get {
			if (_pivot == null) {
				_pivot = Util.GetChildWithName(spriteObject, "pivot").transform;
			}
			return _pivot;
		}
	}

	public GameObject flipObject {
		get {
			if (_flipObject == null) {
				_flipObject = Util.GetChildWithName(pivot.gameObject, "flipblock");
			}
			return _flipObject;
		}
	}

	public Transform flipTransform {
		get {
			if (_flipTransform == null) {
				_flipTransform = flipObject.transform;
			}
			return _flipTransform;
		}
	}

	/// <summary>
	/// Cycles 0←1←2←3←0 and leaves 4 and 5 alone. ColorDown is its inverse, and ColorLeft and
	/// ColorRight cycle 0, 5, 2 and 4 in opposite directions.
	/// </summary>
	public void ColorUp (bool changeMaterial) {
		BlockColor top = colorIds[0];
		colorIds[0] = colorIds[1];
		colorIds[1] = colorIds[2];
		colorIds[2] = colorIds[3];
		colorIds[3] = top;
	}

	public void ColorLeft (bool changeMaterial) {
		BlockColor top = colorIds[0];
		colorIds[0] = colorIds[5];
		colorIds[5] = colorIds[2];
		colorIds[2] = colorIds[4];
		colorIds[4] = top;
	}

	public void ColorRight (bool changeMaterial) {
		BlockColor top = colorIds[0];
		colorIds[0] = colorIds[4];
		colorIds[4] = colorIds[2];
		colorIds[2] = colorIds[5];
		colorIds[5] = top;
	}

	public void ColorDown (bool changeMaterial) {
		BlockColor top = colorIds[0];
		colorIds[0] = colorIds[3];
		colorIds[3] = colorIds[2];
		colorIds[2] = colorIds[1];
		colorIds[1] = top;
	}

	/// <summary>
	/// Caches the current color's material first, so the returned callback tints only that one.
	/// </summary>
	public override Action<Color> GetColorUpdateAction () {
		topMaterial = FlipMaterial (colorId);
		return OnUpdateFlipColor;
	}

	void OnUpdateFlipColor (Color color) {
		if (topMaterial != null) {
			topMaterial.color = color;
		}
	}

	public override void ScaleUp () {
	}

	public override void ScaleDown () {
		zOffset = 0f;
	}

	/// <summary>
	/// Checks only the next cell, which must hold no block and no wall.
	/// </summary>
	public override bool CanMoveBy (Cell norm) {
		PuzzleController puzz = PuzzleController.instance;
		Cell next = stepCell + norm;
		return puzz.grid.BlockAt(next) == null && !puzz.wallGrid.IsWallAt(next);
	}

	public override void SetStepNormal (Vector3 norm, Vector3 end) {
		base.SetStepNormal(norm, end);
		startRot = pivot.localRotation;
		// (norm.y, -norm.x) lies in the screen plane, perpendicular to the step; norm (1,0) gives
		// axis (0,-1). Mapping it through the inverse of startRot keeps each quarter turn relative
		// to earlier turns.
		endRot = startRot * Quaternion.AngleAxis(90f, Quaternion.Inverse(startRot) * new Vector3(norm.y, -norm.x));
		Vector3 last = pivot.position;
		// Anchors at the edge the block tips over. Norm (1,0) gives (Size.x, 0), while a negative
		// step leaves it at the sprite origin.
		anchor = new Vector3(Mathf.Max(0f, stepNorm.x), Mathf.Max(0f, stepNorm.y)) * Block.Size.x;
		anchor = spriteTransform.localRotation * anchor;
		pivotDir = spriteTransform.localRotation * (stepNorm * Block.Size.x);
		pivot.position = spriteTransform.position + anchor;
		Vector3 delta = last - pivot.position;
		flipTransform.position += delta;
		// While stepping, colorId is None, so FlipMaterial finds no material.
		_colorId = BlockColor.None;
		playSound = true;
	}

	public override void FinishStepped (float t) {
		// A t of 0 ends the step with the colors unchanged and resets the pivot to startRot below.
		if (t == 0f) {
			_colorId = colorIds[0];
			stepNorm = Vector3.zero;
			isStepping = false;
			playSound = false;
		}
		// Horizontal direction wins over vertical when choosing which color cycle to apply.
		if (t == 1f) {
			if (stepNorm.x < 0) {
				ColorLeft(false);
			}
			else if (stepNorm.x > 0) {
				ColorRight(false);
			}
			else if (stepNorm.y < 0) {
				ColorDown(false);
			}
			else if (stepNorm.y > 0) {
				ColorUp(false);
			}
			_colorId = colorIds[0];
			stepCell = BlockGrid.ClosestCell (transform.position);
			stepNorm = Vector3.zero;
			isStepping = false;
			playSound = false;
		}
		else if (t >= 0.5f && playSound) {
			playSound = false;
			// Picks one of the first three flip sounds, once per step, when t reaches half.
			PuzzleController.instance.audio.PlayOneShot(PuzzleController.instance.flipSounds[UnityEngine.Random.Range(0, 3)]);
		}
		pivot.localRotation = Quaternion.Lerp(startRot, endRot, t);
		// The pivot slides back along the step by pivotDir * t. With norm (1,0) and t 0.5, it sits
		// half a cell behind the anchor.
		pivot.position = spriteTransform.position + anchor - pivotDir * t;
	}

	public override void UpdateSpriteDepth () {
		Vector3 pos = spriteTransform.position;
		// Depth follows world y plus 0.6.
		pos.z = transform.position.y + 0.6f;
		spriteTransform.position = pos;
	}

	public void OnUpdateActiveAnim (float v) {
	}

	public void OnCompleteActive () {
		flipObject.SetActive(true);
	}

	/// <summary>
	/// Tints each recognised flip material with its block color, then installs stepped movement as
	/// both the drag and the current move method.
	/// </summary>
	void Start () {
		base.Start();
		_colorId = colorIds[0];
		foreach (Material m in flipObject.renderer.sharedMaterials) {
			BlockColor id = ColorIdForMaterialName(m.name);
			if (id != BlockColor.None) {
				m.color = Block.ColorForId(id);
			}
		}
		draggedMoveMethod = MoveStepped;
		Move = draggedMoveMethod;
	}
}
