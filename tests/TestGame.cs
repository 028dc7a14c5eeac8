// Runs the game the way the start does: the host's boot, scene builders and commands, with what the game writes kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

sealed class TestGame : IDisposable
{
	public readonly List<string> Lines = new List<string>();
	public readonly string Save;

	public TestGame(int width = 768, int height = 1024, bool handheld = false, string save = null)
	{
		Save = save ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Boot(width, height, handheld);
	}

	// Starts again on the same save folder, as a player who comes back.
	public void Boot(int width = 768, int height = 1024, bool handheld = false)
	{
		Lines.Clear();
		Player.Output = Lines.Add;
		Button.CurrentControl = null; // a new process: no menu holds the input from a run before
		Host.Boot(Save, width, height, handheld);
	}

	public TestGame Do(params string[] commands)
	{
		foreach (string c in commands)
		{
			Host.Command(c);
		}
		return this;
	}

	public bool Saw(string line)
	{
		return Lines.Contains(line);
	}

	// The lines that `show` writes now.
	public List<string> Show()
	{
		int from = Lines.Count;
		Do("show");
		return Lines.Skip(from).ToList();
	}

	public void Dispose()
	{
		Player.Reset();
		Player.Output = Console.WriteLine;
		if (Directory.Exists(Save))
		{
			Directory.Delete(Save, true);
		}
	}
}
