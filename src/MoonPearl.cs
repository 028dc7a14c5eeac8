/*
 * Shows a pearl socket sprite that can fade in or darken. Start pins it to depth 9.5 and removes
 * the first child if the pearl is already found. Show fades the socket and any child from clear to
 * opaque after a delay, and Darken tweens the socket toward the wall grid's darken color.
 */
using UnityEngine;

public class MoonPearl : MonoBehaviour {
  public bool isFound;

  SpriteRenderer _socketRenderer;
  public SpriteRenderer socketRenderer {
    get {
      if (_socketRenderer == null) {
        _socketRenderer = GetComponent<SpriteRenderer>();
      }
      return _socketRenderer;
    }
  }

  void Start () {
    Vector3 pos = this.transform.position;
    pos.z = 9.5f;
    this.transform.position = pos;

    // Once the pearl is found its first child is removed, so later Show calls fade only the
    // socket.
    if (isFound && transform.childCount > 0) {
      Destroy(transform.GetChild(0).gameObject);
    }
  }

  public void Show (float delay) {
    socketRenderer.color = Util.ClearAlpha(socketRenderer.color);
    LeanTween.alpha(this.gameObject, 1, 0.4f).setDelay(delay);

    if (transform.childCount > 0) {
      SpriteRenderer s = transform.GetChild(0).GetComponent<SpriteRenderer>();
      s.color = Util.ClearAlpha(s.color);
      LeanTween.alpha(s.gameObject, 1, 0.4f).setDelay(delay);
    }
  }

  public void Darken () {
    LeanTween.value(this.gameObject, this.OnUpdateColor, socketRenderer.color,
      WallGrid.DarkenColor, WallGrid.DarkenDuration);
  }

  void OnUpdateColor (Color color) {
    socketRenderer.color = color;
  }
}
