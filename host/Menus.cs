// The "Menu" scene and the menu prefabs MenuLoader and the menus make: main, chapter (with its puzzle list pages),
// moon-pearl and info menus, each in a normal and a hand version, and the audio drawer.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds two separate sets of linked menu prefabs, one normal and one hand, and registers the
/// "Menu" scene. The scene's factory makes a camera with a MetaCam and a MenuLoader whose six
/// prefab fields point into those two sets. Each builder assigns the parts it cares about
/// explicitly, then Fill gives every still-empty serialized field a blank part named after it, so
/// the menu scripts find no null references. Register must run after Host.Chapters is read, because
/// MoonMenu sizes its pearl rows from it. The click clip is made before any button, because Btn
/// hands it to each button it creates.
/// </summary>
internal static class Menus
{
	/// <summary>
	/// A drawer with no parent, made into a prefab, for other builders to share (the puzzle menu
	/// bars use it); each menu still builds its own drawer as a child.
	/// </summary>
	public static AudioDrawer AudioDrawer;
	static AudioClip click;

	public static void Register()
	{
		// Set first, because every Btn call after this stores it as the button's sound.
		click = Build.Clip("click", 0.2f);
		AudioDrawer = Build.Prefab(Drawer(null, 1));
		// Each Set call makes fresh objects, so the normal and hand menus never share an instance.
		MenuControl[] normal = Set(), hand = Set();
		Player.RegisterScene("Menu", () =>
		{
			Camera cam = Host.Camera();
			cam.gameObject.AddComponent<MetaCam>();
			MenuLoader l = cam.gameObject.AddComponent<MenuLoader>();
			// The casts rely on Set returning main, chapter and moon-pearl menus at indices 0, 1
			// and 2.
			l.mainMenuPrefab = (MainMenuControl)normal[0];
			l.chapterMenuPrefab = (ChapterMenuControl)normal[1];
			l.moonPearlMenuPrefab = (MoonPearlMenuControl)normal[2];
			l.mainMenuHandPrefab = (MainMenuControl)hand[0];
			l.chapterMenuHandPrefab = (ChapterMenuControl)hand[1];
			l.moonPearlMenuHandPrefab = (MoonPearlMenuControl)hand[2];
		});
	}

	// One set of menu prefabs that lead to each other.
	static MenuControl[] Set()
	{
		MainMenuControl main = Build.Obj("MainMenu").AddComponent<MainMenuControl>();
		ChapterMenuControl chapter = Build.Obj("ChapterMenu").AddComponent<ChapterMenuControl>();
		MoonPearlMenuControl moon = Build.Obj("MoonPearlMenu").AddComponent<MoonPearlMenuControl>();
		PuzzleListMenuControl list = Build.Obj("PuzzleList").AddComponent<PuzzleListMenuControl>();
		InfoMenuControl info = Build.Obj("InfoMenu").AddComponent<InfoMenuControl>();
		// The info menu is left out of this array: it is linked as a GameObject, made into a
		// prefab on its own, and not returned.
		MenuControl[] menus = { main, chapter, moon, list };
		foreach (MenuControl m in menus)
		{
			m.moonPearlMenuPrefab = moon;
		}
		// The links are wired before Build.Prefab runs, so each prefab refers to its siblings of
		// the same set.
		main.chapterMenuPrefab = moon.chapterMenuPrefab = chapter;
		main.infoMenuPrefab = info.gameObject;
		chapter.mainMenuPrefab = moon.mainMenuPrefab = info.mainMenuPrefab = main;
		chapter.puzzleListPrefab = list;
		MainMenu(main, list.chapterTitles);
		ChapterMenu(chapter);
		PuzzleList(list);
		MoonMenu(moon);
		InfoMenu(info);
		// Every builder above has already run, so each prefab is made from a complete object.
		foreach (MenuControl m in menus)
		{
			Build.Prefab(m);
		}
		Build.Prefab(info);
		return menus;
	}

	static void MainMenu(MainMenuControl m, string[] titles)
	{
		Transform t = m.transform;
		m.title = Part(t, "title", 0, 3f).gameObject;
		m.infoButton = Build.Anchor(Btn<Button>(t, "infoButton", "info"), 0, 0, 0.5f, 0.5f);
		m.audioButton = Build.Anchor(Btn<Button>(t, "audioButton", "audio"), 1, 0, -0.5f, 0.5f);
		m.audioButton.showAlpha = 0.5f;
		m.moonButton = Build.Anchor(Btn<Button>(t, "moonButton", "moon"), 0.5f, 0, 0, -0.6f);
		m.audioDrawer = Drawer(t, 0);
		m.chapterButtons = new StateButton[9];
		for (int i = 0; i < 9; i++)
		{
			// Three columns and three rows: i % 3 - 1 gives -1, 0 or 1, and integer i / 3 gives
			// the row. For i = 4, x = 0 and y = 1.4 - 1.7 = -0.3. The index is one-based here, and
			// titles must hold at least nine entries.
			m.chapterButtons[i] = StateBtn<ChapterButton>(t, "chapter" + (i + 1), (i % 3 - 1) * 1.8f, 1.4f - i / 3 * 1.7f, "chapter", i + 1, titles[i]);
		}
		// Runs after the explicit assignments, so only the fields left null receive blank parts.
		Fill(m);
	}

	static void ChapterMenu(ChapterMenuControl m)
	{
		Transform t = m.transform;
		m.backButton = Build.Anchor(Btn<Button>(t, "backButton", "back"), 0, 1, 0.5f, -0.5f);
		m.audioButton = Build.Anchor(Btn<Button>(t, "audioButton", "audio"), 1, 1, -0.5f, -0.5f);
		m.moonButton = Build.Anchor(Btn<Button>(t, "moonButton", "moon"), 0.5f, 0, 0, -0.6f);
		m.audioDrawer = Drawer(t, 1);
		PageControl pc = m.pageControl = Build.Obj("pageControl", t).AddComponent<PageControl>();
		// A 7.68 by 8.9 collider gives the page control its hit area.
		Build.Box(pc.gameObject, 7.68f, 8.9f);
		pc.pageTransform = Build.Obj("pages", t).transform;
		pc.indicator = Build.Anchor(Build.Obj("indicator", t).AddComponent<PageIndicator>(), 0.5f, 0, 0, 1.4f);
		Part(pc.indicator.transform, "page", 0, 0);
	}

	static void PuzzleList(PuzzleListMenuControl m)
	{
		Transform t = m.transform;
		m.iconRenderer = Part(t, "icon", 0, 2.9f);
		m.titleLabel = Build.Text(Build.Obj("title", t, 0, 2.9f), "");
		m.iconRenderer.color = m.titleLabel.color = new Color(1, 1, 1, 0.5f);
		// Ten icon sprites, chapter_icon1 to chapter_icon10.
		m.iconSprites = Enumerable.Range(1, 10).Select(i => Build.BlankSprite("chapter_icon" + i)).ToArray();
		m.puzzleButtons = new StateButton[PuzzleListMenuControl.PuzzleCount];
		for (int i = 0; i < m.puzzleButtons.Length; i++)
		{
			// Four columns: x steps -2.1, -0.7, 0.7, 2.1, and each row of four drops 1.25. For i =
			// 5, x = -0.7 and y = 0.55. Unlike the chapter buttons, itemIndex is zero-based while
			// the label is one-based.
			m.puzzleButtons[i] = StateBtn<PuzzleButton>(t, "puzzle" + (i + 1), -2.1f + i % 4 * 1.4f, 1.8f - i / 4 * 1.25f, "puzzle", i, (i + 1).ToString());
		}
	}

	static void MoonMenu(MoonPearlMenuControl m)
	{
		Transform t = m.transform;
		m.audioButton = Build.Anchor(Btn<Button>(t, "audioButton", "audio"), 1, 1, -0.5f, -0.5f);
		m.backButton = Build.Anchor(Btn<Button>(t, "backButton", "back"), 0, 1, -0.5f, 0.5f);
		m.audioDrawer = Drawer(t, 1);
		m.glow = Part(t, "glow", 0, -2.5f).gameObject;
		m.glow.SetActive(false);
		// The tenth chapter's button is labelled "X" with index 10, so StateBtn gives it colour id
		// 9.
		m.chapterButton = StateBtn<ChapterButton>(t, "chapter10", 0, -2.5f, "chapter", 10, "X");
		m.pearlsTransform = Build.Obj("pearls", t).transform;
		// One row for each chapter index from 1 to Count - 2, each row 0.5 lower than the last
		// (chapter 1 at y 2.6).
		for (int c = 1; c < Host.Chapters.Count - 1; c++)
		{
			Transform row = Build.Obj("chapter" + c, m.pearlsTransform, 0, 3.1f - c * 0.5f).transform;
			// A row holds at most 16 pearls, even when the chapter has more puzzles.
			int n = Mathf.Min(16, Host.Chapters[c].puzzleNames.Count);
			for (int p = 0; p < n; p++)
			{
				// Centres the row on x = 0 with 0.4 spacing: for n = 4, x is -0.6, -0.2, 0.2 and
				// 0.6.
				Build.Sprite(Build.Obj("pearl" + c + "." + (p + 1), row, (p - (n - 1) / 2f) * 0.4f, 0), "pearl");
			}
		}
		GameObject ditty = Build.Obj("unlock_ditty");
		AudioSource source = ditty.AddComponent<AudioSource>();
		source.clip = Build.Clip("unlock_ditty", 4f);
		// With playOnAwake set, each instance made from this prefab starts its clip at once.
		source.playOnAwake = true;
		m.unlockDittyPrefab = Build.Prefab(ditty.AddComponent<Ditty>());
		Fill(m);
	}

	static void InfoMenu(InfoMenuControl m)
	{
		Transform t = m.transform;
		m.canvasGroup = m.gameObject.AddComponent<CanvasGroup>();
		m.scaler = m.gameObject.AddComponent<CanvasScaler>();
		AudioSource source = m.gameObject.AddComponent<AudioSource>();
		source.clip = Build.Clip("info_back", 0.3f);
		source.playOnAwake = false;
		// Ui gives the text a collider the size of its rectangle, which UiEvent needs for hits.
		Text text = Ui<Text>(t, "info", 0, 1.5f, 6, 5);
		text.text = "Made with care. Thanks for playing.";
		m.rateButton = Ui<Image>(t, "rate", 0, -2.2f, 2, 0.8f).gameObject;
		// A tap on the back image calls the info menu's FadeOut by name.
		Tap(Ui<Image>(t, "back", -2.9f, 4f, 0.8f, 0.8f), m, "FadeOut", null);
		for (int i = 0; i < 3; i++)
		{
			// Three link images in a row 1.6 apart, each tapping through to its own
			// Weblinks.ButtonAction.
			Weblinks w = Ui<Image>(t, "link" + (i + 1), (i - 1) * 1.6f, -3.6f, 1.2f, 1.2f).gameObject.AddComponent<Weblinks>();
			w.image = w.GetComponent<Image>();
			w.URL = "https://example.com/link" + (i + 1);
			Tap(w, w, "ButtonAction", null);
		}
		FadeScrollBar bar = Ui<Image>(t, "scrollbar", 3.5f, 1.5f, 0.1f, 4).gameObject.AddComponent<FadeScrollBar>();
		bar.image = bar.GetComponent<Image>();
		bar.image.color = new Color(1, 1, 1, 0.5f);
		// Dragging over the text calls the scrollbar's FadeItIn. The tap is null, so taps on the
		// text do nothing.
		Tap(text, bar, null, "FadeItIn");
	}

	// A UI element (as under a canvas) with a collider the size of its rectangle.
	static T Ui<T>(Transform parent, string name, float x, float y, float w, float h) where T : Graphic
	{
		GameObject go = Build.Obj(name, parent, x, y);
		Build.Box(go, w, h);
		T g = go.AddComponent<T>();
		// Only an Image gets a sprite, named after the element. A Text keeps its own content.
		if (g is Image image)
		{
			image.sprite = Build.BlankSprite(name);
		}
		return g;
	}

	static void Tap(Component c, MonoBehaviour target, string tap, string drag)
	{
		// The methods are looked up by name only when the gesture happens. They must be public and
		// take no parameters, because Call uses GetMethod without flags and passes no arguments.
		UiEvent e = c.gameObject.AddComponent<UiEvent>();
		e.target = target;
		e.tap = tap;
		e.drag = drag;
	}

	public static AudioDrawer Drawer(Transform parent, float anchorY)
	{
		GameObject go = Build.Obj("audioDrawer", parent);
		Build.Sprite(go, "drawer");
		// anchorY 0 puts the drawer at the bottom with +0.5 offset, and any other value hangs it
		// 0.5 below the top. Horizontally it is anchored to the right edge, 1.6 units beyond it.
		AudioDrawer d = Build.Anchor(go.AddComponent<AudioDrawer>(), 1, anchorY, 1.6f, anchorY == 0 ? 0.5f : -0.5f);
		d.soundCheck = Check(go.transform, "soundCheck", -1f);
		d.musicCheck = Check(go.transform, "musicCheck", 0.4f);
		d.soundIconRenderer = Part(go.transform, "soundIcon", -0.5f, 0);
		d.musicIconRenderer = Part(go.transform, "musicIcon", 0.9f, 0);
		// Built inactive, so a drawer stays hidden until something turns it on.
		go.SetActive(false);
		return d;
	}

	static CheckBox Check(Transform parent, string name, float x)
	{
		CheckBox c = Btn<CheckBox>(parent, name, "checkbox", x);
		// The check mark is a child that starts hidden, so every box starts unchecked.
		c.check = Part(c.transform, "check", 0, 0).gameObject;
		c.check.SetActive(false);
		return c;
	}

	internal static T Btn<T>(Transform parent, string name, string sprite, float x = 0, float y = 0, float size = 0.8f) where T : Button
	{
		GameObject go = Build.Obj(name, parent, x, y);
		T b = go.AddComponent<T>();
		b.spriteRenderer = Build.Sprite(go, sprite);
		b.sound = click;
		// A square collider of the given size: 0.8 by default and 1 for state buttons.
		Build.Box(go, size, size);
		return b;
	}

	// A chapter or puzzle button in its default (unsolved) look, with its state sprites, label, shadow and pearl.
	static T StateBtn<T>(Transform parent, string name, float x, float y, string kind, int index, string label) where T : StateButton
	{
		T b = Btn<T>(parent, name, kind + "_unsolved", x, y, 1f);
		b.itemIndex = index;
		// The order is locked, unsolved, solved, mastered, each named kind_state (for example
		// "puzzle_solved").
		b.stateSprites = new[] { "locked", "unsolved", "solved", "mastered" }.Select(s => Build.BlankSprite(kind + "_" + s)).ToArray();
		// Fill creates the label, shadow and pearl renderer that the next lines set up. Without it
		// those fields stay null.
		Fill(b);
		b.label.text = label;
		b.label.characterSize = 0.1f;
		b.label.gameObject.AddComponent<Label>();
		b.pearlRenderer.gameObject.SetActive(false);
		b.shadow.transform.localPosition = new Vector3(0, -0.1f, 0.1f);
		b.shadow.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.32f);
		if (b is ChapterButton)
		{
			// Chapter 1 maps to BlockColor value 0, and the button is tinted with that block
			// colour.
			b.colorId = (BlockColor)(index - 1);
			b.spriteRenderer.color = Block.ColorForId(b.colorId);
		}
		return b;
	}

	static SpriteRenderer Part(Transform parent, string name, float x, float y)
	{
		return Build.Sprite(Build.Obj(name, parent, x, y), name);
	}

	// Each serialized field still empty gets a blank part named after it: a child (with a sprite for a GameObject or
	// SpriteRenderer), a text, a clip, a sprite or a material.
	static void Fill(Component c)
	{
		// Walks from the concrete type up to MonoBehaviour, and DeclaredOnly visits each level's
		// own fields once, including private inherited ones.
		for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Skips fields that are already set, and private fields without SerializeField, as
				// the engine would not serialize them.
				if (f.GetValue(c) != null || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
				{
					continue;
				}
				Type ft = f.FieldType;
				object v = ft == typeof(GameObject) ? Part(c.transform, f.Name, 0, 0).gameObject
					: ft == typeof(SpriteRenderer) ? Part(c.transform, f.Name, 0, 0)
					: ft == typeof(TextMesh) ? Build.Text(Build.Obj(f.Name, c.transform), "")
					: ft == typeof(AudioClip) ? Build.Clip(f.Name, 1f)
					: ft == typeof(Sprite) ? Build.BlankSprite(f.Name)
					: ft == typeof(Material) ? new Material(Shader.Find("Sprites/Default")) { name = f.Name }
					: (object)null;
				if (v != null)
				{
					f.SetValue(c, v);
				}
			}
		}
	}
}

// The engine UI's part in the info menu: a tap on the element calls a method of a target, as a UI button's
// click event does, and a drag on it another, as a scroll view's value-changed event does; taps wait while an
// enclosing canvas group is not interactable.
internal class UiEvent : MonoBehaviour
{
	public MonoBehaviour target;
	public string tap, drag;
	/// <summary>
	/// True while a press that began on this element's collider is held.
	/// </summary>
	bool down;
	Vector3 last;

	void Update()
	{
		Vector3 p = Input.mousePosition;
		if (Input.GetMouseButtonDown(0))
		{
			down = Button.ColliderIsHit(p, collider2D);
		}
		else if (down && Input.GetMouseButton(0) && p != last && drag != null)
		{
			Call(drag);
		}
		else if (down && Input.GetMouseButtonUp(0))
		{
			// Any release ends the press. The tap fires only if the release is inside the collider
			// and no enclosing canvas group blocks it.
			down = false;
			if (tap != null && Button.ColliderIsHit(p, collider2D) && Interactable())
			{
				Call(tap);
			}
		}
		// Recorded every frame, so the first move is measured against the press position.
		last = p;
	}

	bool Interactable()
	{
		// Checks this object and every ancestor. One non-interactable canvas group anywhere up the
		// chain is enough to block the tap.
		for (Transform t = transform; t != null; t = t.parent)
		{
			if (t.GetComponent<CanvasGroup>() is CanvasGroup g && !g.interactable)
			{
				return false;
			}
		}
		return true;
	}

	void Call(string method)
	{
		target.GetType().GetMethod(method).Invoke(target, null);
	}
}
