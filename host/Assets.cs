// Resources that are not scenes or prefabs: the sprite atlases (blank sprites under every name the code asks
// for) and the music tracks (blank clips with a length).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

internal static class Assets
{
	static readonly string[] atlases = { "atlas_1x", "atlas_2x", "atlas_3x", "atlas_4x", "menu_hand_1x", "menu_hand_2x", "menu_1x", "menu_2x" };
	static readonly HashSet<string> names = new HashSet<string>();
	static Texture2D[] pages;

	public static void Register()
	{
		names.Clear();
		pages = atlases.Select(a => new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = a }).ToArray();
		foreach (string field in new[] { "menuTracks", "puzzleTracks" })
		{
			foreach (string track in (string[])typeof(Music).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
			{
				if (Resources.Load<AudioClip>("Music/" + track) == null)
				{
					Player.RegisterResource("Music/" + track, Build.Clip(track, 20f));
				}
			}
		}
	}

	// Every atlas holds a blank sprite under each name a scene or prefab sprite has (see Build.BlankSprite).
	public static void Name(string name)
	{
		if (pages != null && names.Add(name))
		{
			for (int i = 0; i < atlases.Length; i++)
			{
				Sprite s = Sprite.Create(pages[i], new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 100f);
				s.name = name;
				Player.RegisterResource("Atlases/" + atlases[i] + "/" + name, s);
			}
		}
	}

	// The names the code composes at run time.
	public static void Composed()
	{
		foreach (string code in NeighbourCodes())
		{
			Name("st" + code);
			Name("cs" + code);
			Name("sle" + code);
			for (int h = 1; h <= 3; h++)
			{
				for (int r = 0; r < h; r++)
				{
					Name("rg" + code + "h" + h + "r" + r);
					Name("cr" + code + "h" + h + "r" + r);
				}
			}
		}
		for (int i = 0; i < 512; i++)
		{
			Name("dv" + Bits(i, 9));
		}
		// A turned wall's neighbour code (WallGrid.SetOrientation): any of the eight cells may be open.
		for (int i = 0; i < 256; i++)
		{
			Name(Bits(i, 8));
		}
		for (int i = 0; i < 4; i++)
		{
			Name("sh" + Bits(i, 2));
		}
		for (int len = 1; len <= 3; len++)
		{
			Name(len + "_bottom_sticky");
			Name(len + "_top_sticky");
			Name(len + "_left_sticky");
		}
		Name("Hypno-Block");
		for (int i = 0; i < 8; i++)
		{
			Name("hypno-0" + i);
		}
		foreach (string n in new[] { "undo", "reset", "reset00", "reset01", "reset02", "reset03", "reset04", "reset05" })
		{
			Name(n);
		}
		foreach (char c in Build.Data("glyphs.txt").Where(c => c >= ' '))
		{
			Name(c == ' ' ? "_" : c.ToString().ToUpper());
		}
	}

	static string Bits(int v, int n)
	{
		string s = "";
		for (int i = n - 1; i >= 0; i--)
		{
			s += (v >> i & 1) == 1 ? '1' : '0';
		}
		return s;
	}

	// BlockSprite's cell codes: top-left, up, top-right, left, right, bottom-left, down, bottom-right; '0' where
	// the block goes on, and a corner only goes on where both its sides do.
	static IEnumerable<string> NeighbourCodes()
	{
		for (int i = 0; i < 256; i++)
		{
			string s = Bits(i, 8);
			if ((s[0] == '0' && (s[1] == '1' || s[3] == '1')) || (s[2] == '0' && (s[1] == '1' || s[4] == '1'))
				|| (s[5] == '0' && (s[3] == '1' || s[6] == '1')) || (s[7] == '0' && (s[4] == '1' || s[6] == '1')))
			{
				continue;
			}
			yield return s;
		}
	}
}
