// The engine player's part: registers the scenes and assets, builds the boot scene, and turns command lines into
// frames, input and a listing of what would be drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;

internal static class Host
{
	public static List<Chapter> Chapters;

	public static void Boot(string saveFolder, int width = 768, int height = 1024, bool handheld = false)
	{
		Player.Reset();
		Directory.CreateDirectory(saveFolder);
		Player.DataPath = Path.GetFullPath(saveFolder);
		Player.SetScreen(width, height);
		Player.SetHandheld(handheld);
		Chapters = ReadChapters(Build.Data("chapters.txt"));
		Assets.Register();
		Menus.Register();
		Puzzles.Register();
		Assets.Composed();
		Player.RegisterScene("Boot", BootScene);
		Player.LoadScene("Boot");
	}

	// "<chapter name>: <puzzle scene> <puzzle scene> ..." a line
	static List<Chapter> ReadChapters(string text)
	{
		List<Chapter> list = new List<Chapter>();
		foreach (string line in text.Split('\n').Where(l => l.Contains(':')))
		{
			int i = line.IndexOf(':');
			Chapter c = new Chapter(line.Substring(0, i).Trim());
			foreach (string p in line.Substring(i + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				c.puzzleNames.Add(new PuzzleName(p));
			}
			list.Add(c);
		}
		return list;
	}

	static void BootScene()
	{
		GameObject game = Build.Obj("GameControl");
		MemoryStream bytes = new MemoryStream();
		new BinaryFormatter().Serialize(bytes, Chapters);
		game.AddComponent<GameControl>().namesAsset = new TextAsset(bytes.ToArray());
		game.AddComponent<AudioSource>();
		game.AddComponent<Music>();

		Camera cam = Camera();
		cam.gameObject.AddComponent<MetaCam>();
		GameObject splash = Build.Obj("splash");
		Build.Sprite(splash, "splash").color = new Color(1, 1, 1, 0);
		cam.gameObject.AddComponent<StartGame>().splashSprite = splash;
	}

	// The scene's main camera, as each scene has one.
	public static Camera Camera()
	{
		GameObject go = Build.Obj("Main Camera");
		go.tag = "MainCamera";
		go.transform.localPosition = new Vector3(0, 0, -10);
		Camera cam = go.AddComponent<Camera>();
		cam.backgroundColor = Color.black;
		return cam;
	}

	public static void Command(string line)
	{
		string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0 || a[0].StartsWith("#"))
		{
			return;
		}
		try
		{
			switch (a[0])
			{
			case "wait": Player.Run(Num(a[1])); break;
			case "tap": Drag(Target(a[1]), Target(a[1]), 0); break;
			case "drag": Drag(Target(a[1]), Target(a[2]), a.Length > 3 ? Num(a[3]) : 0); break;
			case "key": Player.Key(Enum.Parse<KeyCode>(a[1], true)); Player.Frame(); break;
			case "screen": Screen((int)Num(a[1]), (int)Num(a[2])); break;
			case "pause": Player.Pause(true); break;
			case "resume": Player.Pause(false); break;
			case "show": Show(); break;
			case "quit": break;
			default: Player.Write("unknown command: " + line); break;
			}
		}
		catch (Exception e)
		{
			Player.Write("bad command: " + line + " (" + e.Message + ")");
		}
	}

	// A new screen size; a phone (MetaCam.handheld: portrait only) stays portrait, as the player holds it there.
	static void Screen(int w, int h)
	{
		bool phone = MetaCam.instance != null && MetaCam.instance.handheld;
		Player.SetScreen(phone ? Math.Min(w, h) : w, phone ? Math.Max(w, h) : h);
		Player.Frame();
	}

	static float Num(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	// Press at a, move to b in steps of a few pixels a frame (or over the given seconds), hold there half a second as
	// a finger lingers (the dragged blocks follow with a lag), release; a tap when a == b.
	static void Drag(Vector2 a, Vector2 b, float seconds)
	{
		int steps = seconds > 0 ? (int)Math.Ceiling(seconds / Player.FrameStep) : (int)Math.Ceiling((b - a).magnitude / 12f);
		Player.PointerDown(a);
		for (int i = 1; i <= steps; i++)
		{
			Player.PointerMove(a + (b - a) * ((float)i / steps));
		}
		Player.Run((steps + 1) * Player.FrameStep + (a == b || seconds > 0 ? 0 : 0.5f));
		Player.PointerUp(b);
		Player.Frame();
	}

	// "x,y" in the world, or an active object's name in a camera's view ("name#2" for the second of those), to screen pixels.
	static Vector2 Target(string t)
	{
		Vector3 world;
		string[] xy = t.Split(',');
		if (xy.Length == 2)
		{
			world = new Vector3(Num(xy[0]), Num(xy[1]));
		}
		else
		{
			string[] n = t.Split('#');
			int nth = n.Length > 1 ? int.Parse(n[1]) : 1;
			Camera[] cams = Cameras();
			GameObject go = Player.SceneObjects.Where(g => g.name == n[0] && cams.Any(c => In(c, g.transform.position))).Skip(nth - 1).FirstOrDefault();
			if (go == null)
			{
				throw new ArgumentException("no object " + t);
			}
			world = go.transform.position;
			if (go.GetComponent<BoxCollider2D>() is BoxCollider2D box)
			{
				world += (Vector3)box.offset;
			}
		}
		return UnityEngine.Camera.main.WorldToScreenPoint(world);
	}

	// Each camera's background, then one line for each active object in a camera's view that would be drawn:
	// name, world position, sprite ("atlas/name" where it comes from an atlas) or text and its font size, alpha, and
	// its colour where that is not white; then each playing audio source, its clip and volume.
	static void Show()
	{
		Camera[] cams = Cameras();
		foreach (Camera c in cams)
		{
			Player.Write(c.name + " background " + Hex(c.backgroundColor));
		}
		foreach (GameObject g in Player.SceneObjects)
		{
			Vector3 p = g.transform.position;
			string what = null;
			Color color = Color.white;
			if (g.GetComponent<SpriteRenderer>() is SpriteRenderer sr && sr.enabled && sr.sprite != null)
			{
				what = (sr.sprite.texture.name == null ? "" : sr.sprite.texture.name + "/") + sr.sprite.name;
				color = sr.color;
			}
			else if (g.GetComponent<TextMesh>() is TextMesh tm && tm.text != "")
			{
				what = "\"" + tm.text + "\" size " + tm.fontSize;
				color = tm.color;
			}
			else if (g.GetComponent<Graphic>() is Graphic ui && ui.enabled)
			{
				what = ui is Text text ? "\"" + text.text + "\"" : (ui as Image)?.sprite?.name;
				color = ui.color;
				for (Transform t = g.transform; t != null; t = t.parent)
				{
					color.a *= t.GetComponent<CanvasGroup>()?.alpha ?? 1;
				}
			}
			if (what != null && cams.Any(c => In(c, p)))
			{
				string tint = color.r == 1 && color.g == 1 && color.b == 1 ? "" : " " + Hex(color);
				Player.Write(string.Format(CultureInfo.InvariantCulture, "{0} ({1:F2}, {2:F2}) {3} {4:F2}{5}", g.name, p.x, p.y, what, color.a, tint));
			}
		}
		foreach (AudioSource a in UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying))
		{
			Player.Write(string.Format(CultureInfo.InvariantCulture, "{0} plays \"{1}\" volume {2:F2}", a.name, a.clip.name, a.volume));
		}
	}

	static Camera[] Cameras()
	{
		return UnityEngine.Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
	}

	// Within the camera's view, or half a unit beyond its edges.
	static bool In(Camera c, Vector3 p)
	{
		Vector3 a = c.ScreenToWorldPoint(Vector3.zero), b = c.ScreenToWorldPoint(new Vector3(c.pixelWidth, c.pixelHeight));
		return p.x > Mathf.Min(a.x, b.x) - 0.5f && p.x < Mathf.Max(a.x, b.x) + 0.5f && p.y > Mathf.Min(a.y, b.y) - 0.5f && p.y < Mathf.Max(a.y, b.y) + 0.5f;
	}

	static string Hex(Color c)
	{
		return "#" + Byte(c.r) + Byte(c.g) + Byte(c.b);
	}

	static string Byte(float v)
	{
		return ((int)Math.Round(Mathf.Clamp01(v) * 255)).ToString("x2");
	}
}
