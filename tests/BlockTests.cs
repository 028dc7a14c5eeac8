// Every block kind through the host: its puzzle, the host's commands, and what the game writes and holds.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BlockTests
{
	static TestGame Puzzle(string name)
	{
		TestGame g = new TestGame();
		GameControl.instance.currentChapterIndex = int.Parse(name.Split('-')[0]);
		GameControl.instance.currentPuzzleName = name;
		Application.LoadLevel(name);
		return g.Do("wait 5", "tap message", "wait 1");
	}

	static Block Named(string name)
	{
		return Object.FindObjectsOfType<Block>().Single(b => b.name == name);
	}

	static Cell At(string name)
	{
		return BlockGrid.ClosestCell(Named(name).transform.position);
	}

	// The lines the commands write.
	static List<string> Run(TestGame g, params string[] commands)
	{
		int from = g.Lines.Count;
		g.Do(commands);
		return g.Lines.Skip(from).ToList();
	}

	static void Clean(TestGame g)
	{
		Assert.DoesNotContain(g.Lines, l => l.StartsWith("exception:") || l.StartsWith("bad command: drag"));
	}

	// 2-1: L locked, M red, X a crate, a glyph right of L.
	[Fact]
	public void LockedBlockShakesAndCrateMovesButNeitherLinksNorLights()
	{
		using TestGame g = Puzzle("2-1");
		Assert.Contains("sound lockWarnSound", Run(g, "tap L"));
		Assert.Equal(new Cell(2, 7), At("L"));
		Assert.Contains(g.Show(), l => l.StartsWith("lock_bolt (1.80, 5.41) atlas_2x/lock_bolt 1.00"));
		Assert.Contains(Run(g, "drag X 2.52,5.25", "wait 2"), l => l.StartsWith("sound dropSounds"));
		Assert.Equal(new Cell(3, 7), At("X"));
		Assert.DoesNotContain(g.Show(), l => l.Contains("_hori") || l.Contains("_vert"));
		Assert.Contains("sound colorSound", Run(g, "drag M 1.8,4.55", "wait 3"));
		List<string> shown = g.Show();
		Assert.Contains("solvedLabel (2.88, 8.34) \"SOLVED\" size 40 1.00", shown);
		Assert.DoesNotContain(shown, l => l.Contains("ILLUMINATION"));
		Clean(g);
	}

	// 3-1: A (cyan) and B (red) entangled; C cyan and D red three columns right of them.
	[Fact]
	public void EntangledBlocksMoveTogetherWithTheirSoundAndLink()
	{
		using TestGame g = Puzzle("3-1");
		EntanglementMaster master = Object.FindObjectsOfType<EntanglementMaster>().Single();
		Assert.Equal(new[] { "A", "B" }, master.blocks.Select(b => b.name).OrderBy(n => n));
		List<string> lines = Run(g, "drag A 2.52,5.95", "wait 3");
		Assert.Contains("sound entangled", lines);
		Assert.Equal(2, lines.Count(l => l == "sound colorSound"));
		Assert.Equal((new Cell(3, 8), new Cell(3, 5)), (At("A"), At("B")));
		Assert.Contains(g.Show(), l => l.StartsWith("entangle (2.52, 4.01) atlas_2x/entangle 0.60"));
		Assert.True("ABCD".All(n => Named(n.ToString()).isLinked));
		Clean(g);
	}

	// 4-1: S asleep, R purple too.
	[Fact]
	public void SleeperShuddersThenWakesAndLinksWhenItsColourLandsBeside()
	{
		using TestGame g = Puzzle("4-1");
		Assert.Contains("sound sleepWarnSound", Run(g, "drag S 3,3"));
		Assert.Equal(new Cell(2, 7), At("S"));
		Assert.Contains(g.Show(), l => l.StartsWith("sleep (1.44, 4.90) atlas_2x/sle11111111"));
		List<string> lines = Run(g, "drag R 1.8,4.9", "wait 2");
		Assert.Equal(new Cell(2, 6), At("R"));
		Assert.Equal(new[] { "sound awakeSound", "sound colorSound" }, lines.Where(l => l == "sound awakeSound" || l == "sound colorSound"));
		Assert.True(!Named("S").isSleeping && Named("S").isLinked);
		Assert.DoesNotContain(g.Show(), l => l.StartsWith("sleep "));
		Clean(g);
	}

	// 5-1: K sticky beside the crate X, a wall above K; R orange, below, comes up to K's left side.
	[Fact]
	public void StickyFollowsItsGooUntilPulledTooFar()
	{
		using TestGame g = Puzzle("5-1");
		Assert.Contains("sound stickyStuckSound", Run(g, "drag K 3,3"));
		Assert.Equal(new Cell(2, 7), At("K"));
		Assert.Contains(g.Show(), l => l.StartsWith("goo ") && l.Contains("_sticky"));
		g.Do("drag X 2.52,3.8", "wait 2");
		Assert.Equal((new Cell(3, 5), new Cell(2, 5)), (At("X"), At("K")));
		g.Do("drag X 2.52,7", "wait 2");
		Assert.Equal((new Cell(3, 8), new Cell(2, 7)), (At("X"), At("K")));
		Assert.DoesNotContain(g.Show(), l => l.StartsWith("goo ") || l.StartsWith("stretch "));
		g.Do("drag R 1.08,5.4", "wait 2");
		Assert.Contains(g.Show(), l => l.StartsWith("goo ") && l.Contains(" atlas_2x/1_right_sticky "));
		Clean(g);
	}

	// 7-1: A yellow beside the hypno H, so asleep; B yellow.
	[Fact]
	public void HypnoPutsNeighbourToSleepThenTranceAndLeavingFreesIt()
	{
		using TestGame g = Puzzle("7-1");
		Assert.True(Named("A").isSleeping);
		Assert.Contains("hypno_wave(Clone) (2.52, 5.41) atlas_2x/hypno_wave 1.00", g.Show());
		Assert.Contains("sound tranceSound", Run(g, "drag B 1.08,5.25", "wait 3"));
		Assert.True(Named("A").isHypnoed && !Named("A").isSleeping && !Named("A").isLinked);
		List<string> lines = Run(g, "drag H 3.24,3.5", "wait 3");
		Assert.Equal(new[] { "sound awakeSound", "sound colorSound" }, lines.Where(l => l == "sound awakeSound" || l == "sound colorSound"));
		Assert.True(!Named("A").isHypnoed && Named("A").isLinked && Named("B").isLinked);
		Assert.Contains(g.Show(), l => l.StartsWith("hypno_wave(Clone) (3.24, 3.31) atlas_2x/hypno_wave 1.00"));
		Clean(g);
	}

	// 8-1: F a flip (cyan on top, red to its right side), R red two cells right. A straight drag rolls it.
	[Fact]
	public void FlipRollsOnAStraightDragTurnsANewTopLinksByItAndKeepsIt()
	{
		using TestGame g = Puzzle("8-1");
		List<string> lines = Run(g, "drag F 2.52,5.25", "wait 3");
		Assert.Single(lines, l => l.StartsWith("sound flipSounds"));
		Assert.Contains("sound colorSound", lines);
		Assert.Equal((new Cell(3, 7), BlockColor.Red), (At("F"), Named("F").colorId));
		Assert.True(Named("F").isLinked && Named("R").isLinked);
		g.Do("pause");
		g.Boot();
		GameControl.instance.currentChapterIndex = 8;
		GameControl.instance.currentPuzzleName = "8-1";
		Application.LoadLevel("8-1");
		g.Do("wait 5");
		Assert.Equal((new Cell(3, 7), BlockColor.Red), (At("F"), Named("F").colorId));
		// Down, left, up and right: the cube is drawn on its block's cell after each roll.
		foreach ((string to, string drawn) in new[] { ("2.52,4.6", "(2.52, 4.56)"), ("1.8,4.6", "(1.80, 4.56)"), ("1.8,5.3", "(1.80, 5.26)"), ("2.52,5.3", "(2.52, 5.26)") })
		{
			g.Do("drag F " + to, "wait 2");
			Assert.StartsWith("flipblock " + drawn, g.Show().Single(l => l.StartsWith("flipblock ")));
		}
		Clean(g);
	}

	// 6-1: A, B, C a teal caterpillar along row 8, D teal at its end.
	[Fact]
	public void CaterpillarEndDragsTheChainCellByCellAndMiddleShakes()
	{
		using TestGame g = Puzzle("6-1");
		Assert.Contains("sound lockWarnSound", Run(g, "drag B 1.8,3"));
		Assert.DoesNotContain("sound trainSound", Run(g, "drag C 1.8,5.95"));
		Assert.Equal(2, Run(g, "drag C 2.52,4.55", "wait 2").Count(l => l == "sound trainSound"));
		Assert.Equal((new Cell(3, 8), new Cell(3, 7), new Cell(3, 6)), (At("A"), At("B"), At("C")));
		List<string> shown = g.Show();
		Assert.Contains("joint (2.52, 5.76) atlas_2x/train_joint 1.00", shown);
		Assert.Contains(shown, l => l.StartsWith("train_hori(Clone) (2.52, 5.77)"));
		TrainJoint joint = Object.FindObjectsOfType<TrainJoint>().First();
		Assert.True(joint.transform.position.z < Mathf.Min(joint.a.spriteTransform.position.z, joint.b.spriteTransform.position.z));
		Assert.Contains("sound colorSound", Run(g, "drag A 3.96,5.95", "wait 3"));
		Assert.Equal((new Cell(5, 8), new Cell(4, 8), new Cell(3, 8)), (At("A"), At("B"), At("C")));
		Assert.True("ABCD".All(n => Named(n.ToString()).isLinked));
		Clean(g);
	}
}
