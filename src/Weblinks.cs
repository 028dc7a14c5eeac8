/*
 * Swaps its image for the matching menu sprite on start, and opens the configured URL when its
 * button action fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class Weblinks : MonoBehaviour {
  public Image image;
  public string URL;

  // Use this for initialization
  void Start () {
    this.image.sprite =
      MetaCam.instance.sprites.GetMenuSpriteByName(this.image.sprite.name);
  }

  public void ButtonAction () {
    Application.OpenURL(URL);
  }
}
