using System;

/// <summary>
/// The start: it does Unity's part for the scripts in src/. The scene, the frames and the actions
/// come with the next step; for now it only starts.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("player: no scene yet");
		return 0;
	}
}
