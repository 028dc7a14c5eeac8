/*
 * A menu button with a progress state, a pearl indicator and a shadow, all animated with
 * LeanTween. Show clears each part and tweens it back in with staggered delays. When the scale
 * tween ends, OnShow re-enables input unless the state is Locked and runs the caller's callback.
 * Hide fades the parts out and can grow the sprite after detaching the label. The state setter
 * calls the StateChanged hook only on a real change.
 */
using UnityEngine;
using System;

public class StateButton : Button {
  public static ProgressState DefaultState = ProgressState.Unsolved;

  public GameObject shadow;
  [SerializeField]
  protected ProgressState _state = DefaultState;
  public ProgressState state {
    get { return this._state; }
    set {
      if (this._state != value) {
        this._state = value;
        this.StateChanged();
      }
    }
  }

  public BlockColor colorId;

  public int itemIndex;

  [SerializeField]
  protected bool _moonPearl = false;
  public bool moonPearl {
    get { return this._moonPearl; }
    set {
      if (this._moonPearl != value) {
        this._moonPearl = value;
        // Pearl visibility follows the flag only when the value changes through this setter.
        this.pearlRenderer.gameObject.SetActive(this._moonPearl);
      }
    }
  }

  public Sprite[] stateSprites;

  public SpriteRenderer pearlRenderer;

  Action onCompleteShow;
  public override void OnShow() {
    this.interactive = this._state != ProgressState.Locked;
    if (this.onCompleteShow != null) {
      this.onCompleteShow();
    }
  }

  public override void SyncResolution () {
    base.SyncResolution();

    Spritesheet metaSprites = MetaCam.instance.sprites;

    // Each sprite is replaced with the same-named sprite from the current menu sheet, so those
    // names must exist there.
    pearlRenderer.sprite = metaSprites.GetMenuSpriteByName(pearlRenderer.sprite.name);

    if (stateSprites != null) {
      for (int i = 0; i < stateSprites.Length; i++) {
        stateSprites[i] = metaSprites.GetMenuSpriteByName(stateSprites[i].name);
      }
    }

    SpriteRenderer shadowRenderer = shadow.GetComponent<SpriteRenderer>();
    shadowRenderer.sprite = metaSprites.GetMenuSpriteByName(shadowRenderer.sprite.name);
  }

  public void Show (float delay) {
    this.Show(delay, null);
  }

  public void Show (float delay, System.Action onComplete) {
    // Input stays off during the animation until OnShow runs when the scale tween completes.
    this.interactive = false;
    this.onCompleteShow = onComplete;

    // Initial prep

    Color c;

    c = spriteRenderer.color;
    // The current alpha becomes the fade target, so the button returns to the alpha it had.
    float targetA = c.a;
    c.a = 0;
    spriteRenderer.color = c;

    // logo
    LeanTween.alpha(
      this.gameObject, targetA, 0.1f
    ).setDelay(delay);

    // Starts at half size and springs elastically to full size over 0.6 s.
    this.transform.localScale = Vector3.one * 0.5f;
    LeanTween.scale(
      this.gameObject, Vector3.one, 0.6f
    ).setEase(LeanTweenType.easeOutElastic).setDelay(delay).setOnComplete(this.OnShow);

    // label

    label.color = Util.ClearAlpha(label.color);
    LeanTween.value(
      this.gameObject, OnUpdateLabelAlpha, 0, 1.0f, 0.2f
    ).setDelay(delay + 0.1f);

    // moon pearl

    pearlRenderer.color = Util.ClearAlpha(pearlRenderer.color);
    LeanTween.alpha(
      pearlRenderer.gameObject, 1, 0.2f
    ).setDelay(delay + 0.1f);

    // shadow

    SpriteRenderer shadowRenderer = shadow.GetComponent<SpriteRenderer>();

    c = shadowRenderer.color;
    c.a = 0;
    shadowRenderer.color = c;

    // The shadow settles at 0.32 alpha, not fully opaque.
    LeanTween.alpha(
      shadow, 0.32f, 0.2f
    ).setDelay(delay + 0.15f);
  }

  public void Hide (float delay, bool grow) {
    this.interactive = false;

    LeanTween.value(
      this.gameObject, OnUpdateLabelAlpha, 1, 0, 0.2f
    ).setDelay(grow ? delay + 0.2f : delay);

    LeanTween.alpha(shadow, 0, 0.2f).setDelay(delay);
    LeanTween.alpha(pearlRenderer.gameObject, 0, 0.2f).setDelay(delay);

    float spriteAlphaDelay = delay + 0.3f;
    // When growing, the sprite doubles in size as it fades. The label moves to the parent so it no
    // longer follows this transform's scale.
    if (grow) {
      spriteAlphaDelay = delay + 0.2f;
      LeanTween.scale(
        this.gameObject, Vector3.one * 2, 0.4f
      ).setDelay(delay);

      label.transform.parent = this.transform.parent;
    }

    LeanTween.alpha(
      this.gameObject, 0, 0.2f
    ).setDelay(spriteAlphaDelay);
  }

  public void Unlock () {
    // Marks the button Unsolved and replays the entry animation with no delay.
    this.state = ProgressState.Unsolved;
    this.Show(0);
  }

  public void Complete (ProgressState completeState) {
    this.state = completeState;
    // A quick squeeze to 0.8 scale and back, ping-ponging over two loops.
    LeanTween.scale(
      this.gameObject, Vector3.one * 0.8f, 0.07f
    ).setLoopType(LeanTweenType.pingPong).setLoopCount(2);
  }

  /// <summary>
  /// Hook for subclasses, called after _state changes through the state setter.
  /// </summary>
  protected virtual void StateChanged () {
  }
}
