/*
 * Records a puzzle's progress (move count, play time, solved flags, each block's grid cell and
 * sleep flag, and the pose and face colors of flip blocks) and writes it to or reads it from a
 * per-puzzle .dat file in persistent storage with BinaryFormatter. Callers cache each block by
 * index with CacheBlockAt, which reports whether anything differed, and later push the stored
 * values back onto the blocks with RepositionBlockAt. In LandscapeLeft, cells and flip data are
 * rotated on the way in and rotated back on the way out, so saved data uses one frame whichever
 * orientation was active.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[System.Serializable]
public class PuzzleState {

	public int moveCount;
	public float playTime;

	/// <summary>
	/// One entry per block, indexed the same way as the caller's blocks; sized once in the
	/// constructor.
	/// </summary>
	private BlockState[] states;
	/// <summary>
	/// Holds entries only for flip blocks, each tagged with its block index; stays null until the
	/// first flip block is cached and grows by one for each new flip block.
	/// </summary>
	private FlipState[] flips;
	public bool solved = false;
	public bool mastered = false;

	public PuzzleState(int blockCount) {
		states = new BlockState[blockCount];
	}

	/// <summary>
	/// Returns true if the cell or sleep state differed or, for a flip block, if its flip data
	/// differed; the flip cache runs even when the first cache already reported a change.
	/// </summary>
	public bool CacheBlockAt(int i, Block block, ScreenOrientation orient) {
		bool hasChanged = states[i].CacheBlock(block, orient);
		if (block.typeId == BlockType.Flip && CacheFlipBlock(i, (FlipBlock)block, orient)) {
			hasChanged = true;
		}
		return hasChanged;
	}

	private bool CacheFlipBlock(int i, FlipBlock flip, ScreenOrientation orient) {
		// j stays -1 until a slot is chosen: slot 0 of a new one-element array, the entry already
		// tagged with index i, or a new slot appended at the end. Example: with entries for blocks
		// 3 and 7, caching block 5 finds no match, so j becomes 2 and the array grows to three.
		int j = -1;
		if (flips == null) {
			j = 0;
			flips = new FlipState[1];
		}
		if (j == -1) {
			for (int k = 0; k < flips.Length; k++) {
				if (flips[k].blockIndex == i) {
					j = k;
					break;
				}
			}
			if (j == -1) {
				j = flips.Length;
				Array.Resize<FlipState>(ref flips, flips.Length + 1);
			}
		}
		// The tag is written on every path so that a new slot, whose default blockIndex is 0, gets
		// its real index.
		flips[j].blockIndex = i;
		return flips[j].CacheFlipBlock(flip, orient);
	}

	/// <summary>
	/// For a flip block, CacheBlockAt must have run first, because the search expects an entry
	/// tagged with index i in flips.
	/// </summary>
	public void RepositionBlockAt(int i, Block block, ScreenOrientation orient) {
		states[i].RepositionBlock(block, orient);
		if (block.typeId == BlockType.Flip) {
			int j = 0;
			for (; j < flips.Length; j++) {
				if (flips[j].blockIndex == i) {
					break;
				}
			}
			flips[j].OrientFlipBlock((FlipBlock)block, orient);
		}
	}

    /// <summary>
    /// Returns null when the file is missing or cannot be read; an unreadable file is logged and
    /// deleted, so the next call finds no file.
    /// </summary>
    public static PuzzleState Load(string puzzleName)
    {
        string path = Application.persistentDataPath + "/" + puzzleName + ".dat";
        if (File.Exists(path))
        {
            try {
                using (FileStream stream = File.OpenRead(path)) {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    return (PuzzleState)binaryFormatter.Deserialize(stream);
                }
            } catch (Exception e) {
                Debug.Log(e.Message);
                Delete(puzzleName);
            }
        }
        return null;
    }

    /// <summary>
    /// Missing files are ignored and delete errors are only logged.
    /// </summary>
    public static void Delete(string puzzleName)
    {
        string path = Application.persistentDataPath + "/" + puzzleName + ".dat";
        if (File.Exists(path)) {
            try {
                File.Delete(path);
            } catch (Exception e) {
                Debug.Log(e.Message);
            }
        }
    }

    public void Save(string puzzleName)
    {
        // A state with zero moves is never written, and an existing file is left as it is;
        // FileMode.Create replaces any earlier file.
        if (moveCount > 0) {
            try {
                using (FileStream stream = File.Open(Application.persistentDataPath + "/" + puzzleName + ".dat", FileMode.Create)) {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Serialize(stream, this);
                }
            } catch (Exception e) {
                // A failed write deletes the file so that a partly written file is not loaded
                // later.
                Debug.Log(e.Message + " " + e.StackTrace);
                Delete(puzzleName);
            }
        }
    }

    /// <summary>
    /// Copies the scalars, clones the block array, and gives each flip entry its own colorIds
    /// array, so changing the copy's face colors leaves the original's unchanged.
    /// </summary>
    public PuzzleState Clone()
    {
        PuzzleState newState = new PuzzleState(states.Length);

        newState.moveCount = moveCount;
        newState.playTime = playTime;
        newState.solved = solved;
        newState.mastered = mastered;
        newState.states = (BlockState[])states.Clone();
        if (flips != null) {

            newState.flips = new FlipState[flips.Length];
            for (int i = 0; i < flips.Length; i++) {
                newState.flips[i] = flips[i];
                newState.flips[i].colorIds = (BlockColor[])flips[i].colorIds.Clone();
            }
        }

        return newState;
    }
}

/// <summary>
/// Per-block record of grid cell and sleep flag, kept in the frame used outside LandscapeLeft.
/// </summary>
[System.Serializable]
public struct BlockState {
	public Cell cell;
	public bool isSleeping;

	/// <summary>
	/// Takes the cell nearest the block's world position; in LandscapeLeft it rotates that cell
	/// counterclockwise, passing 8 and the block's rowCount, before comparing. Returns true and
	/// updates the fields only when the cell or sleep flag differs.
	/// </summary>
	public bool CacheBlock(Block block, ScreenOrientation orient) {
		Cell cellAt = BlockGrid.ClosestCell(block.transform.position);
		if (orient == ScreenOrientation.LandscapeLeft) {
			cellAt = Util.RotateCellCounterClockwise(cellAt, 8, block.rowCount);
		}
		if (cellAt != cell || isSleeping != block.isSleeping) {
			cell = cellAt;
			isSleeping = block.isSleeping;
			return true;
		}
		return false;
	}

	public void RepositionBlock(Block block, ScreenOrientation orient) {
		// The clockwise rotation undoes the counterclockwise one done in CacheBlock, turning the
		// stored cell back into the current screen frame.
		Cell cellPos = orient == ScreenOrientation.LandscapeLeft ? Util.RotateCellClockwise(cell, 8, block.rowCount) : cell;

		Vector3 oldPos = block.transform.position;
		// The position is column and row times Block.Size, e.g. r 2, c 3 with Size (1, 1) gives
		// (3, 2, 0).
		Vector3 newPos = new Vector3(Block.Size.x * cellPos.c, Block.Size.y * cellPos.r);

		block.stepCell = cellPos;
		if (block.isLinked) {
			block.SetLinked(false);
		}
		block.isSleeping = isSleeping;
		block.ClearAdjacentBlocks();
		block.hypnoCount = 0;
		if (block.isHypnoed) {
			block.Unhypnotize();
		}

		block.transform.position = newPos;
		// The collider moves by the same delta as the transform; stepStart and stepEnd both take
		// the master position, so no step is left in progress.
		block.blockCollider.Translate(newPos - oldPos);
		block.stepStart = block.masterTransform.position;
		block.stepEnd = block.stepStart;
		block.UpdateSpriteDepth();
		if (block.hypnoWave != null) {
			// The hypno wave is placed half a block right and half a block plus PerspHeight up
			// from the block, at z -1.
			block.hypnoWave.transform.localPosition = block.transform.position + new Vector3(Block.Size.x * 0.5f, Block.Size.y * 0.5f + Block.PerspHeight, -1f);
		}
	}
}

[System.Serializable]
public struct FlipState {
	public int blockIndex;
	public SerializableVector3 pivotRotation;
	public SerializableVector3 pivotPosition;
	public SerializableVector3 flipPosition;
	public BlockColor[] colorIds;

	/// <summary>
	/// Returns false and leaves the transforms untouched when all six stored colors already match;
	/// otherwise it records the colors and the pivot and flip poses.
	/// </summary>
	public bool CacheFlipBlock(FlipBlock flip, ScreenOrientation orient) {
		if (colorIds == null) {
			colorIds = new BlockColor[6];
		}
		if (orient == ScreenOrientation.LandscapeLeft) {
			// In LandscapeLeft, faces 0 and 2 keep their slots while the rest are permuted: flip
			// index 4 is stored at 1, 3 at 4, 5 at 3 and 1 at 5. OrientFlipBlock applies the
			// inverse.
			if (colorIds[0] == flip.colorIds[0] && colorIds[2] == flip.colorIds[2] && colorIds[1] == flip.colorIds[4] && colorIds[4] == flip.colorIds[3] && colorIds[3] == flip.colorIds[5] && colorIds[5] == flip.colorIds[1]) {
				return false;
			}
			colorIds[0] = flip.colorIds[0];
			colorIds[2] = flip.colorIds[2];
			colorIds[1] = flip.colorIds[4];
			colorIds[4] = flip.colorIds[3];
			colorIds[3] = flip.colorIds[5];
			colorIds[5] = flip.colorIds[1];

			// The current local pose is saved so the temporary rotation below can be undone after
			// it is recorded.
			Quaternion pivotRot = flip.pivot.localRotation;
			Vector3 pivotPos = flip.pivot.localPosition;
			Vector3 flipPos = flip.flipTransform.localPosition;
			Vector3 origPivotPos = flip.pivot.position;

			// Moves the pivot to the sprite position plus a half-block diagonal turned by the
			// sprite's local rotation, and shifts flipTransform back by the pivot's displacement.
			Vector3 dir = flip.spriteTransform.localRotation * (new Vector3(1f, 1f) * Block.Size.x * 0.5f);
			flip.pivot.position = flip.spriteTransform.position + dir;
			flip.flipTransform.position += origPivotPos - flip.pivot.position;

			// Rotates 90 degrees about the sprite's forward axis before recording; the -90 in
			// OrientFlipBlock reverses it.
			flip.pivot.Rotate(flip.spriteTransform.localRotation * Vector3.forward, 90f, Space.World);

			pivotPosition = new SerializableVector3(flip.pivot.localPosition);
			pivotRotation = new SerializableVector3(flip.pivot.localRotation.eulerAngles);
			flipPosition = new SerializableVector3(flip.flipTransform.localPosition);

			// Restore current state
			flip.pivot.localPosition = pivotPos;
			flip.pivot.localRotation = pivotRot;
			flip.flipTransform.localPosition = flipPos;

		} else {
			if (colorIds[0] == flip.colorIds[0] && colorIds[1] == flip.colorIds[1] && colorIds[2] == flip.colorIds[2] && colorIds[3] == flip.colorIds[3] && colorIds[4] == flip.colorIds[4] && colorIds[5] == flip.colorIds[5]) {
				return false;
			}
			Array.Copy(flip.colorIds, colorIds, 6);

			pivotPosition = new SerializableVector3(flip.pivot.localPosition);
			pivotRotation = new SerializableVector3(flip.pivot.localRotation.eulerAngles);
			flipPosition = new SerializableVector3(flip.flipTransform.localPosition);
		}
		return true;
	}

	public void OrientFlipBlock(FlipBlock flip, ScreenOrientation orient) {
		if (orient == ScreenOrientation.LandscapeLeft) {
			// Inverse of the permutation in CacheFlipBlock: stored slot 1 returns to index 4, 3 to
			// 5, 4 to 3 and 5 to 1.
			flip.colorIds[0] = colorIds[0];
			flip.colorIds[2] = colorIds[2];
			flip.colorIds[1] = colorIds[5];
			flip.colorIds[5] = colorIds[3];
			flip.colorIds[3] = colorIds[4];
			flip.colorIds[4] = colorIds[1];

			flip.pivot.localRotation = Quaternion.Euler(pivotRotation.value);
			flip.pivot.localPosition = pivotPosition.value;
			flip.flipTransform.localPosition = flipPosition.value;

			// Repeats the pivot re-centering from CacheFlipBlock, then turns -90 degrees to
			// restore the landscape pose.
			Vector3 origPivotPos = flip.pivot.position;
			Vector3 dir = flip.spriteTransform.localRotation * (new Vector3(1f, 1f) * Block.Size.x * 0.5f);
			flip.pivot.position = flip.spriteTransform.position + dir;
			flip.flipTransform.position += origPivotPos - flip.pivot.position;
			flip.pivot.Rotate(flip.spriteTransform.localRotation * Vector3.forward, -90f, Space.World);

		} else {
			Array.Copy(colorIds, flip.colorIds, 6);
			flip.pivot.localPosition = pivotPosition.value;
			flip.pivot.localRotation = Quaternion.Euler(pivotRotation.value);
			flip.flipTransform.localPosition = flipPosition.value;
		}
		// Face 0's color becomes the block's colorId, and entangled blocks get their entangle
		// sprite color refreshed.
		flip.colorId = colorIds[0];
		if (flip.entangleId != Entangle.None) {
			flip.entangleSprite.color = flip.GetEntangleColor();
		}
	}
}
