/*
 * Runs the splash sequence. The splash sprite fades in after 0.25 s while the camera background
 * tweens to the main menu color. After a 2 s hold the splash fades out and the background tweens
 * toward the saved chapter's color, then the saved puzzle scene or the menu is loaded.
 */
using UnityEngine;

public class StartGame : MonoBehaviour {
  public GameObject splashSprite;

  // Use this for initialization
  void Start () {
    Util.SyncMenuSpriteRenderer(splashSprite.GetComponent<SpriteRenderer>());

    float fadeDur = 0.5f, delay = 0.25f;
    LeanTween.alpha(splashSprite, 1f, fadeDur).setOnComplete(OnCompleteSplashFadeIn).setDelay(delay);
    LeanTween
      .value(this.gameObject, MenuControl.OnUpdateCameraBG, camera.backgroundColor,
        MainMenuControl.BackgroundColor, delay);
  }

  void OnCompleteSplashFadeIn () {
    float fadeDur = 0.5f, delay = 0.25f, fadeOutDelay = 2.0f;

    Color targetBG = camera.backgroundColor;
    GameControl game = GameControl.instance;
    if (game.currentPuzzleName != null) {
      // Chapter indices are one above BlockColor values; chapter index -1 in the menu keeps the
      // current background.
      targetBG = WallGrid.BackgroundColorForId((BlockColor)(game.currentChapterIndex - 1));
    } else if (game.currentChapterIndex != -1) {
      targetBG = Block.ColorForId((BlockColor)(game.currentChapterIndex - 1));
    }

    LeanTween.alpha(splashSprite, 0f, fadeDur).setDelay(fadeOutDelay);
    // This tween starts after the splash has faded (2 s plus 0.5 s), and its completion triggers
    // the scene load.
    LeanTween
      .value(this.gameObject, MenuControl.OnUpdateCameraBG, camera.backgroundColor, targetBG, delay)
        .setDelay(fadeOutDelay + fadeDur)
        .setOnComplete(OnCompleteSplashFadeOut);
  }

  void OnCompleteSplashFadeOut () {
    GameControl game = GameControl.instance;
    if (game.currentPuzzleName != null) {
      Application.LoadLevel(game.currentPuzzleName);
    } else {
      Application.LoadLevel("Menu");
    }
  }
}
