// Orientation and resolution through the host: `screen W H` turns the game, the screen's size picks sprites.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScreenTests
{
	static TestGame Puzzle(string name, int w = 768, int h = 1024, bool handheld = false, string save = null)
	{
		TestGame g = new TestGame(w, h, handheld, save);
		GameControl.instance.currentChapterIndex = int.Parse(name.Split('-')[0]);
		GameControl.instance.currentPuzzleName = name;
		Application.LoadLevel(name);
		return g.Do("wait 5");
	}

	// The `show` line of the first object of that name.
	static string Line(TestGame g, string name)
	{
		return g.Show().First(l => l.StartsWith(name + " ("));
	}

	static void NoException(TestGame g)
	{
		Assert.DoesNotContain(g.Lines, l => l.StartsWith("exception:"));
	}

	// 0-1 (A and B cyan): turned to landscape while its message shows, the board, walls and menu bar turn and the
	// message takes its landscape layout; A stops at a turned wall, then solves beside B.
	[Fact]
	public void FirstPuzzleTurnedToLandscapePlaysOn()
	{
		using TestGame g = new TestGame();
		g.Do("wait 8", "screen 1024 768");
		Assert.Equal(1, Object.FindObjectOfType<InGameMessage>().scaler.matchWidthOrHeight);
		g.Do("wait 6");
		List<string> show = g.Show();
		Assert.Contains("A (5.04, 3.50) atlas_2x/rg11111111h1r0 1.00 #00b6e0", show);
		Assert.Contains("B (2.88, 1.40) atlas_2x/rg11111111h1r0 1.00 #00b6e0", show);
		Assert.Contains("wall (6.48, 4.90) atlas_2x/10000000 1.00", show);
		Assert.Contains("tintBar (4.32, 5.79) menu_2x/tint_bar 1.00", show);
		g.Do("drag A 9,3.85", "wait 1");
		Assert.StartsWith("A (5.76, 3.50)", Line(g, "A"));
		g.Do("drag A 3.24,2.45", "wait 3");
		Assert.Contains("solvedLabel (4.32, 5.79) \"SOLVED\" size 40 1.00", g.Show());
		NoException(g);
	}

	// 1-2 opened in landscape, where its turned walls take sprites no portrait scene used: A (top-left) goes round the
	// walls to B, and turned back to portrait the blocks keep their cells.
	[Fact]
	public void PuzzleOpenedInLandscapeSolvesAndTurnsBack()
	{
		using TestGame g = Puzzle("1-2", 1024, 768);
		g.Do("drag A 6.12,1.08", "wait 1", "drag A 3.96,1.08", "wait 1", "drag A 3.96,3.96", "wait 3");
		Assert.Contains(g.Show(), l => l.StartsWith("solvedLabel (") && l.EndsWith("\"SOLVED\" size 40 1.00"));
		g.Do("screen 768 1024", "wait 1");
		Assert.StartsWith("A (1.44, 3.50)", Line(g, "A"));
		Assert.StartsWith("B (0.72, 3.50)", Line(g, "B"));
		NoException(g);
	}

	// 1-1: a turn asked for while B is held waits (a desktop in the board, a tablet in MetaCam) until B lands, then
	// the board turns with B on its new cell.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void TurnWhileBlockMovesWaitsUntilItLands(bool handheld)
	{
		using TestGame g = Puzzle("1-1", handheld: handheld);
		Vector3 b = Camera.main.WorldToScreenPoint(new Vector3(4.68f, 2.45f));
		Player.PointerDown(b);
		Player.PointerMove(b + new Vector3(0, 60));
		g.Do("wait 0.5", "screen 1024 768", "wait 0.5");
		Assert.StartsWith("glyph (1.80, 3.85)", Line(g, "glyph"));
		Player.PointerUp(b + new Vector3(0, 60));
		g.Do("wait 1");
		Assert.StartsWith("glyph (3.96, 3.85)", Line(g, "glyph"));
		Block moved = Object.FindObjectsOfType<Block>().Single(x => x.name == "B");
		Assert.Same(moved, PuzzleController.instance.grid.BlockAt(BlockGrid.ClosestCell(moved.transform.position)));
		NoException(g);
	}

	// A phone (a handheld under 720 px across or longer than 16:10) stays portrait when turned.
	[Fact]
	public void PhoneStaysPortrait()
	{
		using TestGame g = Puzzle("1-1", 640, 1136, true);
		g.Do("screen 1136 640", "wait 1");
		Assert.StartsWith("glyph (1.80, 3.85)", Line(g, "glyph"));
		Assert.StartsWith("A (0.72, 5.60)", Line(g, "A"));
	}

	// 1-1: B moved up in portrait and saved on a pause comes back on its turned cell when the puzzle opens in landscape.
	[Fact]
	public void LayoutSavedInPortraitReloadsInLandscape()
	{
		using TestGame g = Puzzle("1-1");
		g.Do("drag B 4.68,9", "wait 1", "pause");
		Assert.StartsWith("B (4.32, 5.60)", Line(g, "B"));
		using TestGame back = Puzzle("1-1", 1024, 768, save: g.Save);
		Assert.StartsWith("B (5.76, 0.70)", Line(back, "B"));
		Assert.StartsWith("A (5.76, 3.50)", Line(back, "A"));
	}

	// 1-1 at a phone's and a large tablet's size: the screen picks the menu and puzzle sprites, scene and resource
	// sprites swap to the larger puzzle atlas, labels scale, and the layout plays: A right to the wall, B up under it.
	[Theory]
	[InlineData(320, 480, true, MenuResolution.hand1x, SpriteResolution.r1x, "MenuBarHand(Clone)", "menu_hand_1x/", "", 40)]
	[InlineData(1536, 2048, false, MenuResolution.r2x, SpriteResolution.r4x, "MenuBar(Clone)", "menu_2x/", "atlas_4x/", 160)]
	public void ScreenSizePicksSpritesAndLayoutPlays(int w, int h, bool handheld, MenuResolution menu, SpriteResolution puzzle, string bar, string menuAtlas, string atlas, int labelSize)
	{
		using TestGame g = Puzzle("1-1", w, h, handheld);
		Assert.Equal((menu, puzzle), (MetaCam.PreferredMenuResolution, MetaCam.PreferredPuzzleResolution));
		Assert.Equal(bar, PuzzleController.instance.menuBar.name);
		Assert.Contains($"\"1 . 1\" size {labelSize} ", Line(g, "puzzleLabel"));
		Assert.Contains(") " + menuAtlas + "tint_bar ", Line(g, "tintBar"));
		Assert.Contains(") " + atlas + "rg", Line(g, "A"));
		Spritesheet sheet = MetaCam.instance.sprites;
		SpriteRenderer[] scene = Player.SceneObjects.Where(o => o.name is "A" or "B" or "glyph" or "wall" or "moonPearl").Select(o => o.GetComponent<SpriteRenderer>()).Where(r => r != null).ToArray();
		Assert.Equal(puzzle > SpriteResolution.r1x, scene.All(r => r.sprite == sheet.GetSpriteByName(r.sprite.name)));
		Assert.Equal(puzzle > SpriteResolution.r1x, Resources.Load<SpriteRenderer>("1_hori").sprite == sheet.GetSpriteByName("1_hori"));
		g.Do("drag A 9,5.95", "wait 1", "drag B 4.68,9", "wait 3");
		Assert.Contains("solvedLabel (2.88, 8.34) \"SOLVED\" size 40 1.00", g.Show());
		NoException(g);
	}
}
