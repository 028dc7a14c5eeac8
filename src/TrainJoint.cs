using UnityEngine;

/**
 * The joint between two consecutive caterpillar segments: centred between them on their top
 * faces and drawn over them, turned and stretched along the line between them. It follows them
 * while enabled.
 */
public class TrainJoint : MonoBehaviour {
  public TrainBlock a;
  public TrainBlock b;

  void Awake() {
    enabled = false;
  }

  void Update() {
    UpdatePosition();
  }

  public TrainBlock Other(TrainBlock segment) {
    return segment == a ? b : a;
  }

  public void UpdatePosition() {
    Vector3 diff = b.transform.position - a.transform.position;
    Vector3 pos = (a.transform.position + b.transform.position) * 0.5f + new Vector3(Block.Size.x * 0.5f, Block.Size.y * 0.5f + Block.PerspHeight);
    pos.z = Mathf.Min(a.spriteTransform.position.z, b.spriteTransform.position.z) - 0.01f;
    transform.position = pos;
    transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg);
    Vector3 scale = transform.localScale;
    scale.x = new Vector2(diff.x, diff.y).magnitude / Block.Size.x;
    transform.localScale = scale;
  }
}
