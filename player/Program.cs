using System;
using System.IO;

/// <summary>
/// The start: it does Unity's part for the scripts in src/. `--data DIR` names the data folder
/// (default: the current directory); action lines come from standard input.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		int i = Array.IndexOf(args, "--data");
		string dir = i >= 0 && i + 1 < args.Length ? args[i + 1] : Directory.GetCurrentDirectory();
		Directory.CreateDirectory(dir);
		new Player(dir, Console.Out).Run(Console.In);
		return 0;
	}
}
