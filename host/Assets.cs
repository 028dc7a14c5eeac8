// Resources that are not scenes or prefabs: the sprite atlases (blank sprites under every name the code asks
// for) and the music tracks (blank clips with a length).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

internal static class Assets
{
	public static void Register()
	{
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

	// Call after every prefab is built: each atlas holds the names given to Build.BlankSprite so far, and the
	// names the code composes at run time.
	public static void Atlases()
	{
		HashSet<string> names = new HashSet<string>(Build.Names);
		foreach (string code in NeighbourCodes())
		{
			names.UnionWith(new[] { "st" + code, "cs" + code, "sle" + code });
			for (int h = 1; h <= 3; h++)
			{
				for (int r = 0; r < h; r++)
				{
					names.Add("rg" + code + "h" + h + "r" + r);
					names.Add("cr" + code + "h" + h + "r" + r);
				}
			}
		}
		for (int i = 0; i < 512; i++)
		{
			names.Add("dv" + Bits(i, 9));
		}
		for (int i = 0; i < 4; i++)
		{
			names.Add("sh" + Bits(i, 2));
		}
		for (int len = 1; len <= 3; len++)
		{
			names.UnionWith(new[] { len + "_bottom_sticky", len + "_top_sticky", len + "_left_sticky" });
		}
		names.Add("Hypno-Block");
		for (int i = 0; i < 8; i++)
		{
			names.Add("hypno-0" + i);
		}
		names.UnionWith(new[] { "undo", "reset", "reset00", "reset01", "reset02", "reset03", "reset04", "reset05" });
		foreach (char c in Build.Data("glyphs.txt").Where(c => c >= ' '))
		{
			names.Add(c == ' ' ? "_" : c.ToString().ToUpper());
		}
		foreach (string atlas in new[] { "atlas_1x", "atlas_2x", "atlas_3x", "atlas_4x", "menu_hand_1x", "menu_hand_2x", "menu_1x", "menu_2x" })
		{
			Texture2D page = new Texture2D(4, 4, TextureFormat.RGBA32, false);
			foreach (string name in names)
			{
				Sprite s = Sprite.Create(page, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 100f);
				s.name = name;
				Player.RegisterResource("Atlases/" + atlas + "/" + name, s);
			}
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
