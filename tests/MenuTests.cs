// The menus and settings as a returning player uses them: start, main, chapter, puzzle list, moon-pearl and info
// menus, the audio drawer and the music. Saves are made by the game's own code, then the game starts again on them.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets its own TestGame through the field initializer, so every fact starts from a fresh
/// host; Dispose checks that run's log before the host is released.
/// </summary>
public class MenuTests : IDisposable
{
	readonly TestGame g = new TestGame();

	public void Dispose()
	{
		// The check sits in try so that g is disposed even when the assertion throws; the test
		// still fails, but only after the host is torn down.
		try
		{
			NoExceptions();
		}
		finally
		{
			g.Dispose();
		}
	}

	void NoExceptions()
	{
		// Scans every line the host has logged for the "exception:" prefix; Leave also calls this
		// before each Boot, so an exception from play or Save fails the test where the player
		// leaves.
		Assert.DoesNotContain(g.Lines, l => l.StartsWith("exception:"));
	}

	// Records each puzzle as its scene does when it is solved ("1-2") or its moon pearl is found ("1-2*").
	void Done(params string[] puzzles)
	{
		GameControl gc = GameControl.instance;
		foreach (string p in puzzles)
		{
			// The chapter is the text before the first dash, so "10-1*" gives chapter 10; TrimEnd
			// then drops the star to leave the puzzle name "10-1".
			gc.currentChapterIndex = int.Parse(p.Split('-')[0]);
			gc.currentPuzzleName = p.TrimEnd('*');
			// A starred entry records only the pearl, not a solve, so tests that need both list
			// the puzzle twice, as "1-1*", "1-1".
			if (p.EndsWith("*"))
				gc.SetCurrentPuzzleMoonPearl();
			else
				gc.SetCurrentPuzzleState(ProgressState.Solved);
		}
	}

	// Opens each puzzle as its button does and taps its moon pearl, past the chapter's opening message.
	void FindPearls(params string[] puzzles)
	{
		foreach (string p in puzzles)
		{
			GameControl.instance.currentChapterIndex = int.Parse(p.Split('-')[0]);
			GameControl.instance.currentPuzzleName = p;
			Application.LoadLevel(p);
			// The 8 s wait covers the chapter's opening message, which must be tapped away before
			// the pearl takes taps.
			g.Do("wait 8", "tap message", "wait 1", "tap moonPearl", "wait 1");
			// The puzzle name is the failure message, so a miss reports which puzzle's pearl was
			// not recorded.
			Assert.True(GameControl.instance.GetPuzzleMoonPearl(p), p);
		}
	}

	// The player leaves in a chapter's menu (-1: the main menu) or in a puzzle; the game saves; they come back later.
	void Leave(int chapter, string puzzle = null)
	{
		GameControl.instance.currentChapterIndex = chapter;
		GameControl.instance.currentPuzzleName = puzzle;
		// Save writes the chosen chapter and puzzle to disk; Boot then restarts the game on that
		// file, and a null puzzle means nothing to resume.
		GameControl.instance.Save();
		NoExceptions();
		g.Boot();
	}

	// Back in the main menu after the tutorial, its title intro and chapter 1's unlock seen.
	void InMenu()
	{
		Done("0-1", "0-2");
		Leave(-1);
		// Twelve seconds let the first return play the title intro and chapter 1's unlock; the
		// second Boot then needs only 5 s to pass the 4 s splash.
		g.Do("wait 12");
		g.Boot();
		g.Do("wait 5");
	}

	GameData Saved()
	{
		// The file is reread on every call, so each use sees the latest save rather than a cached
		// copy.
		using (FileStream f = File.OpenRead(Path.Combine(g.Save, "data.dat")))
		{
			return (GameData)new BinaryFormatter().Deserialize(f);
		}
	}

	// The music's volume as `show` lists it.
	float Volume()
	{
		// Single throws unless exactly one such line exists; the last space-separated word is
		// parsed with the invariant culture, so "0.50" reads as 0.5 in any locale.
		return float.Parse(g.Show().Single(l => l.StartsWith("GameControl plays ")).Split(' ')[^1], CultureInfo.InvariantCulture);
	}

	// The `show` line of the first drawn object of that name, or "".

	string Drawn(string name)
	{
		// Returning "" instead of null lets tests assert that something is not drawn with
		// Assert.Equal("", ...).
		return g.Show().FirstOrDefault(l => l.StartsWith(name + " (")) ?? "";
	}

	[Fact]
	public void ReturningPlayerGoesFromSplashToMenuOrBackIntoTheirPuzzle()
	{
		Done("0-1", "0-2");
		Leave(-1);
		g.Do("wait 1.5");
		// At 1.5 s the splash is fully opaque; by 4 s the menu scene has loaded.
		Assert.Equal("splash (0.00, 0.00) menu_2x/splash 1.00", Drawn("splash"));
		g.Do("wait 2.5");
		Assert.True(g.Saw("scene Menu"));
		// Leaving inside 1-1 makes the next start go straight back into that puzzle, skipping the
		// main menu.
		Leave(1, "1-1");
		g.Do("wait 4");
		Assert.True(g.Saw("scene 1-1"));
		Assert.False(g.Saw("scene Menu"));
	}

	[Fact]
	public void MainMenuShowsChapterStatesAndPearlsPlaysIntroCompleteAndUnlockAndEscapeQuits()
	{
		Done("0-1", "0-2");
		Leave(-1);
		g.Do("wait 4.5");
		Assert.StartsWith("title (0.00, 0.00)", Drawn("title"));
		g.Do("wait 7");
		Assert.True(g.Saw("sound unlockSound"));
		// The title starts centred and ends 3 units up once the intro and chapter 1's unlock sound
		// are done.
		Assert.Equal("title (0.00, 3.00) menu_2x/title 1.00", Drawn("title"));
		Assert.Contains("chapter_unsolved", Drawn("chapter1"));
		Done("1-1*", "1-2*", "1-1", "1-2");
		Leave(-1);
		g.Do("wait 6");
		Assert.True(g.Saw("sound completeSound") && g.Saw("sound unlockSound"));
		Assert.Contains("chapter_solved", Drawn("chapter1"));
		Assert.StartsWith("pearlRenderer (-1.80, 1.40)", Drawn("pearlRenderer"));
		Assert.Contains("chapter_unsolved", Drawn("chapter2"));
		Assert.Contains("chapter_locked", Drawn("chapter3"));
		// Both pending markers are -1 in the file once the menu has played them, so they are not
		// replayed on a later start.
		Assert.Equal((-1, -1), (Saved().chapterToComplete, Saved().chapterToUnlock));
		// Chapter 3 is locked, so the tap gives no click; Escape in the main menu quits.
		g.Do("tap chapter3", "wait 2", "key escape");
		Assert.False(g.Saw("sound click"));
		Assert.True(g.Saw("quit"));
		g.Do("tap chapter2", "wait 3");
		Assert.Contains("chapter_icon2", Drawn("icon"));
	}

	[Fact]
	public void ChapterMenuSwipesPagesWithIndicatorAndBackgroundAndEscapeClearsChapter()
	{
		Done("0-1", "0-2", "1-1", "1-2");
		Leave(2);
		// This drag is too short to change the page: the icon stays chapter 2's and the second
		// page dot stays at full alpha.
		g.Do("wait 5", "drag 1,0 1.6,0 1", "wait 1");
		Assert.StartsWith("icon (0.00, 2.90) menu_2x/chapter_icon2", Drawn("icon"));
		Assert.Equal(new[] { "menu_2x/page 0.50", "menu_2x/page 1.00" }, g.Show().Where(l => l.StartsWith("page")).Select(l => l.Split(") ")[^1]));
		g.Do("drag -2,0 3,0 0.2");
		// Show()[0] is the camera line, and its fourth word is the background colour; just after
		// the fast swipe it is neither of the two listed colours, because it is still changing.
		Assert.DoesNotContain(g.Show()[0].Split(' ')[3], new[] { "#f2445e", "#00b6e0" });
		g.Do("wait 2");
		Assert.Equal("Main Camera background #00b6e0", g.Show()[0]);
		Assert.StartsWith("icon (0.00, 2.90) menu_2x/chapter_icon1", Drawn("icon"));
		Assert.Equal(new[] { "menu_2x/page 1.00", "menu_2x/page 0.50" }, g.Show().Where(l => l.StartsWith("page")).Select(l => l.Split(") ")[^1]));
		g.Do("key escape", "wait 3");
		Assert.Contains("chapter_solved", Drawn("chapter1"));
		// Escape leaves the chapter menu and saves currentChapter as -1, so the next start opens
		// the main menu.
		Assert.Equal(-1, Saved().currentChapter);
	}

	[Fact]
	public void PuzzleListLockedIgnoresTapsAndOpenOneSavesFadesMusicAndLoads()
	{
		Done("0-1", "0-2", "1-1", "1-2", "2-1*");
		Leave(2);
		g.Do("wait 5");
		Assert.Contains("puzzle_unsolved", Drawn("puzzle1"));
		Assert.StartsWith("pearlRenderer (-2.10, 1.80)", Drawn("pearlRenderer"));
		Assert.Contains("puzzle_locked", Drawn("puzzle2"));
		g.Do("tap puzzle2", "wait 2");
		Assert.False(g.Saw("sound click"));
		g.Do("tap puzzle1", "wait 0.25");
		Assert.True(g.Saw("sound click"));
		// The save happens at the tap: 0.25 s later the file already names 2-1, while the music is
		// only partway through its fade.
		Assert.Equal("2-1", Saved().currentPuzzle);
		Assert.InRange(Volume(), 0.1f, 0.9f);
		g.Do("wait 2");
		Assert.True(g.Saw("scene 2-1"));
	}

	[Fact]
	public void MoonPearlMenuShowsFoundPearlsAndEveryPearlUnlocksChapterTen()
	{
		Done("0-1", "0-2");
		FindPearls("1-1", "1-2", "2-1", "3-1", "4-1", "5-1", "6-1", "7-1", "8-1");
		Leave(-1);
		g.Do("wait 12");
		Assert.StartsWith("pearlRenderer (-1.80, 1.40)", Drawn("pearlRenderer"));
		g.Do("tap moonButton", "wait 4");
		Assert.Equal("pearl8.1 (0.00, -0.90) menu_2x/pearl 1.00", Drawn("pearl8.1"));
		// A pearl not yet found is drawn with the #000000 tint; found ones, such as 8-1, have
		// none.
		Assert.Equal("pearl9.1 (0.00, -1.40) menu_2x/pearl 1.00 #000000", Drawn("pearl9.1"));
		Assert.Contains("chapter_locked", Drawn("chapter10"));
		g.Do("tap backButton", "wait 3");
		Assert.Contains("chapter_unsolved", Drawn("chapter9"));
		FindPearls("9-1");
		Leave(-1);
		// The longer wait covers the moon-pearl menu's unlock ditty and chapter 10's unlock.
		g.Do("wait 12", "tap moonButton", "wait 8");
		Assert.True(g.Saw("sound unlock_ditty") && g.Saw("sound unlockSound"));
		Assert.Contains("chapter_unsolved", Drawn("chapter10"));
		g.Do("tap chapter10", "wait 3");
		Assert.Contains("chapter_icon10", Drawn("icon"));
		Assert.Equal(10, Saved().currentChapter);
	}

	[Fact]
	public void InfoMenuFadesInOpensLinksShowsScrollBarWhileScrolledAndEscapeFadesBack()
	{
		InMenu();
		g.Do("tap infoButton", "wait 1.65");
		// Fields split on spaces are name, "(x,", "y)", sprite and alpha, so index 4 is the alpha,
		// which must be partway through the fade-in.
		Assert.InRange(float.Parse(Drawn("link2").Split(' ')[4], CultureInfo.InvariantCulture), 0.1f, 0.9f);
		g.Do("wait 1", "tap link2");
		Assert.True(g.Saw("url https://example.com/link2"));
		g.Do("drag info 0,3");
		// Scrolling shows the bar at half alpha; three seconds without scrolling fade it to 0.
		Assert.EndsWith("scrollbar 0.50", Drawn("scrollbar"));
		g.Do("wait 3");
		Assert.EndsWith("scrollbar 0.00", Drawn("scrollbar"));
		g.Do("key escape", "wait 2");
		Assert.True(g.Saw("sound info_back"));
		Assert.Equal("", Drawn("link2"));
		Assert.Contains("chapter_unsolved", Drawn("chapter1"));
	}

	[Fact]
	public void AudioDrawerTogglesSoundAndMusicKeptAcrossRunsAndClosesOnTapElsewhere()
	{
		InMenu();
		g.Do("tap audioButton", "wait 1", "tap soundCheck", "wait 0.5", "tap musicCheck", "wait 0.5");
		// With sound off, the click is still logged, but marked muted.
		Assert.True(g.Saw("sound click muted"));
		Assert.Equal(0, AudioListener.volume);
		Assert.False(Music.instance.audio.isPlaying);
		Assert.NotEqual("", Drawn("musicCheck"));
		g.Do("tap 3,2.5", "wait 1");
		Assert.Equal("", Drawn("musicCheck"));
		Assert.EndsWith("audio 0.50", Drawn("audioButton"));
		g.Boot();
		g.Do("wait 5");
		Assert.Equal(0, AudioListener.volume);
		// Music tracks are logged as "sound " lines too, so none beginning "Selected" means the
		// music stayed off after the restart.
		Assert.DoesNotContain(g.Lines, l => l.StartsWith("sound Selected"));
		g.Do("tap audioButton", "wait 1", "tap soundCheck", "wait 0.5", "tap musicCheck", "wait 0.5");
		Assert.Equal(1, AudioListener.volume);
		Assert.True(g.Saw("sound Selected Puzzle"));
		// The tutorial's bar has no reset or pearl button, and closing its drawer brings none back.
		Leave(0, "0-1");
		// The tap at 3,2.5 lands outside the drawer, which closes it, as in the main menu earlier.
		g.Do("wait 8", "tap message", "tap audio", "wait 1", "tap 3,2.5", "wait 1");
		Assert.Equal(("", ""), (Drawn("reset"), Drawn("pearlButton")));
		Assert.EndsWith("audio 1.00", Drawn("audio"));
	}

	[Fact]
	public void MusicPlaysChapterTracksWithRestsAndNoQuickRepeatsAndFadesBackAfterPause()
	{
		string[] chapter1 = { "Meditate Away", "Ambient Tree", "You Might Arrive", "An Epoch of Trifle" };
		InMenu();
		g.Do("wait 60");
		Assert.True(g.Saw("sound Selected Puzzle") && g.Saw("sound Unselected Puzzle"));
		Leave(1, "1-1");
		g.Do("wait 8", "pause");
		Assert.Equal(0, Volume());
		g.Do("resume", "wait 1");
		Assert.InRange(Volume(), 0.1f, 0.9f);
		g.Do("wait 1.5");
		Assert.Equal(1, Volume());
		string playing = "";
		// One sample per second for 300 s: "+" while a track plays, "-" in a rest.
		for (int s = 0; s < 300; s++)
		{
			g.Do("wait 1");
			playing += Music.instance.audio.isPlaying ? "+" : "-";
		}
		// Chapter 1's four tracks, none again within three others, a rest of 10 to 30 s between (the playlist looks every 5 s).
		string[] tracks = g.Lines.Where(l => l.StartsWith("sound ")).Select(l => l.Substring(6)).ToArray();
		Assert.True(tracks.Length >= 6 && tracks.All(chapter1.Contains), string.Join(", ", tracks));
		// For i = 5, Skip(2).Take(3) gives tracks 2 to 4; for i = 1, Skip(-1) skips nothing and
		// Take(1) gives track 0.
		Assert.All(Enumerable.Range(1, tracks.Length - 1), i => Assert.DoesNotContain(tracks[i], tracks.Skip(i - 3).Take(Math.Min(i, 3))));
		// Trim drops silence before the first track and after the last; each run of "-" left
		// between tracks is one rest in seconds, so "++-----------++" gives 11.
		Assert.All(playing.Trim('-').Split('+', StringSplitOptions.RemoveEmptyEntries), rest => Assert.InRange(rest.Length, 10, 36));
	}
}
