// Starts the game in the host: options, then one command a line from standard input until "quit" or its end.
using System;
using System.IO;
using UnityEngine;

internal static class Program
{
	static void Main(string[] args)
	{
		string save = Path.Combine(Directory.GetCurrentDirectory(), "save");
		int width = 768, height = 1024;
		bool handheld = false;
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
			case "--save": save = args[++i]; break;
			case "--screen": width = int.Parse(args[++i]); height = int.Parse(args[++i]); break;
			case "--handheld": handheld = true; break;
			default: Console.Error.WriteLine("usage: Host [--save DIR] [--screen W H] [--handheld] < commands"); return;
			}
		}
		bool quit = false;
		Player.Output = line => { Console.WriteLine(line); quit |= line == "quit"; };
		Host.Boot(save, width, height, handheld);
		string command;
		while (!quit && (command = Console.ReadLine()) != null && command.Trim() != "quit")
		{
			Host.Command(command.Trim());
		}
	}
}
