// Small builders the host uses to make scene objects, prefabs and blank placeholder assets.
using System.IO;
using UnityEngine;

internal static class Build
{
	public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.parent = parent;
		}
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}

	public static SpriteRenderer Sprite(GameObject go, string spriteName)
	{
		SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
		sr.sprite = BlankSprite(spriteName);
		return sr;
	}

	public static Sprite BlankSprite(string name)
	{
		Sprite s = UnityEngine.Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 100f);
		s.name = name;
		Assets.Name(name);
		return s;
	}

	public static BoxCollider2D Box(GameObject go, float w, float h)
	{
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(w, h);
		return box;
	}

	public static TextMesh Text(GameObject go, string text)
	{
		TextMesh tm = go.AddComponent<TextMesh>();
		tm.text = text;
		tm.fontSize = 40; // the placeholder font's size
		return tm;
	}

	public static AudioClip Clip(string name, float seconds = 1f)
	{
		AudioClip clip = AudioClip.Create(name, Mathf.Max(1, (int)(seconds * 44100f)), 1, 44100, false);
		clip.name = name;
		return clip;
	}

	// A text file of src/Resources (embedded in the host), e.g. "chapters.txt".
	public static string Data(string file)
	{
		using (StreamReader r = new StreamReader(typeof(Build).Assembly.GetManifestResourceStream(file)))
		{
			return r.ReadToEnd();
		}
	}

	public static T Prefab<T>(T root) where T : Object
	{
		return Player.MakeAsset(root);
	}

	// Keeps a component's object at a point of the screen (anchor 0..1, offset in world units), as the menus' anchors do.
	public static T Anchor<T>(T c, float ax, float ay, float ox, float oy) where T : Component
	{
		ScreenAnchor a = c.gameObject.AddComponent<ScreenAnchor>();
		a.anchor = new Vector2(ax, ay);
		a.offset = new Vector2(ox, oy);
		return c;
	}
}
