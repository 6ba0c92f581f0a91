using System;
using Godot;
using Quavelia.PoniesVsZebras.Game;
using Quavelia.PoniesVsZebras.Game.Grid;
using Quavelia.PoniesVsZebras.Game.LaneProtector;
using Quavelia.PoniesVsZebras.Game.Ponies;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;
using Quavelia.PoniesVsZebras.Game.Ponies.Runtime;
using Quavelia.PoniesVsZebras.Game.UI;
using Quavelia.PoniesVsZebras.Game.Zebras;
using Quavelia.PoniesVsZebras.Game.Zebras.Data;
using Quavelia.PoniesVsZebras.Tools;

namespace Quavelia.PoniesVsZebras.Start;

/// <summary>
/// The node trees that the editor's .tscn files would hold, built in code: every exported field
/// set by name, as the scene loader does. The board is 9 by 5 cells of 100 at (150, 100), so the
/// middle of cell (column, row) is at (200 + 100 column, 150 + 100 row).
/// </summary>
public static class Scenes
{
	public const string MainMenu = "res://Scenes/MainMenu.tscn";
	public const string Level = "res://Scenes/Level.tscn";
	public const string Zebra = "res://Prefabs/Zebra.tscn";
	public const string ExplosiveZebra = "res://Prefabs/ExplosiveZebra.tscn";
	private const string GridTile = "res://Prefabs/GridTile.tscn";
	private const string LaneArea = "res://Prefabs/LaneArea.tscn";
	private const string Missile = "res://Prefabs/Missile.tscn";
	private const string LoveDrop = "res://Prefabs/LoveDrop.tscn";
	private const string Flag = "res://Prefabs/ProgressFlag.tscn";
	private const string PlaceCard = "res://Prefabs/PlacePonyCard.tscn";
	private const string SelectCard = "res://Prefabs/SelectPonyCard.tscn";
	/// <summary>
	/// There are two lane protector scenes with the same build, and LaneProtectorSpawner receives
	/// both of them as its ponies array.
	/// </summary>
	private static readonly string[] LaneProtectors = { "res://Prefabs/LaneProtectorA.tscn", "res://Prefabs/LaneProtectorB.tscn" };

	/// <summary>Collision layers: each area meets only what its code expects.</summary>
	public const uint FieldLayer = 1, PonyLayer = 2, ZebraLayer = 4, ProtectorLayer = 8, DropLayer = 16;

	/// <summary>
	/// Scene paths follow the names in Data.Ponies, the same names Data.Pony uses for data paths,
	/// so each PonyData's Prefab names a scene registered below.
	/// </summary>
	public static string Pony(string name) => $"res://Prefabs/Ponies/{name}.tscn";

	public static void Register()
	{
		Scene(MainMenu, BuildMainMenu);
		Scene(Level, BuildLevel);
		Scene(GridTile, () => Make<Sprite2D>(null, "Tile", ("Texture", Art())));
		// LaneArea only senses zebras (layer 0, mask ZebraLayer). It is a 1500 by 80 strip whose
		// shape is offset 750 right and 50 down, so it reaches 1500 right of its node and is
		// centred in a row 100 high.
		Scene(LaneArea, () => Area<Area2D>(null, "LaneArea", 0, ZebraLayer, new Vector2(1500, 80), new Vector2(750, 50)));
		Scene(Zebra, () => BuildZebra<ZebraInstance>());
		Scene(ExplosiveZebra, () => BuildZebra<ExplosiveZebra>());
		// Missiles sit on no layer and sense only zebras, so ponies and protectors never detect
		// them.
		Scene(Missile, () => Area<Projectile>(null, "Missile", 0, ZebraLayer, new Vector2(20, 10), default, ("speed", 300f)));
		// Drops sit on DropLayer and sense nothing. LoveDrop subscribes that layer to Hovering,
		// and all drops deposit into the one shared Love.
		Scene(LoveDrop, () => Area<LoveDrop>(null, "LoveDrop", DropLayer, 0, new Vector2(40, 40), default, ("love", Load<Love>(Data.Love))));
		Scene(Flag, () => { var flag = Make<Control>(null, "Flag"); Make<TextureRect>(flag, "Image", ("Texture", Art())); return flag; });
		// Both card bars use the same card build and differ only in the love field: the placement
		// card gets the shared Love, and the selection card gets none.
		Scene(PlaceCard, () => BuildCard(Load<Love>(Data.Love)));
		Scene(SelectCard, () => BuildCard(null));
		foreach (var path in LaneProtectors) Scene(path, BuildLaneProtector);
		// foreach gives each pass its own name variable, so each lambda builds the pony it was
		// registered for.
		foreach (var (name, _, _) in Data.Ponies) Scene(Pony(name), () => BuildPony(name));
	}

	private static Node BuildMainMenu()
	{
		var menu = Make<MainMenuUI>(null, "MainMenu");
		var buttons = Make<Control>(menu, "Menu", ("size", new Vector2(1152, 648)));
		string[] names = { "Start", "Continue", "Option", "Quit" };
		for (int i = 0; i < names.Length; i++)
			menu.Set(names[i].ToLowerInvariant() + "Button", TextButton(buttons, names[i], new Vector2(476, 200 + 70 * i)));
		var loading = Make<Control>(menu, "LoadingScreen", ("size", new Vector2(1152, 648)), ("visible", false));
		Make<Label>(loading, "LoadingText", ("text", "Loading..."), ("position", new Vector2(520, 300)));
		menu.Set("loadingScreen", loading);
		menu.Set("state", Load<LevelState>(Data.LevelState));
		// The menu gets its own SceneManager, built as its child and told the menu and level
		// paths.
		menu.Set("sceneManager", BuildSceneManager(menu));
		return menu;
	}

	private static Node BuildLevel()
	{
		// LevelState, PonySelectionData and Love are each loaded once and passed to every node
		// below, so all of them read and change the same instances.
		var state = Load<LevelState>(Data.LevelState);
		var selection = Load<PonySelectionData>(Data.PonySelection);
		var love = Load<Love>(Data.Love);
		var level = Make<Node2D>(null, "Level");
		var cam = Make<Camera2D>(level, "Camera");
		Make<Hovering>(level, "Hovering");
		Make<Quitter>(level, "Quitter");
		var sceneManager = BuildSceneManager(level);
		var tiles = Make<Node2D>(level, "Tiles");
		// The grid sits at (150, 100) with 9 by 5 tiles of 100. For example, cell (2, 3) centres
		// at (150 + 250, 100 + 350) = (400, 450).
		var grid = Make<Grid2D>(level, "Grid", ("position", new Vector2(150, 100)), ("Tiles", new Vector2I(9, 5)),
			("TileSize", 100f), ("gridTilePrefab", Load<PackedScene>(GridTile)), ("tileParent", tiles));
		// Under the whole view, so the hover queries for placement find a point wherever the mouse is.
		Area<Area2D>(level, "PlayField", FieldLayer, 0, new Vector2(1152, 648), default, ("position", new Vector2(576, 324)), ("monitoring", false));
		// Placed at y 100, level with the grid's top edge.
		Make<GridZebraDetection>(level, "LaneDetection", ("position", new Vector2(0, 100)), ("detectionArea", Load<PackedScene>(LaneArea)),
			("grid2D", grid), ("levelState", state));
		// The validator and the preview query mask FieldLayer, which in this scene only PlayField
		// carries.
		var validator = Make<SelectionValidator>(level, "SelectionValidator", ("grid", grid), ("selectionData", selection), ("mask", FieldLayer));
		Make<PreviewDrawer>(level, "Preview", ("grid", grid), ("selectionData", selection), ("validator", validator),
			("deletePreviewIcon", Art()), ("mask", FieldLayer), ("validColor", new Color(0.5f, 1, 0.5f, 0.7f)), ("invalidColor", new Color(1, 0.3f, 0.3f, 0.7f)));
		// Placement shares the grid, selection and Love with the validator and preview. Its audio
		// and ponyParent are set afterwards because they are built under it or beside it.
		var placement = Make<ItemPlacement>(level, "Placement", ("grid", grid), ("selectionData", selection), ("love", love));
		placement.Set("audio", Make<AudioStreamPlayer2D>(placement, "PlaceAudio", ("stream", new AudioStream())));
		var ponies = Make<Node2D>(level, "Ponies");
		placement.Set("ponyParent", ponies);
		var zebras = Make<Node2D>(level, "Zebras");
		var waves = Make<WaveManager>(level, "WaveManager", ("grid", grid), ("selectionData", selection), ("levelState", state), ("love", love),
			("zebraParent", zebras), ("defaultZebra", Load<ZebraData>(Data.Zebra)));
		var petAudio = Make<AudioStreamPlayer2D>(level, "PetAudio");
		// The spawner gets both lane protector scenes loaded by path, two blank clips and the
		// level's PetAudio player.
		var protectors = Make<LaneProtectorSpawner>(level, "LaneProtectors", ("levelState", state), ("grid", grid), ("audio", petAudio),
			("ponies", Array.ConvertAll(LaneProtectors, Load<PackedScene>)), ("petHandCursor", Art()), ("pointHandCursor", Art()),
			("clips", new[] { new AudioStream(), new AudioStream() }));
		// ZebraFocus sits at (1600, -1000), outside the 1152 by 648 view. ZebraPreview is 576
		// right of it and 324 below it, half the view size, so it appears at the middle of a view
		// whose top-left corner is the focus.
		var focus = Make<Node2D>(level, "ZebraFocus", ("position", new Vector2(1600, -1000)));
		Make<ZebraPreview>(level, "ZebraPreview", ("position", new Vector2(2176, -676)), ("levelState", state), ("spawnPos", focus));
		var levelLabel = Make<Label>(level, "LevelLabel", ("position", new Vector2(450, 280)));

		var gameUI = Make<Control>(level, "GameUI", ("size", new Vector2(1152, 648)));
		// The bar starts at (10, 5), and PlacePonyUI puts card i at i times the 80 card width, so
		// the fifth card sits at x 320 within the bar.
		var cards = Make<PlacePonyUI>(gameUI, "PonyCards", ("position", new Vector2(10, 5)), ("cardPrefab", Load<PackedScene>(PlaceCard)));
		Make<BulldozeUI>(gameUI, "Bulldozer", ("position", new Vector2(1060, 5)), ("size", new Vector2(80, 80)), ("text", "Bulldoze"),
			("selectionData", selection));
		var meter = Make<LoveMeterUI>(gameUI, "LoveMeter", ("position", new Vector2(900, 20)), ("love", love));
		meter.Set("loveAmountText", Make<Label>(meter, "LoveAmount"));
		// The progress bar and the flag row share x 800 and width 300, with the flags 20 above the
		// bar.
		var progress = Make<LevelProgressUI>(gameUI, "LevelProgress", ("flagPrefab", Load<PackedScene>(Flag)), ("state", state), ("victoryFlag", Art()));
		progress.Set("progressBar", Make<ColorRect>(gameUI, "ProgressBar", ("position", new Vector2(800, 615)), ("size", new Vector2(300, 20))));
		progress.Set("flagParent", Make<Control>(gameUI, "Flags", ("position", new Vector2(800, 595)), ("size", new Vector2(300, 20))));
		var announcer = Make<AnnouncerTextUI>(gameUI, "Announcer", ("position", new Vector2(450, 300)));
		announcer.Set("label", Make<Label>(announcer, "AnnouncerText"));

		// The selection screen is a sibling of GameUI, not inside it, so hiding one never hides
		// the other.
		var selectionUI = Make<PonySelectionUI>(level, "PonySelection", ("size", new Vector2(1152, 648)), ("cardPrefab", Load<PackedScene>(SelectCard)));
		var submit = TextButton(selectionUI, "Submit", new Vector2(476, 500));
		Make<LevelStartSequence>(level, "LevelStartSequence", ("cam", cam), ("levelState", state), ("placement", placement), ("gameUI", gameUI),
			("selectionUI", selectionUI), ("levelLabel", levelLabel), ("waveManager", waves), ("laneProtectors", protectors),
			("submitSelectionButton", submit), ("camFocusZebra", focus), ("placeCardUI", cards));

		var gameOver = Make<GameOverUI>(level, "GameOver", ("sceneManager", sceneManager));
		var panel = Panel(gameOver, "GameOverPanel", "Game Over");
		gameOver.Set("panel", panel);
		// Button names are distinct across the level (Retry, Replay, Restart and so on), so a
		// Click by name reaches a single button.
		gameOver.Set("restartButton", TextButton(panel, "Retry", new Vector2(100, 120)));
		gameOver.Set("mainMenubutton", TextButton(panel, "GameOverMainMenu", new Vector2(100, 190)));
		gameOver.Set("gameOverAudio", Make<AudioStreamPlayer2D>(gameOver, "GameOverAudio"));

		var gameWon = Make<GameWonUI>(level, "GameWon", ("levelState", state), ("sceneManager", sceneManager));
		// The won panel gets no title; its WonText label takes the title's place at (150, 20).
		panel = Panel(gameWon, "GameWonPanel", null);
		gameWon.Set("panel", panel);
		gameWon.Set("levelWonText", Make<Label>(panel, "WonText", ("position", new Vector2(150, 20))));
		var unlocks = Make<Control>(panel, "Unlocks", ("position", new Vector2(100, 50)), ("size", new Vector2(200, 60)));
		gameWon.Set("unlockPanel", unlocks);
		gameWon.Set("unlock1", Make<TextureRect>(unlocks, "Unlock1", ("size", new Vector2(60, 60))));
		gameWon.Set("unlock2", Make<TextureRect>(unlocks, "Unlock2", ("position", new Vector2(80, 0)), ("size", new Vector2(60, 60))));
		gameWon.Set("nextLevelButton", TextButton(panel, "NextLevel", new Vector2(100, 120)));
		gameWon.Set("restartButton", TextButton(panel, "Replay", new Vector2(100, 180)));
		gameWon.Set("mainMenubutton", TextButton(panel, "GameWonMainMenu", new Vector2(100, 240)));
		gameWon.Set("winAudio", Make<AudioStreamPlayer2D>(gameWon, "WinAudio"));

		var music = Make<AudioStreamPlayer>(level, "Music", ("stream", new AudioStream()), ("autoplay", true));
		var pause = Make<PauseMenu>(level, "PauseMenu", ("music", music), ("sceneManager", sceneManager));
		panel = Panel(pause, "PausePanel", "Paused");
		pause.Set("panel", panel);
		pause.Set("resumeButton", TextButton(panel, "Resume", new Vector2(100, 60)));
		pause.Set("restartButton", TextButton(panel, "Restart", new Vector2(100, 120)));
		pause.Set("mainMenubutton", TextButton(panel, "PauseMainMenu", new Vector2(100, 180)));
		pause.Set("quitButton", TextButton(panel, "PauseQuit", new Vector2(100, 240)));
		return level;
	}

	/// <summary>
	/// Both zebra kinds share one body: on ZebraLayer, sensing ponies and protectors (mask 2 | 8 =
	/// 10), 40 by 60, with speed 30, damage over time 2 and health 5. T only picks the script.
	/// </summary>
	private static Node BuildZebra<T>() where T : ZebraInstance, new()
	{
		var zebra = Area<T>(null, typeof(T).Name, ZebraLayer, PonyLayer | ProtectorLayer, new Vector2(40, 60), default,
			("speed", 30f), ("damageOverTime", 2f), ("health", 5f));
		zebra.Set("anim", Sprite(zebra, 4, true));
		// Explosive zebras add a 200 square zone that senses ponies only, plus 4 non-looping
		// explosion frames.
		if (zebra is ExplosiveZebra)
		{
			zebra.Set("explosionZone", Area<Area2D>(zebra, "ExplosionZone", 0, PonyLayer, new Vector2(200, 200), default));
			zebra.Set("explosionFrames", Frames(4, false));
		}
		return zebra;
	}

	private static Node BuildPony(string name)
	{
		// Only KillOnTouchPony senses zebras with its own body. Some others get zebra-sensing
		// child areas below, and any name not listed builds a ProtectionPony.
		var pony = name switch
		{
			"LovePony" => Area<LovePony>(null, name, PonyLayer, 0, new Vector2(60, 60), default, ("timeTillAction", 5f),
				("loveDropPrefab", Load<PackedScene>(LoveDrop))),
			"MissilePony" => Area<MissilePony>(null, name, PonyLayer, 0, new Vector2(60, 60), default, ("timeTillAction", 2f),
				("missilePrefab", Load<PackedScene>(Missile)), ("attackFrames", Frames(3, false))),
			"MeleePony" => Area<MeleePony>(null, name, PonyLayer, 0, new Vector2(60, 60), default, ("timeTillAction", 2f),
				("attackFrames", Frames(3, false))),
			"ExplosivePony" => Area<ExplosivePony>(null, name, PonyLayer, 0, new Vector2(60, 60), default, ("explosionFrames", Frames(4, false))),
			"SquashPony" => Area<SquashPony>(null, name, PonyLayer, 0, new Vector2(60, 60), default),
			"KillOnTouchPony" => Area<KillOnTouchPony>(null, name, PonyLayer, ZebraLayer, new Vector2(60, 60), default, ("speed", 60f)),
			_ => Area<ProtectionPony>(null, name, PonyLayer, 0, new Vector2(60, 60), default, ("health", 60f)) as PonyInstance,
		};
		pony.Set("state", Load<LevelState>(Data.LevelState));
		pony.Set("anim", Sprite(pony, 2, true));
		// This runs after the switch, so every pony gets health 10 except ProtectionPony, which
		// keeps the 60 it was built with.
		if (name != "ProtectionPony") pony.Set("health", 10f);
		switch (pony)
		{
			// The spawn point is 30 right of the pony, the right edge of its 60 wide shape.
			case MissilePony:
				pony.Set("spawnPosition", Make<Node2D>(pony, "MissileSpawn", ("position", new Vector2(30, 0))));
				break;
			case MeleePony:
				// The melee zone is 160 by 60 and shifted 50 right, so it covers x -30 to 130
				// relative to the pony.
				pony.Set("meleeZone", Area<Area2D>(pony, "MeleeZone", 0, ZebraLayer, new Vector2(160, 60), new Vector2(50, 0)));
				pony.Set("kickAudio", Make<AudioStreamPlayer2D>(pony, "KickAudio", ("stream", new AudioStream())));
				break;
			case ExplosivePony:
				// This zone is a 300 square centred on the pony, reaching 150 each way, one and a
				// half tiles.
				pony.Set("explosionZone", Area<Area2D>(pony, "ExplosionZone", 0, ZebraLayer, new Vector2(300, 300), default));
				break;
			case SquashPony:
				// SquashArea is one tile wide and centred on the pony. DetectionArea is 150 wide
				// and shifted 100 right, so it spans x 25 to 175.
				pony.Set("squashArea", Area<Area2D>(pony, "SquashArea", 0, ZebraLayer, new Vector2(100, 60), default));
				pony.Set("detectionArea", Area<Area2D>(pony, "DetectionArea", 0, ZebraLayer, new Vector2(150, 60), new Vector2(100, 0)));
				break;
		}
		return pony;
	}

	private static Node BuildLaneProtector()
	{
		// Protectors sit on ProtectorLayer, which the zebras' mask includes, and sense nothing
		// themselves. They share the drop scene, LevelState and Love with the rest of the game.
		var pony = Area<LaneProtectorPony>(null, "LaneProtector", ProtectorLayer, 0, new Vector2(60, 60), default,
			("loveDropPrefab", Load<PackedScene>(LoveDrop)), ("levelState", Load<LevelState>(Data.LevelState)), ("love", Load<Love>(Data.Love)),
			("normalFrames", Frames(2, true)), ("runningFrames", Frames(4, true)), ("clickedFrames", Frames(1, true)));
		pony.Set("anim", Sprite(pony, 2, true));
		pony.Set("particles", Make<CpuParticles2D>(pony, "Hearts"));
		return pony;
	}

	/// <summary>
	/// The card is 80 by 90: the image fills the top 60, the cost label sits at (25, 65), and a
	/// half-transparent black Cooldown rect covers the whole card.
	/// </summary>
	private static Node BuildCard(Love love)
	{
		var card = Make<PlacePonyCardUI>(null, "PonyCard", ("size", new Vector2(80, 90)), ("love", love));
		card.Set("ponyImageUI", Make<TextureRect>(card, "Image", ("size", new Vector2(80, 60))));
		card.Set("cooldownUI", Make<ColorRect>(card, "Cooldown", ("size", new Vector2(80, 90)), ("color", new Color(0, 0, 0, 0.5f))));
		card.Set("ponyCostText", Make<Label>(card, "Cost", ("position", new Vector2(25, 65))));
		return card;
	}

	private static SceneManager BuildSceneManager(Node parent) =>
		Make<SceneManager>(parent, "SceneManager", ("mainMenu", MainMenu), ("gameLevel", Level));

	private static Button TextButton(Node parent, string name, Vector2 position) =>
		Make<Button>(parent, name, ("text", name), ("position", position), ("size", new Vector2(200, 50)));

	/// <summary>
	/// Panels sit at (376, 124), which centres a 400 wide panel across the 1152 wide view (376 +
	/// 200 = 576).
	/// </summary>
	private static Control Panel(Node parent, string name, string title)
	{
		var panel = Make<Control>(parent, name, ("position", new Vector2(376, 124)), ("size", new Vector2(400, 320)));
		// A null title, as the won panel passes, makes no Title label.
		if (title != null) Make<Label>(panel, "Title", ("text", title), ("position", new Vector2(150, 20)));
		return panel;
	}

	private static AnimatedSprite2D Sprite(Node parent, int frames, bool loop) =>
		Make<AnimatedSprite2D>(parent, "Anim", ("spriteFrames", Frames(frames, loop)));

	/// <summary>Blank frames at five a second.</summary>
	private static SpriteFrames Frames(int count, bool loop)
	{
		// Adds count placeholder frames to the default animation. At five a second, 4 frames last
		// 0.8 seconds.
		var frames = new SpriteFrames();
		for (int i = 0; i < count; i++) frames.AddFrame("default", Art());
		frames.SetAnimationLoop("default", loop);
		return frames;
	}

	/// <summary>Missing art: a blank placeholder.</summary>
	public static Texture2D Art() => new PlaceholderTexture2D { Size = new Vector2(64, 64) };

	/// <summary>
	/// Layer 0 puts the area on no layer, so nothing senses it, and mask 0 makes it sense nothing.
	/// The shape is offset from the node by offset.
	/// </summary>
	private static T Area<T>(Node parent, string name, uint layer, uint mask, Vector2 size, Vector2 offset, params (string, Variant)[] exports)
		where T : CollisionObject2D, new()
	{
		var area = Make<T>(parent, name, exports);
		area.CollisionLayer = layer;
		area.CollisionMask = mask;
		Make<CollisionShape2D>(area, "Shape", ("position", offset), ("shape", new RectangleShape2D { Size = size }));
		return area;
	}

	/// <summary>
	/// Fields are set before AddChild, so code that runs when the node joins a tree already sees
	/// them. A null parent leaves a root node, which a build function returns.
	/// </summary>
	private static T Make<T>(Node parent, string name, params (string Field, Variant Value)[] exports) where T : Node, new()
	{
		var node = new T { Name = name };
		foreach (var (field, value) in exports) node.Set(field, value);
		parent?.AddChild(node);
		return node;
	}

	private static T Load<T>(string path) where T : class => GD.Load<T>(path);

	/// <summary>
	/// Each path maps to a PackedScene made from its build function, registered there through
	/// TakeOverPath as Data does for resources.
	/// </summary>
	private static void Scene(string path, Func<Node> build) => new PackedScene(build).TakeOverPath(path);
}
