using Godot;
using Quavelia.PoniesVsZebras.Game;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;
using Quavelia.PoniesVsZebras.Game.Zebras;
using Quavelia.PoniesVsZebras.Game.Zebras.Data;

namespace Quavelia.PoniesVsZebras.Start;

/// <summary>
/// The game's resources, as the editor's .tres files would hold them, each registered once under
/// its res:// path so that every scene shares it.
/// </summary>
public static class Data
{
	public const string LevelState = "res://Data/LevelState.tres";
	public const string Love = "res://Data/Love.tres";
	public const string PonySelection = "res://Data/PonySelectionData.tres";
	public const string Zebra = "res://Data/Zebras/Zebra.tres";
	public const string ExplosiveZebra = "res://Data/Zebras/ExplosiveZebra.tres";

	/// <summary>The seven pony kinds: price, cooldown in seconds, and the scene to place.</summary>
	public static readonly (string Name, int Price, float Cooldown)[] Ponies =
	{
		("LovePony", 50, 5), ("MissilePony", 100, 7), ("MeleePony", 75, 7), ("ExplosivePony", 150, 20),
		("SquashPony", 50, 15), ("KillOnTouchPony", 25, 15), ("ProtectionPony", 50, 10),
	};

	public static string Pony(string name) => $"res://Data/Ponies/{name}.tres";

	public static void Register()
	{
		Resource(new Love { maxLoveMeter = 50 }, Love);
		Resource(new ZebraData { Prefab = Scene(Scenes.Zebra) }, Zebra);
		Resource(new ZebraData { Prefab = Scene(Scenes.ExplosiveZebra) }, ExplosiveZebra);

		foreach (var (name, price, cooldown) in Ponies)
			Resource(new PonyData { Price = price, Cooldown = cooldown, Prefab = Scenes.Pony(name), Sprite = Scenes.Art(), UiImage = Scenes.Art() }, Pony(name));
		// Loaded back by path, so the array holds the registered instances in the order of Ponies.
		var all = System.Array.ConvertAll(Ponies, p => GD.Load<PonyData>(Pony(p.Name)));

		var selection = new PonySelectionData();
		// Every pony but KillOnTouchPony starts unlocked; KillOnTouchPony is the one that winning
		// level1 grants below.
		selection.Set("startUnlockedPonies", System.Array.FindAll(all, p => p.ResourcePath != Pony("KillOnTouchPony")));
		selection.Set("allPonies", all);
		selection.Set("maxPoniesSelected", 5);
		Resource(selection, PonySelection);

		// Each Wave call is Wave(large, min, max, explosive). Level1's three waves hold 2 to 3, 3
		// to 4 and 2 to 3 plain zebras, with 1, 2 and 1 explosive ones, and the middle wave is the
		// large one.
		var level1 = Level("Meadow", "The zebras are coming", Wave(false, 2, 3, 1), Wave(true, 3, 4, 2), Wave(false, 2, 3, 1));
		level1.UnlocksOnWin = new[] { GD.Load<PonyData>(Pony("KillOnTouchPony")) };
		var level2 = Level("Orchard", "A dazzle in the apple trees", Wave(false, 3, 4, 1), Wave(true, 4, 5, 2), Wave(false, 3, 4, 2));
		level2.UnlocksOnWin = new PonyData[] { };
		Resource(level1, "res://Data/Levels/Level1.tres");
		Resource(level2, "res://Data/Levels/Level2.tres");

		// The game starts on level1, and levels lists both levels in play order.
		var state = new LevelState { CurrentLevel = level1 };
		state.Set("levels", new[] { level1, level2 });
		Resource(state, LevelState);
	}

	/// <summary>
	/// Every level gets the same 65 second intro, and its waves keep the order they are passed in.
	/// </summary>
	private static Level Level(string name, string subTitle, params WaveDefinition[] waves) =>
		new Level { Name = name, SubTitle = subTitle, IntroTime = 65, Waves = waves };

	/// <summary>A wave of twenty seconds, then five before the next, with both zebra kinds.</summary>
	private static WaveDefinition Wave(bool large, int zebrasMin, int zebrasMax, int explosive) => new WaveDefinition
	{
		LargeWave = large, Duration = 20, GoToNextWhenSeconds = 5, Spawns = new[]
		{
			new ZebraSpawnData { Zebra = GD.Load<ZebraData>(Zebra), AmountInWaveMin = zebrasMin, AmountInWaveMax = zebrasMax },
			new ZebraSpawnData { Zebra = GD.Load<ZebraData>(ExplosiveZebra), AmountInWaveMin = explosive, AmountInWaveMax = explosive },
		},
	};

	/// <summary>
	/// Registering is only TakeOverPath, so the resource lives in memory under that path and
	/// nothing is written to disk.
	/// </summary>
	private static void Resource(Resource resource, string path) => resource.TakeOverPath(path);

	private static PackedScene Scene(string path) => GD.Load<PackedScene>(path);
}
