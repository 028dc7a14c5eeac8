/*
 * Scales a sprite so its world size matches either the visible camera area or fixedSize on each
 * axis. Stretched objects recompute on every MetaCam resize. Otherwise the size is set once in
 * Start and again whenever OnUpdateFixedSize is called.
 */
using UnityEngine;

public class ScreenStrech : MonoBehaviour {
  SpriteRenderer _spriteRenderer;
  Transform _transform;

  public bool stretchX, stretchY;
  public Vector2 fixedSize;

  // Use this for initialization
  void Start () {
    _spriteRenderer = this.GetComponent<SpriteRenderer>();
    _transform = this.transform;

    if (stretchX || stretchY) {
      MetaCam.instance.onResize += this.Stretch;
      this.Stretch();
    } else {
      this.FixSize();
    }
  }

  void OnDestroy () {
    if (MetaCam.instance != null) { MetaCam.instance.onResize -= this.Stretch; }
  }

  void Stretch () {
    Camera cam = Camera.main;

    // Visible world size is the distance between the screen's two corners in world space.
    Vector2 size =
      cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight)) -
      cam.ScreenToWorldPoint(Vector3.zero);

    Vector2 localSize = _spriteRenderer.sprite.bounds.size;

    Vector3 localScale = _transform.localScale;
    // Scale is target size over sprite size. For example, a 2-unit-wide sprite in a 10-unit-wide
    // view gets x scale 5; an axis that is not stretched uses fixedSize.
    localScale.x = this.stretchX ? size.x / localSize.x : this.fixedSize.x / localSize.x;
    localScale.y = this.stretchY ? size.y / localSize.y : this.fixedSize.y / localSize.y;
    _transform.localScale = localScale;
  }

  void FixSize () {
    Vector2 size = _spriteRenderer.sprite.bounds.size;
    Vector3 localScale = _transform.localScale;
    localScale.x = fixedSize.x / size.x;
    localScale.y = fixedSize.y / size.y;
    _transform.localScale = localScale;
  }

  public void OnUpdateFixedSize (Vector3 v) {
    this.fixedSize = v;
    this.FixSize();
  }
}
