/*
 * An undo button with three states. None shows a dimmed icon and refuses input, Undo shows the
 * undo icon fully, and Reset shows the reset icon. The state setter swaps the icon at once.
 * SetState instead steps through the anim frames over 0.2 s when entering or leaving Reset, and
 * input is refused while those frames play.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class UndoButton : Button {
  /// <summary>
  /// Frames run from the undo icon to the reset icon, and tween values 0 to 1 map onto them.
  /// </summary>
  private static string[] anim = new string[] {
    "undo",
    "reset00",
    "reset01",
    "reset02",
    "reset03",
    "reset04",
    "reset05",
    "reset"
  };

  bool animating = false;

  UndoState _state;
  public UndoState state {
    get {
      return this._state;
    }
    set {
      this._state = value;
      switch(this._state) {
        case UndoState.None:
          this.spriteRenderer.color = Util.SetAlpha(this.spriteRenderer.color, 0.5f);
          this.spriteRenderer.sprite = MetaCam.instance.sprites.GetMenuSpriteByName("undo");
          this.showAlpha = 0.5f;
          break;
        case UndoState.Undo:
          this.spriteRenderer.color = Util.SetAlpha(this.spriteRenderer.color, 1.0f);
          this.spriteRenderer.sprite = MetaCam.instance.sprites.GetMenuSpriteByName("undo");
          this.showAlpha = 1;
          break;
        case UndoState.Reset:
          this.spriteRenderer.color = Util.SetAlpha(this.spriteRenderer.color, 1.0f);
          this.spriteRenderer.sprite = MetaCam.instance.sprites.GetMenuSpriteByName("reset");
          this.showAlpha = 1;
          break;
      }
    }
  }

  public void SetState (UndoState value) {
    if (value != this._state) {
      // Leaving Reset plays the frames backwards and entering it plays them forwards. Moving
      // between None and Undo changes only alpha.
      if (this._state == UndoState.Reset) {
        this.animating = true;
        LeanTween.value(this.gameObject, this.OnUpdateSprite, 1, 0, 0.2f).setOnComplete(this.OnCompleteSprite);
      } else if (value == UndoState.Reset) {
        this.animating = true;
        LeanTween.value(this.gameObject, this.OnUpdateSprite, 0, 1, 0.2f).setOnComplete(this.OnCompleteSprite);
      }

      this._state = value;
      if (this._state == UndoState.None) {
        this.spriteRenderer.color = Util.SetAlpha(this.spriteRenderer.color, 0.5f);
        this.showAlpha = 0.5f;
      } else {
        this.spriteRenderer.color = Util.SetAlpha(this.spriteRenderer.color, 1.0f);
        this.showAlpha = 1;
      }
    }
  }

  void OnUpdateSprite (float value) {
    // For example, value 0.3 gives index round(2.1) = 2, the frame reset01.
    int index = Mathf.RoundToInt(value * (anim.Length - 1));
    this.spriteRenderer.sprite = MetaCam.instance.sprites.GetMenuSpriteByName(anim[index]);
  }

  void OnCompleteSprite () {
    this.animating = false;
  }

  public override bool interactive {
    get {
      // The stored flag is kept but overridden while the state is None or the frames are
      // animating.
      if (this._state == UndoState.None || this.animating) { return false; }
      return this._interactive;
    }
    set {
      this._interactive = value;
    }
  }
}
