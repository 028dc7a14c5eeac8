/*
 * Keeps an object at a fractional screen position. Anchor maps anchor (0 to 1 on each axis)
 * between the camera's bottom-left and top-right world corners, adds offset, and subtracts the
 * MetaCam transform's local position. It reruns on every MetaCam resize and whenever
 * OnUpdateOffset changes the offset. An axis with anchoring turned off keeps its current local
 * value.
 */
using UnityEngine;

public class ScreenAnchor : MonoBehaviour {
  public Vector2 offset;
  public Vector2 anchor;
  public bool anchorsX = true;
  public bool anchorsY = true;

  Transform _transform;
  public Transform transform {
    get {
      if (_transform == null) { _transform = this.GetComponent<Transform>(); }
      return _transform;
    }
  }

  // Use this for initialization
  void Start () {
    _transform = this.transform;
    MetaCam.instance.onResize += this.Anchor;
    this.Anchor();
  }

  void OnDestroy () {
    if (MetaCam.instance != null) { MetaCam.instance.onResize -= this.Anchor; }
  }

  void Anchor () {
    float border = 0;
    Camera cam = MetaCam.instance.camera;
    Transform metaCamTransform = MetaCam.instance.transform;

    Vector2 botLeft = cam.ScreenToWorldPoint(Vector3.zero);
    Vector2 topRight = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight));

    Vector3 originalLocalPosition = this.transform.localPosition;
    // For example, anchor (0.5, 1) gives the top centre of the view before offset is added.
    Vector3 newLocalPosition = new Vector2(
      Mathf.Lerp(botLeft.x + border, topRight.x - border, anchor.x),
      Mathf.Lerp(botLeft.y + border, topRight.y - border, anchor.y)
    ) + offset - (Vector2)metaCamTransform.localPosition;
    newLocalPosition.z = originalLocalPosition.z;

    if (!anchorsX) { newLocalPosition.x = originalLocalPosition.x; }
    if (!anchorsY) { newLocalPosition.y = originalLocalPosition.y; }

    _transform.localPosition = newLocalPosition;
  }

  public void OnUpdateOffset (Vector3 value) {
    offset.x = value.x;
    offset.y = value.y;
    this.Anchor();
  }
}
