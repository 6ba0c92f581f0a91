using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Godot;
using Quavelia.PoniesVsZebras.Game;
using Quavelia.PoniesVsZebras.Game.Zebras;
using Quavelia.PoniesVsZebras.Start;

namespace Quavelia.PoniesVsZebras.Tests;

/// <summary>
/// The game as the start joins it, from fresh resources at the main menu, played with the
/// start's commands. Disposing takes the scene out of the tree, so its static handlers go.
/// </summary>
public sealed class Game : IDisposable
{
	public readonly SceneTree Tree;

	public Game()
	{
		Program.Register();
		Tree = new SceneTree();
		Tree.Run(Scenes.MainMenu, new StringReader(""));
	}

	public Love Love => GD.Load<Love>(Data.Love);
	public LevelState State => GD.Load<LevelState>(Data.LevelState);

	public static Vector2 Card(int i) => new Vector2(50 + 80 * i, 50);
	public static Vector2 Cell(int column, int row) => new Vector2(200 + 100 * column, 150 + 100 * row);
	public static readonly Vector2 Bulldozer = new Vector2(1100, 45);

	public void Do(string commands)
	{
		foreach (var line in commands.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			Tree.Command(line.Split(' '));
	}

	/// <summary>Opens level 1 from the menu, chooses the cards at these places of the choice and submits.</summary>
	public void StartLevel(params int[] cards)
	{
		Do("click Start\nwait 7.5");
		foreach (int i in cards) Do($"move {40 + 80 * i} 45\npress\nrelease");
		Do("click Submit\nwait 5");
	}

	public void Drag(Vector2 from, Vector2 to) =>
		Do($"move {from.X} {from.Y}\npress\nwait 0.1\nmove {to.X} {to.Y}\nwait 0.1\nrelease\nwait 0.1");

	/// <summary>A zebra from its registered scene, put where the wave manager puts them.</summary>
	public ZebraInstance Zebra(string scene, Vector2 at)
	{
		var zebra = GD.Load<PackedScene>(scene).Instantiate<ZebraInstance>();
		Find<Node2D>("Zebras").AddChild(zebra);
		zebra.GlobalPosition = at;
		return zebra;
	}

	public T Find<T>(string name = null) where T : Node => All<T>(name).FirstOrDefault();

	public List<T> All<T>(string name = null) where T : Node => Walk(Tree.CurrentScene).OfType<T>().Where(n => name == null || n.Name == name).ToList();

	private static IEnumerable<Node> Walk(Node node) =>
		new[] { node }.Concat(Enumerable.Range(0, node.GetChildCount()).SelectMany(i => Walk(node.GetChild(i))));

	public void Dispose()
	{
		if (Tree.CurrentScene?.IsInsideTree() == true) Tree.Root.RemoveChild(Tree.CurrentScene);
	}
}
