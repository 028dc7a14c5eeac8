using UnityEngine;
using System.Collections.Generic;

/**
 * One single-cell segment of a caterpillar. The segments are chained by TrainJoints. Either end
 * can be dragged and steps a cell at a time; every other segment steps into the cell its
 * predecessor leaves, so the chain follows the end's path. Middles can't be grabbed.
 */
public class TrainBlock : Block {
  // The end leading the chain.
  public TrainBlock head;

  private List<TrainJoint> _joints;
  private List<TrainBlock> _segments;

  // The joints to the neighbouring segments.
  public List<TrainJoint> joints {
    get {
      if (_joints == null) {
        _joints = new List<TrainJoint>();
        foreach (TrainJoint joint in FindObjectsOfType<TrainJoint>()) {
          if (joint.a == this || joint.b == this) {
            _joints.Add(joint);
          }
        }
      }
      return _joints;
    }
  }

  public bool isHead {
    get { return joints.Count < 2; }
  }

  // The chain from this segment towards an end; its last entry is that end.
  public List<TrainBlock> segments {
    get {
      if (_segments == null) {
        _segments = new List<TrainBlock>();
        TrainBlock prev = null;
        TrainBlock cur = this;
        while (cur != null) {
          TrainBlock next = null;
          foreach (TrainJoint joint in cur.joints) {
            TrainBlock other = joint.Other(cur);
            if (other != prev) {
              next = other;
            }
          }
          if (next != null) {
            _segments.Add(next);
          }
          prev = cur;
          cur = next;
        }
      }
      return _segments;
    }
  }

  public TrainBlock otherHead {
    get { return segments[segments.Count - 1]; }
  }

  public override bool isGrabable {
    get { return isHead && base.isGrabable; }
  }

  public void SetTrainJointActive(bool active) {
    foreach (TrainJoint joint in joints) {
      joint.enabled = active;
      joint.UpdatePosition();
    }
  }

  // The chain can't step onto itself.
  public override bool CanMoveBy(Cell norm) {
    Cell next = stepCell + norm;
    foreach (TrainBlock segment in segments) {
      if (segment.stepCell == next) {
        return false;
      }
    }
    return base.CanMoveBy(norm);
  }

  public override void SetStepNormal(Vector3 norm, Vector3 end) {
    base.SetStepNormal(norm, end);
    Vector3 lead = stepStart;
    foreach (TrainBlock segment in segments) {
      segment.stepEnd = lead;
      lead = segment.stepStart;
    }
    PuzzleController.instance.audio.PlayOneShot(PuzzleController.instance.trainSound);
  }

  // The segments keep pace with the end's step.
  public override void FinishStepped(float t) {
    foreach (TrainBlock segment in segments) {
      segment.SetPosition(Vector3.Lerp(segment.stepStart, segment.stepEnd, t));
      if (t == 1f) {
        segment.stepStart = segment.stepEnd;
        segment.stepCell = BlockGrid.ClosestCell(segment.transform.position);
      }
    }
    base.FinishStepped(t);
  }

  override protected void Start() {
    base.Start();
    head = isHead ? this : otherHead;
    if (!isHead) {
      Move = new BlockEventMethod(MoveTrainSegment);
    }
    InitShape();
    // Segments move together and never push each other.
    blockCollider.tag = 1;
  }
}
