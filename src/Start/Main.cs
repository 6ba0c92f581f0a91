using System;
using Godot;

namespace Quavelia.PoniesVsZebras.Start;

/// <summary>
/// The start: registers the scenes and resources under their res:// paths, then runs the main
/// menu on the engine's stand-in, which reads commands from standard input.
/// </summary>
public static class Program
{
	public static void Register()
	{
		Scenes.Register();
		Data.Register();
	}

	public static void Main()
	{
		Register();
		new SceneTree().Run(Scenes.MainMenu, Console.In);
	}
}
