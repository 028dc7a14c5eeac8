/*
 * Loads the game and menu sprite atlases from Resources for a chosen resolution and finds sprites
 * by name, so scenes and prefabs can change resolution by swapping each sprite for its same-named
 * one in the new atlas. When a loaded atlas texture is larger than SystemInfo.maxTextureSize,
 * loading retries one resolution lower. SyncScene updates live renderers, and SyncResources
 * updates prefabs in Resources before releasing unused assets.
 */
using UnityEngine;

public class Spritesheet {

	private Sprite[] spritesArray;
	private Sprite[] menuSpritesArray;
	/// <summary>
	/// With Undefined, game sprites are not loaded, spritesArray stays null and GetSpriteByName
	/// returns null.
	/// </summary>
	private SpriteResolution _resolution = SpriteResolution.Undefined;
	private MenuResolution _menuResolution;

	public Spritesheet(SpriteResolution res, MenuResolution menuRes) {
		_resolution = res;
		_menuResolution = menuRes;
		if (res != SpriteResolution.Undefined) {
			LoadSprites();
		}
		LoadMenuSprites();
	}

	public SpriteResolution resolution {
		get {
			return _resolution;
		}
		// Reloads only when the value changes; after a fallback, the getter reports the resolution
		// that was actually loaded.
		set {
			if (value != _resolution) {
				_resolution = value;
				if (_resolution != SpriteResolution.Undefined) {
					LoadSprites();
				}
			}
		}
	}

	public MenuResolution menuResolution {
		get {
			return _menuResolution;
		}
		set {
			if (value != _menuResolution) {
				_menuResolution = value;
				LoadMenuSprites();
			}
		}
	}

	private void LoadSprites() {
		string resStr = string.Empty;
		switch (_resolution) {
		case SpriteResolution.r1x:
			resStr = "1x";
			break;
		case SpriteResolution.r2x:
			resStr = "2x";
			break;
		case SpriteResolution.r3x:
			resStr = "3x";
			break;
		case SpriteResolution.r4x:
			resStr = "4x";
			break;
        }
        // Only the first sprite's texture is size-checked. If it is too large, loading steps one
        // enum value down and recurses while above r1x; at r1x the oversized atlas is kept.
        spritesArray = Resources.LoadAll<Sprite>("Atlases/atlas_" + resStr);
		if (spritesArray.Length > 0) {
			Texture spriteTex = spritesArray[0].texture;
			if (spriteTex.width > SystemInfo.maxTextureSize || spriteTex.height > SystemInfo.maxTextureSize) {
				if (_resolution > SpriteResolution.r1x) {
					_resolution = _resolution - 1;
					spritesArray = null;
					LoadSprites();
				}
			}
		}
	}

	private void LoadMenuSprites() {
		string resStr = string.Empty;
		switch (_menuResolution) {
		case MenuResolution.hand1x:
			resStr = "hand_1x";
			break;
		case MenuResolution.hand2x:
			resStr = "hand_2x";
			break;
		case MenuResolution.r1x:
			resStr = "1x";
			break;
		case MenuResolution.r2x:
			resStr = "2x";
			break;
		}
		menuSpritesArray = Resources.LoadAll<Sprite>("Atlases/menu_" + resStr);
		if (menuSpritesArray.Length > 0) {
			Texture spriteTex = menuSpritesArray[0].texture;
			if (spriteTex.width > SystemInfo.maxTextureSize || spriteTex.height > SystemInfo.maxTextureSize) {
				// Only r2x and hand2x step one enum value down; other menu resolutions keep an
				// oversized atlas.
				if (_menuResolution == MenuResolution.r2x || _menuResolution == MenuResolution.hand2x) {
					_menuResolution = _menuResolution - 1;
					menuSpritesArray = null;
					LoadMenuSprites();
				}
			}
		}
	}

	/// <summary>
	/// Linear search by exact name; returns the first match, or null.
	/// </summary>
	public Sprite GetSpriteByName(string spriteName) {
		if (spritesArray != null) {
			for (int i = 0; i < spritesArray.Length; i++) {
				if (spritesArray[i].name.Equals(spriteName)) {
					return spritesArray[i];
				}
			}
		}
		return null;
	}

	public Sprite GetMenuSpriteByName(string spriteName) {
		if (menuSpritesArray != null) {
			for (int i = 0; i < menuSpritesArray.Length; i++) {
				if (menuSpritesArray[i].name.Equals(spriteName)) {
					return menuSpritesArray[i];
				}
			}
		}
		return null;
	}

	public void SyncScene() {
		SpriteRenderer[] rends = GameObject.FindObjectsOfType<SpriteRenderer>();
		foreach (SpriteRenderer r in rends) {
			if (r.sprite != null) {
				// The game atlas is checked first, so a name present in both atlases takes the
				// game sprite.
				Sprite repl = GetSpriteByName(r.sprite.name);
				if (repl != null) {
					r.sprite = repl;
				} else {
					repl = GetMenuSpriteByName(r.sprite.name);
					if (repl != null) {
						r.sprite = repl;
					} else {
						Debug.Log("Could not find replacement sprite " + r.sprite.name);
					}
				}
			} else {
				Debug.Log("Sprite Renderer of " + r.gameObject.name + " is null.");
			}
		}
	}

	public void SyncResources() {
		// Don't sync if sprite is already of the correct resolution
		SpriteRenderer test = Resources.Load<SpriteRenderer>("1_hori");
		// The 1_hori prefab is the probe for all prefabs, and spritesArray must already be loaded
		// because its first texture is read here.
		if (test.sprite.texture == spritesArray[0].texture) {
			return;
		}

		string[] blockNames = {
			"1_hori", "2_hori", "3_hori", "1_vert", "2_vert", "3_vert",
			"flip_bottom", "flip_hori", "flip_left", "flip_right", "flip_top", "flip_vert",
			"train_hori", "train_vert", "hypno_wave", "solved-glyph-glow"
		};
		foreach (string name in blockNames) {
			SpriteRenderer r = Resources.Load<SpriteRenderer>(name);
			if (r.sprite != null) {
				Sprite repl = GetSpriteByName(r.sprite.name);
				if (repl != null) {
					r.sprite = repl;
				} else {
					Debug.Log("Could not find replacement sprite " + r.sprite.name);
				}
			} else {
				Debug.Log("Sprite Renderer of " + r.gameObject.name + " is null.");
			}
		}

		// The sleep block sprites, the three goo prefabs and the sleep Zs prefab each swap their
		// own sprites by name.
		BlockSprite[] sleepsRes = Resources.LoadAll<BlockSprite>("Sleep");
		foreach (BlockSprite sleep in sleepsRes) {
			sleep.SyncResolution();
		}

		StickyGoo[] stickyRes = {
			Resources.Load<StickyGoo>("sticky_goo_1"),
			Resources.Load<StickyGoo>("sticky_goo_2"),
			Resources.Load<StickyGoo>("sticky_goo_3")
		};
		foreach (StickyGoo sticky in stickyRes) {
			sticky.SyncResolution();
		}

		SleepZs zsRes = Resources.Load<SleepZs>("sleep_zs");
		if (zsRes != null) {
			zsRes.SyncResolution();
		}

		// References are dropped so that old atlas textures, which the updated prefabs no longer
		// use, can be released by UnloadUnusedAssets.
		sleepsRes = null;
		stickyRes = null;
		zsRes = null;

		Resources.UnloadUnusedAssets();
	}
}
