/*
 * Groups blocks under one parent transform and plays the attached audio while entangled. The audio
 * is stopped when the application pauses. AddBlock reparents a block and points its collider at
 * this transform. It also sets the block's step start and end to this position, so the block
 * begins at rest.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntanglementMaster : MonoBehaviour {
	public List<Block> blocks = new List<Block>();
	public List<Block> attachedBlocks = new List<Block>();
	public bool isSnapping = false;
	private bool _isEntangled;
	public uint[] locks = new uint[2];
	public Block attachGoal;
	public BlockCollider blockCollider;

	public bool isEntangled {
		get {
			return _isEntangled;
		}
		set {
			_isEntangled = value;
			if (_isEntangled) {
				audio.Play();
			}
			else {
				audio.Stop();
			}
		}
	}

	void OnApplicationPause (bool pauseStatus) {
		if (pauseStatus) {
			audio.Stop();
		}
		else if (_isEntangled) {
			audio.Play();
		}
	}

	public bool isSleeping {
		get {
			foreach (Block block in blocks) {
				if (block.isSleeping) {
					return true;
				}
			}
			return false;
		}
	}

	public Block lastBlock {
		get {
			// Needs at least one block.
			return blocks[blocks.Count - 1];
		}
	}

	private Transform _transform;
	public Transform transform {
		get {
			if (_transform == null) {
				_transform = GetComponent<Transform>();
			}
			return _transform;
		}
	}

	public void AddBlock (Block block) {
		block.entangleMaster = this;
		block.transform.parent = transform;
		block.blockCollider.transform = transform;
		blocks.Add(block);
		block.stepStart = transform.position;
		block.stepEnd = block.stepStart;
	}
}
