// Puzzle play through the host (its boot, puzzle scenes and commands): what the game writes, draws and saves.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PuzzleTests
{
	const string Intro = "wait 3";

	static GameControl Gc => GameControl.instance;

	// Into a puzzle of an unlocked chapter as its button in the puzzle list does.
	static TestGame Open(string name, TestGame g = null)
	{
		g = g ?? new TestGame();
		Gc.currentChapterIndex = int.Parse(name.Split('-')[0]);
		Gc.currentPuzzleName = name;
		Gc.SetChapterState(Gc.currentChapterName, ProgressState.Unsolved);
		Application.LoadLevel(name);
		return g;
	}

	static List<string> Run(TestGame g, params string[] commands)
	{
		int from = g.Lines.Count;
		g.Do(commands);
		return g.Lines.Skip(from).ToList();
	}

	static Cell At(string block)
	{
		return BlockGrid.ClosestCell(Object.FindObjectsOfType<Block>().Single(b => b.name == block).transform.position);
	}

	static void Clean(TestGame g)
	{
		Assert.DoesNotContain(g.Lines, l => l.StartsWith("exception:") || l.StartsWith("bad command"));
	}

	// As the README shows it: a new player's first puzzle (A and B cyan); A dragged onto B's top links them.
	[Fact]
	public void NewPlayerLinksTheCyanBlocksAndTheSolveIsSaved()
	{
		using TestGame g = new TestGame();
		List<string> intro = Run(g, "wait 2", "show", "wait 5", "show");
		Assert.Contains("splash (0.00, 0.00) menu_2x/splash 1.00", intro);
		Assert.Contains("puzzleLabel (2.88, 7.70) \"0 . 1\" size 160 1.00", intro);
		Assert.Contains("message (0.00, 0.00) \"Connect the cyan blocks.\" 1.00", intro);
		List<string> play = Run(g, "tap message", "drag A 3.96,3.85", "wait 2", "show");
		Assert.Contains(play, l => l.StartsWith("A (3.60, 3.50)"));
		Assert.Contains("sound solved_ditty", play);
		Assert.Contains("solvedLabel (2.88, 8.34) \"SOLVED\" size 40 1.00", play);
		Assert.Contains(play, l => l.StartsWith("wall ") && l.EndsWith("#999999"));
		Assert.DoesNotContain(play, l => l.StartsWith("puzzleLabel"));
		Assert.Contains(Player.SceneObjects, o => o.name == "fireflies(Clone)");
		Clean(g);
		g.Boot();
		PuzzleData d = Gc.GetPuzzleData("0-1");
		Assert.Equal((ProgressState.Solved, 1), (d.state, d.leastMoves));
		Assert.True(d.bestTime > 0);
		Assert.Equal(ProgressState.Unsolved, Gc.GetPuzzleData("0-2")?.state);
	}

	// 1-1: red A (two wide) and B laid over the three glyphs side by side.
	[Fact]
	public void CoveringEveryGlyphWhileLinkedIlluminates()
	{
		using TestGame g = Open("1-1");
		List<string> lines = Run(g, Intro, "drag A 1.8,3.85", "drag B 3.24,3.85", "wait 2", "show");
		Assert.Contains("sound mastered_ditty", lines);
		Assert.DoesNotContain("sound solved_ditty", lines);
		Assert.Contains("solvedLabel (2.88, 8.34) \"ILLUMINATION\" size 40 1.00", lines);
		string letters = string.Concat(Build.Data("glyphs.txt").Split('\n').Select(l => l.Trim())).ToUpper();
		foreach (int i in new[] { 0, 1, 2 })
		{
			Assert.Contains($"glyph(Clone) ({1.8 + 0.72 * i:F2}, 4.01) atlas_2x/{letters[i]} 1.00", lines);
			Assert.Contains($"solved-glyph-glow(Clone) ({1.8 + 0.72 * i:F2}, 4.01) atlas_2x/solved-glyph-glow 0.80", lines);
		}
		Assert.Contains(lines, l => l.StartsWith("message (0.00, 0.00) \"Illumination!"));
		Clean(g);
		g.Boot();
		Assert.Equal(ProgressState.Mastered, Gc.GetPuzzleState("1-1"));
		Assert.True(Gc.glyphTutorial);
	}

	// 1-1: the pearl lies in the top-right cell.
	[Fact]
	public void TappedPearlFliesToTheBarIsSavedAndShownFoundOnReturn()
	{
		using TestGame g = Open("1-1");
		List<string> lines = Run(g, Intro, "tap moonPearl", "wait 1", "show");
		Assert.Contains("sound moonPearlSound", lines);
		Assert.Contains("moonPearlGlow (1.68, 8.34) atlas_2x/moon_pearl 1.00", lines);
		Assert.Contains(lines, l => l.StartsWith("message (0.00, 0.00) \"You found a moon pearl."));
		Assert.Equal(ProgressState.Unsolved, Gc.GetPuzzleData("1-2")?.state);
		Clean(g);
		g.Boot();
		Assert.True(Gc.GetPuzzleMoonPearl("1-1") && Gc.moonPearlTutorial);
		lines = Run(Open("1-1", g), Intro, "tap moonPearl", "wait 1", "show");
		Assert.Contains("moonPearlGlow (1.68, 8.34) atlas_2x/moon_pearl 1.00", lines);
		Assert.DoesNotContain(lines, l => l == "sound moonPearlSound" || l.StartsWith("message"));
	}

	// 1-1: B starts at column 6, row 3; it goes up a row, then left. Undone, paused, the game ended and back.
	[Fact]
	public void UndoAndPauseKeepTheLayoutAndResetRestartsThePuzzle()
	{
		using TestGame g = Open("1-1");
		g.Do(Intro, "drag B 4.68,3.15", "wait 1", "drag B 2.52,3.15", "wait 1", "tap reset", "wait 1", "pause");
		Assert.Equal(new Cell(6, 4), At("B"));
		Assert.True(File.Exists(Path.Combine(g.Save, "1-1.dat")));
		g.Boot();
		Open("1-1", g).Do(Intro);
		Assert.Equal(new Cell(6, 4), At("B"));
		Assert.Contains("reset (4.08, 8.34) menu_2x/reset 1.00", g.Show());
		Assert.Contains("scene 1-1", Run(g, "tap reset", "wait 1", "tap resetPuzzle", "wait 1"));
		g.Do(Intro);
		Assert.Equal(new Cell(6, 3), At("B"));
		Assert.False(File.Exists(Path.Combine(g.Save, "1-1.dat")));
		Clean(g);
	}

	// 1-1: no pearl found yet; back keeps the move, and after a solve next goes on to 1-2.
	[Fact]
	public void MenuBarHintsGoesBackAndOnToTheNextPuzzle()
	{
		using TestGame g = Open("1-1");
		List<string> lines = Run(g, Intro, "tap pearlButton", "drag B 4.68,3.15", "wait 1", "tap back", "wait 2");
		Assert.Contains(lines, l => l == "What is this?" || l.StartsWith("I think something") || l.StartsWith("Hmm"));
		Assert.Contains("scene Menu", lines);
		Assert.Null(Gc.currentPuzzleName);
		Open("1-1", g).Do(Intro);
		Assert.Equal(new Cell(6, 4), At("B"));
		Assert.Contains("scene 1-2", Run(g, "tap cheatSolve", "wait 1", "tap next", "wait 2"));
		Assert.Equal("1-2", Gc.currentPuzzleName);
		Clean(g);
	}

	// 2-1: the message speaks of the locked block L; M is an ordinary red block.
	[Fact]
	public void ChapterOpeningMessageBringsItsBlockLaterWithItsSoundAndATapGivesControlBack()
	{
		using TestGame g = Open("2-1");
		List<string> early = Run(g, "wait 2.5", "show");
		Assert.Contains(early, l => l.StartsWith("M ") && l.Contains(" 1.00 "));
		Assert.Contains(early, l => l.StartsWith("L ") && l.Contains(" 0.00 "));
		Assert.DoesNotContain("sound lockWarnSound", early);
		List<string> later = Run(g, "wait 3", "show");
		Assert.Contains("sound lockWarnSound", later);
		Assert.Contains(later, l => l.StartsWith("L ") && l.Contains(" 1.00 "));
		Assert.Contains("message (0.00, 0.00) \"Locked blocks cannot be moved.\" 1.00", later);
		Cell m = At("M");
		g.Do("tap message", "drag M 4.68,4.55", "wait 1");
		Assert.NotEqual(m, At("M"));
		Assert.DoesNotContain(g.Show(), l => l.StartsWith("message"));
		Clean(g);
	}

	// 1-1: master is refused until the colours link; solve, master and pearl by their hidden buttons.
	[Fact]
	public void CheatsSolveMasterALinkedPuzzleAndTakeThePearl()
	{
		using TestGame g = Open("1-1");
		g.Do(Intro, "tap cheatMaster", "tap cheatSolve", "wait 1");
		Assert.Contains("solvedLabel (2.88, 8.34) \"SOLVED\" size 40 1.00", g.Show());
		Assert.Equal(ProgressState.Solved, Gc.GetPuzzleState("1-1"));
		List<string> lines = Run(g, "drag B 2.52,5.95", "wait 1", "tap cheatMaster", "tap cheatPearl", "wait 1", "show");
		Assert.Contains("solvedLabel (2.88, 8.34) \"ILLUMINATION\" size 40 1.00", lines);
		Assert.Contains("sound moonPearlSound", lines);
		Assert.Equal(ProgressState.Mastered, Gc.GetPuzzleState("1-1"));
		Assert.True(Gc.GetPuzzleMoonPearl("1-1"));
		Clean(g);
	}

	// One undo step: undone to no moves the button idles; undone to one it opens the reset window, whose cancel
	// gives control back.
	[Fact]
	public void UndoneToNoMovesTheButtonIdlesElseItOffersResetAndCancelReturns()
	{
		using TestGame g = Open("1-1");
		List<string> lines = Run(g, Intro, "drag B 4.68,3.15", "wait 1", "tap reset", "wait 1", "tap reset", "wait 1", "show");
		Assert.Equal(new Cell(6, 3), At("B"));
		Assert.Contains("reset (4.08, 8.34) menu_2x/undo 0.50", lines);
		Assert.DoesNotContain(lines, l => l.StartsWith("resetPuzzle"));
		g.Do("drag B 4.68,3.15", "wait 1", "drag B 2.52,3.15", "wait 1", "tap reset", "wait 1", "tap reset", "wait 1");
		Assert.Contains(g.Show(), l => l.StartsWith("resetPuzzle"));
		g.Do("tap cancel", "wait 1", "drag B 4.68,4.55", "wait 1");
		Assert.Equal(new Cell(6, 6), At("B"));
		Assert.DoesNotContain(g.Show(), l => l.StartsWith("resetPuzzle"));
		Clean(g);
	}

	// In the tutorial the bar has no back, pearl or reset and Escape quits; elsewhere Escape goes to the menu.
	[Fact]
	public void EscapeQuitsInTheTutorialAndLeavesOtherPuzzlesForTheMenu()
	{
		using TestGame g = new TestGame();
		List<string> lines = Run(g, "wait 7", "show", "tap message", "key escape");
		Assert.DoesNotContain(lines, l => l.StartsWith("back ") || l.StartsWith("pearlButton ") || l.StartsWith("reset "));
		Assert.Equal("quit", lines.Last());
		Assert.Contains("scene Menu", Run(Open("1-1", g), Intro, "key escape", "wait 2"));
		Clean(g);
	}

	// 1-2 is chapter 1's last puzzle: its solve unlocks chapter 2, and next goes to the main menu to show it.
	[Fact]
	public void AChaptersLastPuzzleUnlocksTheNextChapter()
	{
		using TestGame g = Open("1-2");
		List<string> lines = Run(g, Intro, "tap cheatSolve", "wait 1", "tap next", "wait 2");
		Assert.Contains("Unlock next chapter: 2", lines);
		Assert.Contains("analytics event Chapter Unlocked Name=Chapter 2", lines);
		Assert.Equal(ProgressState.Unsolved, Gc.GetChapterData(Gc.GetChapterName(2)).state);
		Assert.Equal((2, -1), (Gc.chapterToUnlock, Gc.currentChapterIndex));
		Assert.Contains("scene Menu", lines);
		Clean(g);
	}

	// 9-1, the last chapter's only puzzle, solved before: next leads past the chapters to the moon-pearl menu.
	[Fact]
	public void NextAfterTheLastChaptersLastPuzzleGoesToTheMoonPearlMenu()
	{
		using TestGame g = Open("9-1");
		Gc.SetPuzzleState("9-1", ProgressState.Solved);
		Gc.SetChapterState(Gc.GetChapterName(9), ProgressState.Solved);
		List<string> lines = Run(g, Intro, "tap cheatSolve", "wait 1", "tap next", "wait 3", "show");
		Assert.Contains("scene Menu", lines);
		Assert.Contains("Main Camera background #35373a", lines);
		Assert.Contains(lines, l => l.StartsWith("chapter10 "));
		Assert.Equal((-1, -1), (Gc.chapterToComplete, Gc.currentChapterIndex));
		Clean(g);
	}
}
