// The prefabs and resources of the puzzle scenes: menu bars, reset window, message, links, goo, plops, fireflies,
// ditties, hypno wave, glyph glow, entanglement master, sleep overlays and Z's; blank sprites and clips.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds every prefab and resource the puzzle scenes share once, in Register, and keeps them in
/// static fields. Fill later copies those references into each scene's PuzzleController. Fill also
/// gives it blank clips named after its sound fields. Register must run before any Fill, and after
/// Menus.Register, because the bars take Menus.AudioDrawer and buttons made with Menus.Btn. The
/// clip cache means every controller gets the same clip object for the same name.
/// </summary>
internal static class PuzzlePrefabs
{
	/// <summary>
	/// One material for each BlockColor name except the first, named "Flip" plus the colour name.
	/// </summary>
	public static Material[] FlipMaterials;
	/// <summary>
	/// Clips by name. Whoever asks first fixes the length.
	/// </summary>
	static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
	static TextAsset glyphs;
	static MenuBar bar, handBar;
	static InGameMessage message, handMessage;
	static BlockLink[] links, flipLinks, trainLinks;
	static StickyGoo[] goo;
	static ParticleSystem[] plops;
	static ParticleSystem fireflies;
	static Ditty solvedDitty, masteredDitty;

	public static void Register(IEnumerable<string> sleepShapes)
	{
		// The glyph text is one string: the file's lines (a chapter each) joined.
		glyphs = new TextAsset(string.Concat(Build.Data("glyphs.txt").Split('\n').Select(l => l.Trim())));
		FlipMaterials = Enum.GetNames(typeof(BlockColor)).Skip(1).Select(n => new Material(Shader.Find("Flip")) { name = "Flip" + n }).ToArray();
		links = Links("1_hori", "2_hori", "3_hori", "1_vert", "2_vert", "3_vert");
		flipLinks = Links("flip_left", "flip_bottom", "flip_right", "flip_top", "flip_hori", "flip_vert");
		trainLinks = Links("train_hori", "train_vert");
		goo = new StickyGoo[3];
		plops = new ParticleSystem[3];
		for (int i = 0; i < 3; i++)
		{
			GameObject g = Build.Obj("sticky_goo_" + (i + 1));
			goo[i] = g.AddComponent<StickyGoo>();
			goo[i].length = i + 1;
			goo[i].stretches = new[] { Part("stretch", g.transform, "goo_stretch").transform };
			// The goo sprite name carries the length, such as "2_right_sticky" for the second goo.
			goo[i].gooSprite = Part("goo", g.transform, (i + 1) + "_right_sticky").GetComponent<SpriteRenderer>();
			goo[i].gooTrans = goo[i].gooSprite.transform;
			// Registered as a resource under its name ("sticky_goo_1" and so on) rather than made
			// into a prefab.
			Player.RegisterResource(g.name, g);
			plops[i] = Build.Prefab(Build.Obj("sticky_plop_" + (i + 1)).AddComponent<ParticleSystem>());
		}
		fireflies = Build.Prefab(Build.Obj("fireflies").AddComponent<ParticleSystem>());
		solvedDitty = Ditty("solved_ditty", 3);
		masteredDitty = Ditty("mastered_ditty", 4);
		GameObject wave = Part("hypno_wave", null, "hypno_wave");
		wave.AddComponent<HypnoWave>();
		Player.RegisterResource("hypno_wave", wave);
		Player.RegisterResource("solved-glyph-glow", Part("solved-glyph-glow", null, "solved-glyph-glow"));
		EntanglementMaster master = Build.Obj("entanglement_master").AddComponent<EntanglementMaster>();
		AudioSource hum = master.gameObject.AddComponent<AudioSource>();
		hum.clip = Clip("entangled");
		hum.loop = true;
		hum.playOnAwake = false;
		Player.RegisterResource("entanglement_master", master.gameObject);
		SleepZs zs = Build.Obj("sleep_zs").AddComponent<SleepZs>();
		zs.zs = Enumerable.Range(1, 3).Select(i => Part("z", zs.transform, "z")).ToArray();
		// The three Z's start fully transparent.
		Array.ForEach(zs.zs, z => z.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0));
		Player.RegisterResource("sleep_zs", zs.gameObject);
		foreach (string shape in sleepShapes)
		{
			// Each shape yields a cell-sprite block registered as "Sleep/sle" plus the shape.
			BlockSprite sleep = Build.Obj("sle" + shape).AddComponent<BlockSprite>();
			Puzzles.CellSprites(sleep, "sleep", "sle", shape, Color.white);
			Player.RegisterResource("Sleep/sle" + shape, sleep.gameObject);
		}
		// A single reset window prefab is shared by both bars.
		ResetWindow reset = Reset();
		bar = Bar("MenuBar", reset);
		handBar = Bar("MenuBarHand", reset);
		message = Message("Message");
		handMessage = Message("MessageHand");
	}

	// Every prefab, sound and text of a scene's PuzzleController; a clip for each sound field, named after it.
	public static void Fill(PuzzleController pc)
	{
		// GetFields() without flags returns only public instance fields, so only those get clips.
		foreach (FieldInfo f in typeof(PuzzleController).GetFields())
		{
			if (f.FieldType == typeof(AudioClip))
			{
				f.SetValue(pc, Clip(f.Name));
			}
			else if (f.FieldType == typeof(AudioClip[]))
			{
				// A clip-array field gets three clips: a field named x receives x1, x2 and x3,
				// each half a second long.
				f.SetValue(pc, new[] { 1, 2, 3 }.Select(i => Clip(f.Name + i)).ToArray());
			}
		}
		pc.glyphText = glyphs;
		pc.gooPrefab = goo;
		pc.linkPrefabs = links;
		pc.flipLinkPrefabs = flipLinks;
		pc.trainLinkPrefabs = trainLinks;
		pc.stickyPlopPrefabs = plops;
		pc.solvedFirefliesPrefab = fireflies;
		pc.menuBarPrefab = bar;
		pc.menuBarHandheldPrefab = handBar;
		pc.messagePrefab = message;
		pc.messageHandheldPrefab = handMessage;
		pc.solvedDittyPrefab = solvedDitty;
		pc.masteredDittyPrefab = masteredDitty;
	}

	static AudioClip Clip(string name, float seconds = 0.5f)
	{
		// Returns the cached clip if there is one. Otherwise it makes the clip, stores it, and
		// returns it, so a later call with other seconds still gets the first length.
		return clips.TryGetValue(name, out AudioClip c) ? c : clips[name] = Build.Clip(name, seconds);
	}

	static GameObject Part(string name, Transform parent, string sprite, float x = 0, float y = 0)
	{
		GameObject go = Build.Obj(name, parent, x, y);
		Build.Sprite(go, sprite);
		return go;
	}

	static BlockLink[] Links(params string[] names)
	{
		// Each link is registered as a resource under its own name, and the array keeps the order
		// of the names given.
		return names.Select(n => { BlockLink l = Part(n, null, n).AddComponent<BlockLink>(); Player.RegisterResource(n, l.gameObject); return l; }).ToArray();
	}

	static Ditty Ditty(string name, float seconds)
	{
		AudioSource source = Build.Obj(name).AddComponent<AudioSource>();
		source.clip = Clip(name, seconds);
		return Build.Prefab(source.gameObject.AddComponent<Ditty>());
	}

	// The bar along the screen's top: back, pearl, reset (undo) and audio buttons; on a solve it turns over to the
	// solved menu: back, pearl, "SOLVED" (or "ILLUMINATION" with its glow), reset and next.
	static MenuBar Bar(string name, ResetWindow reset)
	{
		MenuBar m = Build.Obj(name).AddComponent<MenuBar>();
		// Hangs from the top centre of the screen, 0.45 units below the edge.
		Build.Anchor(m, 0.5f, 1, 0, -0.45f);
		m.defaultMenu = Build.Obj("defaultMenu", m.transform).transform;
		m.defaultTintBar = Part("tintBar", m.defaultMenu, "tint_bar").GetComponent<SpriteRenderer>();
		m.defaultBackButton = Menus.Btn<Button>(m.defaultMenu, "back", "back", -2.4f);
		m.defaultPearlButton = Menus.Btn<MoonPearlButton>(m.defaultMenu, "pearlButton", "pearl_button", -1.2f);
		m.defaultResetButton = Menus.Btn<UndoButton>(m.defaultMenu, "reset", "undo", 1.2f);
		m.defaultAudioButton = Menus.Btn<Button>(m.defaultMenu, "audio", "audio", 2.4f);
		m.solvedMenu = Build.Obj("solvedMenu", m.transform).transform;
		m.solvedTintBar = Part("solvedTintBar", m.solvedMenu, "tint_bar").GetComponent<SpriteRenderer>();
		m.solvedBackButton = Menus.Btn<Button>(m.solvedMenu, "solvedBack", "back", -2.4f);
		m.solvedPearlButton = Menus.Btn<MoonPearlButton>(m.solvedMenu, "solvedPearl", "pearl_button", -1.2f);
		m.solvedResetButton = Menus.Btn<UndoButton>(m.solvedMenu, "solvedReset", "undo", 1.2f);
		m.solvedNextButton = Menus.Btn<Button>(m.solvedMenu, "next", "next", 2.4f);
		// Both undo buttons start dimmed at half alpha.
		m.defaultResetButton.showAlpha = m.solvedResetButton.showAlpha = 0.5f; // nothing to undo yet: dimmed
		m.solvedLabel = Build.Text(Build.Obj("solvedLabel", m.solvedMenu), "SOLVED");
		m.masteredGlow = Part("masteredGlow", m.solvedMenu, "mastered_glow");
		m.masteredGlow.SetActive(false);
		// The solved side is hidden when built, so a bar starts showing its default buttons.
		m.solvedMenu.gameObject.SetActive(false);
		m.drawerPrefab = Menus.AudioDrawer;
		m.resetWindowPrefab = reset;
		return Build.Prefab(m);
	}

	// A window with its own camera over the puzzle: a dimmed background, the window and its icon, reset and cancel.
	static ResetWindow Reset()
	{
		ResetWindow w = Build.Obj("ResetWindow").AddComponent<ResetWindow>();
		// The window's own camera draws it over the puzzle.
		w.gameObject.AddComponent<Camera>();
		GameObject bg = Part("resetBackground", w.transform, "reset_background");
		ScreenStrech fill = bg.AddComponent<ScreenStrech>();
		// The dimmed background stretches to fill the screen on both axes, while the window keeps
		// a fixed 5 by 3 size.
		fill.stretchX = fill.stretchY = true;
		w.bgRenderer = bg.GetComponent<SpriteRenderer>();
		GameObject window = Part("resetWindow", w.transform, "reset_window");
		window.AddComponent<ScreenStrech>().fixedSize = new Vector2(5f, 3f);
		w.windowTrans = window.transform;
		w.windowRenderer = window.GetComponent<SpriteRenderer>();
		w.iconRenderer = Part("resetIcon", w.transform, "reset_icon", 0, 0.5f).GetComponent<SpriteRenderer>();
		w.iconTrans = w.iconRenderer.transform;
		w.cancelButton = Menus.Btn<Button>(w.transform, "cancel", "cancel", -1f, -0.8f);
		w.resetButton = Menus.Btn<Button>(w.transform, "resetPuzzle", "reset_puzzle", 1f, -0.8f);
		return Build.Prefab(w);
	}

	static InGameMessage Message(string name)
	{
		InGameMessage m = Build.Obj(name).AddComponent<InGameMessage>();
		m.canvasGroup = m.gameObject.AddComponent<CanvasGroup>();
		m.scaler = m.gameObject.AddComponent<CanvasScaler>();
		// The message text is a UI Text child. The canvas group and scaler are added alongside it.
		m.messageCopy = Build.Obj("message", m.transform).AddComponent<Text>();
		return Build.Prefab(m);
	}
}
