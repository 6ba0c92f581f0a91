/*
 * Plays the game end to end. Each test builds a fresh Game, which registers the resources and runs
 * the tree from the main menu, then drives it with the start's text commands and asserts on nodes
 * found by name or type. Time moves only through wait commands, so every wait is sized against a
 * timer of the game, and a run of waits adds up to a point on its clock. Each using block disposes
 * its Game, which takes the scene out of the tree before the next test builds another.
 * NodeExtensions.GetChildren lists only direct children, whereas Game.Find and Game.All search the
 * whole scene.
 */
using System.Linq;
using Godot;
using Quavelia.PoniesVsZebras.Game;
using Quavelia.PoniesVsZebras.Game.LaneProtector;
using Quavelia.PoniesVsZebras.Game.Ponies;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;
using Quavelia.PoniesVsZebras.Game.UI;
using Quavelia.PoniesVsZebras.Game.Zebras;
using Quavelia.PoniesVsZebras.Start;
using Xunit;

namespace Quavelia.PoniesVsZebras.Tests;

/// <summary>One test a job of the game, played as a player plays it.</summary>
public class GameTests
{
	[Fact]
	public void MainMenuStartLoadsTheLevelAndQuitEndsTheRun()
	{
		// Quit and Start each get their own Game, so the Start checks begin from a run that Quit
		// has not ended.
		using (var game = new Game())
		{
			game.Do("click Quit");
			Assert.True(game.Tree.HasQuit);
		}
		using (var game = new Game())
		{
			game.Do("click Start");
			Assert.True(game.Find<Control>("LoadingScreen").Visible);
			// The loading screen is up at once, but the scene changes only between 1.9 s and 2.1 s
			// after the click: it is still the menu at 1.9 s and the level at 2.1 s.
			game.Do("wait 1.9");
			Assert.IsType<MainMenuUI>(game.Tree.CurrentScene);
			game.Do("wait 0.2");
			Assert.Equal(Scenes.Level, game.Tree.CurrentScene.SceneFilePath);
		}
	}

	[Fact]
	public void TheLevelOpensWithItsNameAndTheChoiceThenSubmitStartsIt()
	{
		using var game = new Game();
		// Waiting 2.1 s clears that scene change, so the level label can be read as the level
		// opens.
		game.Do("click Start\nwait 2.1");
		var label = game.Find<Label>("LevelLabel");
		Assert.Equal("Level: Meadow\nThe zebras are coming", label.Text);
		Assert.True(label.Visible);

		// Waiting 5.4 s more brings the time since Start to 7.5 s, the same as StartLevel waits.
		// By then the camera rests on ZebraFocus and the choice panel stands there.
		game.Do("wait 5.4");
		var focus = game.Find<Node2D>("ZebraFocus").GlobalPosition;
		Assert.Equal(focus, game.Find<Camera2D>().Position);
		Assert.NotEmpty(game.Find<ZebraPreview>().GetChildren<ZebraInstance>());
		var choice = game.Find<PonySelectionUI>();
		Assert.True(choice.IsVisibleInTree());
		Assert.Equal(focus, choice.Position);
		Assert.False(game.Find<Control>("GameUI").Visible);

		// Every card pressed: five are chosen at most; the first pressed again is taken back.
		for (int i = 0; i < 6; i++) game.Do($"move {40 + 80 * i} 45\npress\nrelease");
		// Cards sit 80 px apart from x 40, so this presses card 0 again. Of the six presses, card
		// 5 was refused as a sixth choice. Taking back card 0 leaves cards 1 to 4, in the order
		// pressed.
		game.Do("move 40 45\npress\nrelease");
		var chosen = PonySelectionData.Instance.SelectedPonies;
		Assert.Equal(new[] { "MissilePony", "MeleePony", "ExplosivePony", "SquashPony" }.Select(Data.Pony), chosen.Select(p => p.ResourcePath));
		var cards = choice.GetChildren<PlacePonyCardUI>();
		// Card 0 was taken back, so it shows untinted white, while a chosen card is tinted.
		Assert.Equal(new Color(1, 1, 1), cards[0].Modulate);
		Assert.NotEqual(new Color(1, 1, 1), cards[1].Modulate);

		game.Do("click Submit\nwait 5");
		Assert.Equal(Vector2.Zero, game.Find<Camera2D>().Position);
		Assert.True(game.Find<Control>("GameUI").IsVisibleInTree());
		Assert.False(choice.Visible);
		// The placement bar holds one card for each of the four chosen ponies.
		Assert.Equal(4, game.Find<PlacePonyUI>().GetChildCount());
		Assert.False(game.Find<WaveManager>().disabled);
		Assert.All(game.All<LaneProtectorPony>(), p => Assert.True(p.active));
	}

	[Fact]
	public void ACardDraggedOntoAFreeCellPlacesItsPony()
	{
		using var game = new Game();
		game.StartLevel(0);
		// The mouse stops over the cell before release so that the preview's tint can be read:
		// green for a free cell, where a busy cell shows red.
		game.Do($"move {Game.Card(0).X} {Game.Card(0).Y}\npress\nwait 0.1\nmove {Game.Cell(2, 1).X} {Game.Cell(2, 1).Y}\nwait 0.1");
		Assert.Equal(new Color(0.5f, 1, 0.5f, 0.7f), game.Find<Sprite2D>("Preview").Modulate);
		game.Do("release\nwait 0.1");

		var pony = Assert.Single(game.All<LovePony>());
		Assert.Equal(Game.Cell(2, 1), pony.GlobalPosition);
		Assert.Same(pony, PonySelectionData.Instance.GetInstance(Game.Cell(2, 1)));
		// The level starts with 50 love and a LovePony costs 50, so nothing is left.
		Assert.Equal(0, game.Love.totalLoveBalance);
		// The card's cooldown cover is nearly full right after placing.
		Assert.True(game.Find<ColorRect>("Cooldown").Scale.Y > 0.9f);
	}

	[Fact]
	public void TheBulldozerRemovesAPonyAndRefundsHalfItsPriceRoundedUpToFive()
	{
		using var game = new Game();
		game.StartLevel(2);
		// With the starting 50, the 25 deposited meets the MeleePony's price of 75 exactly, so the
		// balance drops to 0.
		game.Love.Deposit(25);
		game.Drag(Game.Card(0), Game.Cell(3, 2));
		Assert.Single(game.All<MeleePony>());
		Assert.Equal(0, game.Love.totalLoveBalance);

		game.Drag(Game.Bulldozer, Game.Cell(3, 2));
		Assert.Empty(game.All<MeleePony>());
		Assert.Null(PonySelectionData.Instance.GetInstance(Game.Cell(3, 2)));
		// Half of 75 is 37.5, which rounds up to the next multiple of five: 40.
		Assert.Equal(40, game.Love.totalLoveBalance);
	}

	[Fact]
	public void LoveComesFromLaneProtectorsAndLovePoniesAndIsPickedUp()
	{
		using var game = new Game();
		game.StartLevel(0, 1);
		var love = game.Love;
		var missileCard = game.Find<PlacePonyUI>().GetChild<PlacePonyCardUI>(1);
		// The missile card is disabled while the balance, still the starting 50, is below its
		// price. It becomes usable once the balance reaches 100.
		Assert.True(missileCard.Disabled);
		Assert.NotEqual(new Color(1, 1, 1), missileCard.Modulate);

		// The meter starts at 99 of 50: the first two protectors to fill it drop love.
		game.Do("wait 3.6");
		Assert.Equal(2, game.All<LoveDrop>().Count);
		Assert.Equal(19, love.loveMeter);
		// Clicking a lane protector adds 3 to the meter, taking it from 19 to 22, and restarts its
		// particles once.
		game.Do("click LaneProtector");
		Assert.Equal(22, love.loveMeter);
		Assert.Equal(1, game.Find<CpuParticles2D>().Restarts);

		game.Drag(Game.Card(0), Game.Cell(0, 0));
		game.Do("wait 0.2");
		// A LovePony drops love 30 px right of its cell. The pony took the whole 50, so picking up
		// the drop brings the balance from 0 to 25.
		var drop = game.All<LoveDrop>().Single(d => d.GlobalPosition == Game.Cell(0, 0) + new Vector2(30, 0));
		game.Do($"move {drop.GlobalPosition.X} {drop.GlobalPosition.Y}\npress\nwait 0.1\nrelease\nwait 0.1");
		Assert.False(GodotObject.IsInstanceValid(drop));
		Assert.Equal(25, love.totalLoveBalance);
		Assert.Equal("25", game.Find<Label>("LoveAmount").Text);

		// Each of the two protector drops also gives 25: 25 + 50 = 75. The 25 deposited afterwards
		// makes 100, enough for the missile card.
		game.Do("click LoveDrop\nclick LoveDrop");
		Assert.Equal(75, love.totalLoveBalance);
		game.Love.Deposit(25);
		Assert.False(missileCard.Disabled);
	}

	[Fact]
	public void WavesBringTheirZebrasAndTheProgressBarFills()
	{
		using var game = new Game();
		game.StartLevel();
		var zebras = game.Find<Node2D>("Zebras");
		// The waves began a second before the level start ended; the introduction sends a
		// zebra at 35 s and another at 50 s, and the waves follow at 65 s.
		game.Do("wait 33.9");
		// After StartLevel the wave clock stands at 1 s. Waiting 33.9 s gives 34.9 s, just before
		// the first introduction zebra. Another 0.2 s passes 35 s. A further 29.8 s reaches 64.9
		// s, with both introduction zebras out and the waves not yet begun.
		Assert.Equal(0, zebras.GetChildCount());
		game.Do("wait 0.2");
		Assert.Equal(1, zebras.GetChildCount());
		game.Do("wait 29.8");
		Assert.Equal(2, zebras.GetChildCount());
		// Column 12 only fixes x. The five rows give the Y of each lane a zebra may spawn on.
		var lanes = Enumerable.Range(0, 5).Select(row => Game.Cell(12, row).Y).ToList();

		// The small wave: two or three zebras and an explosive one over its twenty seconds. Lane
		// protectors may take some, so the zebras are gathered every second.
		var spawned = new System.Collections.Generic.HashSet<ZebraInstance>();
		// The introduction zebras are left out, so only the small wave's zebras are counted. The
		// 25 one-second waits take the clock from 64.9 s to 89.9 s, past the wave's twenty
		// seconds.
		var intro = zebras.GetChildren<ZebraInstance>();
		for (int i = 0; i < 25; i++)
		{
			game.Do("wait 1");
			spawned.UnionWith(zebras.GetChildren<ZebraInstance>().Except(intro));
		}
		// Two or three zebras plus the explosive one make 3 or 4.
		Assert.InRange(spawned.Count, 3, 4);
		Assert.Single(spawned.OfType<ExplosiveZebra>());
		Assert.All(spawned, z => Assert.Contains(z.GlobalPosition.Y, lanes));
		// After the small wave the progress bar is about half full.
		Assert.InRange(game.Find<ColorRect>("ProgressBar").Scale.X, 0.45f, 0.55f);

		// The large wave is announced and waits five seconds before its first zebra.
		game.Do("wait 0.2");
		Assert.Equal("A Dazzle Of Zebras Approaches", game.Find<Label>("AnnouncerText").Text);
		var before = zebras.GetChildren<ZebraInstance>();
		// At 4.7 s after the announcement check, the game is still inside the five-second hold,
		// with no new zebra and WaveTime still 0. Another 0.3 s passes the hold and one zebra
		// arrives.
		game.Do("wait 4.7");
		Assert.Empty(zebras.GetChildren<ZebraInstance>().Except(before));
		Assert.Equal(0, game.State.WaveTime);
		game.Do("wait 0.3");
		Assert.Single(zebras.GetChildren<ZebraInstance>().Except(before));

		// Its flag stands where the small waves before it end, and changes once it is over.
		var flag = game.Find<Control>("Flag").GetChild<TextureRect>(0);
		Assert.Equal(150, ((Control)flag.GetParent()).Position.X);
		var texture = flag.Texture;
		// Waiting 25.5 s more lets the large wave run out. Its flag then shows another texture,
		// and the state has counted two waves.
		game.Do("wait 25.5");
		Assert.NotSame(texture, flag.Texture);
		Assert.Equal(2, game.State.WaveCount);
	}

	[Fact]
	public void EveryPonyKindDealsWithTheZebrasOfItsLane()
	{
		using var game = new Game();
		// Choosing cards 1 to 5 fills the bar, in order, with MissilePony, MeleePony,
		// ExplosivePony, SquashPony and ProtectionPony, as the asserts below bear out.
		game.StartLevel(1, 2, 3, 4, 5);
		game.Love.Deposit(1000);
		// Until every card is off its cooldown.
		game.Do("wait 11");
		// Each pony goes in the row of one zebra: the missile pony in row 0, the melee pony in row
		// 1, the squash pony in row 3, and the wall in row 4 at column 5. The explosive pony goes
		// in row 2 and is placed last, right beside its zebra at column 8.
		game.Drag(Game.Card(0), Game.Cell(1, 0));
		game.Drag(Game.Card(1), Game.Cell(1, 1));
		game.Drag(Game.Card(3), Game.Cell(1, 3));
		game.Drag(Game.Card(4), Game.Cell(5, 4));
		var shot = game.Zebra(Scenes.Zebra, Game.Cell(6, 0));
		var kicked = game.Zebra(Scenes.Zebra, Game.Cell(3, 1));
		var squashed = game.Zebra(Scenes.Zebra, Game.Cell(4, 3));
		var eating = game.Zebra(Scenes.Zebra, Game.Cell(7, 4));
		var blown = game.Zebra(Scenes.Zebra, Game.Cell(8, 2));
		game.Drag(Game.Card(2), Game.Cell(7, 2));

		// The kick is tried every frame until a zebra is in reach (1.7 s), then lands 1.2 s later.
		game.Do("wait 2.3");
		// The kick lands at 1.7 + 1.2 = 2.9 s, so at 2.3 s the kicked zebra still stands and at
		// 3.0 s it is gone. By then the explosive pony has taken its zebra and is gone itself.
		Assert.True(GodotObject.IsInstanceValid(kicked));
		Assert.False(GodotObject.IsInstanceValid(blown));
		game.Do("wait 0.7");
		Assert.False(GodotObject.IsInstanceValid(kicked));
		// Zebras start with 5 health, so a value below 5 shows the row 0 zebra has been hit.
		Assert.True(shot.Health < 5);
		Assert.Empty(game.All<ExplosivePony>());

		game.Do("wait 3");
		// By 6 s the squash pony has crushed its zebra and is gone itself.
		Assert.False(GodotObject.IsInstanceValid(squashed));
		Assert.Empty(game.All<SquashPony>());

		game.Do("wait 2");
		var wall = game.Find<ProtectionPony>();
		// The position is taken at 8 s and checked a second later. The zebra stays at the wall and
		// eats it below 60 health.
		var stoppedAt = eating.Position;
		game.Do("wait 1");
		Assert.Equal(stoppedAt, eating.Position);
		Assert.True(wall.Health < 60);

		game.Do("wait 5");
		// By 14 s the missile pony has worn down the row 0 zebra and still stands.
		Assert.False(GodotObject.IsInstanceValid(shot));
		Assert.Single(game.All<MissilePony>());
	}

	[Fact]
	public void ZebrasBlowUpAndSetOffLaneProtectorsAndRunningPoniesKillThem()
	{
		using var game = new Game();
		var selection = GD.Load<PonySelectionData>(Data.PonySelection);
		// Adding KillOnTouchPony to the unlocked list before the level opens gives the choice a
		// seventh card, at place 6.
		selection.unlockedPonies.Add(GD.Load<PonyData>(Data.Pony("KillOnTouchPony")));
		// Cards join the bar in the order pressed, so its first card is the KillOnTouchPony and
		// its second the LovePony, as the asserts below show.
		game.StartLevel(6, 0);
		game.Love.Deposit(100);
		game.Do("wait 5");
		game.Drag(Game.Card(0), Game.Cell(0, 0));
		game.Drag(Game.Card(1), Game.Cell(1, 1));
		var touched = game.Zebra(Scenes.Zebra, Game.Cell(5, 0));
		var bomber = game.Zebra(Scenes.ExplosiveZebra, Game.Cell(3, 1));
		var first = game.Zebra(Scenes.Zebra, Game.Cell(0, 3));
		var second = game.Zebra(Scenes.Zebra, Game.Cell(4, 3));
		// The test takes the fourth lane protector found as the one in row 3, the row of the
		// zebras first and second.
		var protector = game.All<LaneProtectorPony>()[3];

		game.Do("wait 3");
		Assert.False(GodotObject.IsInstanceValid(first));
		// A zebra at column 0 sets off its row's lane protector, which the state counts as one
		// use.
		Assert.Equal(1, game.State.PonyProtectorUsed);
		game.Do("wait 2.5");
		Assert.False(GodotObject.IsInstanceValid(touched));
		Assert.Single(game.All<KillOnTouchPony>());

		game.Do("wait 2.5");
		Assert.False(GodotObject.IsInstanceValid(second));
		// The protector runs on to the right past x 500, taking the second zebra too.
		Assert.True(protector.Position.X > 500);
		Assert.False(GodotObject.IsInstanceValid(bomber));
		// The bomber blew up beside the LovePony and took it along.
		Assert.Empty(game.All<LovePony>());
	}

	[Fact]
	public void AZebraPastTheLeftEdgeEndsTheGameWhichRestartsOrGoesToTheMenu()
	{
		using var game = new Game();
		game.StartLevel();
		game.Zebra(Scenes.Zebra, new Vector2(10, 150));
		// A zebra put at x 10, left of column 0 at x 200, ends the game within a second, and the
		// panel has grown to full size.
		game.Do("wait 1");
		Assert.True(game.Find<GameOverUI>().Visible);
		Assert.Equal(Vector2.One, game.Find<Control>("GameOverPanel").Scale);

		// Retry clears the static game-over flag and starts the level again, so its label shows
		// anew.
		game.Do("click Retry\nwait 0.1");
		Assert.False(game.Find<GameOverUI>().Visible);
		Assert.False(LevelState.GameOver);
		Assert.True(game.Find<Label>("LevelLabel").Visible);

		game.Do("wait 12");
		game.Zebra(Scenes.Zebra, new Vector2(10, 150));
		game.Do("wait 1\nclick GameOverMainMenu");
		Assert.IsType<MainMenuUI>(game.Tree.CurrentScene);
	}

	[Fact]
	public void WinningShowsTheUnlocksAndTheLastLevelWinsTheGame()
	{
		using var game = new Game();
		var selection = GD.Load<PonySelectionData>(Data.PonySelection);
		var unlock = GD.Load<PonyData>(Data.Pony("KillOnTouchPony"));
		game.StartLevel();
		WinWhileDefendersKillEveryZebra(game);
		Assert.Equal("LEVEL WON", game.Find<Label>("WonText").Text);
		// The first unlock slot shows KillOnTouchPony's image, and the pony has joined the
		// unlocked list.
		Assert.Same(unlock.UiImage, game.Find<TextureRect>("Unlock1").Texture);
		Assert.Contains(unlock, selection.unlockedPonies);

		game.Do("click NextLevel\nwait 2.1");
		Assert.Equal("Level: Orchard\nA dazzle in the apple trees", game.Find<Label>("LevelLabel").Text);
		game.Do("wait 5.4");
		// The choice now has seven cards, with the unlocked pony added.
		Assert.Equal(7, game.Find<PonySelectionUI>().GetChildren<PlacePonyCardUI>().Count);
		game.Do("click Submit\nwait 5");
		WinWhileDefendersKillEveryZebra(game);
		// On the last level the win text changes, and neither the next-level button nor the
		// unlocks show.
		Assert.Equal("GAME WON", game.Find<Label>("WonText").Text);
		Assert.False(game.Find<Button>("NextLevel").Visible);
		Assert.False(game.Find<Control>("Unlocks").Visible);
	}

	/// <summary>
	/// Advances one second at a time, killing each zebra that is not disabled, until the win screen
	/// shows. After 200 rounds the final assert fails instead of the loop going on.
	/// </summary>
	private static void WinWhileDefendersKillEveryZebra(Game game)
	{
		for (int i = 0; i < 200 && !game.Find<GameWonUI>().Visible; i++)
		{
			Assert.False(game.Find<GameWonUI>().Visible);
			game.Do("wait 1");
			foreach (var zebra in game.All<ZebraInstance>().Where(z => !z.disabled)) zebra.Death();
		}
		Assert.True(game.Find<GameWonUI>().Visible);
	}

	[Fact]
	public void EscapeOrEnterPausesTimeAndMusicAndThePauseMenuWorks()
	{
		using (var game = new Game())
		{
			game.StartLevel();
			var music = game.Find<AudioStreamPlayer>("Music");
			// Escape pauses the game: the menu shows, the time scale is 0 and the music stops. The
			// placement time and the music position are kept so the test can check that a paused
			// second changes neither.
			game.Do("key Escape\nwait 0.1\nkeyup Escape");
			Assert.True(game.Find<PauseMenu>().Visible);
			Assert.Equal(0, Engine.TimeScale);
			Assert.False(music.Playing);
			float time = PonySelectionData.Instance.ScaledPlacementTime, at = music.GetPlaybackPosition();
			game.Do("wait 1");
			Assert.Equal(time, PonySelectionData.Instance.ScaledPlacementTime);

			// Enter unpauses the game: the time scale is back at 1, and the music plays on from
			// past where it stopped.
			game.Do("key Enter\nwait 0.1\nkeyup Enter\nwait 0.1");
			Assert.False(game.Find<PauseMenu>().Visible);
			Assert.Equal(1, Engine.TimeScale);
			Assert.True(music.Playing && music.GetPlaybackPosition() > at);

			game.Do("key Escape\nwait 0.1\nkeyup Escape\nclick Resume");
			Assert.False(game.Find<PauseMenu>().Visible);
			// Restart builds the level anew, with a new music player, and the time scale back at
			// 1.
			game.Do("key Escape\nwait 0.1\nkeyup Escape\nclick Restart");
			Assert.NotSame(music, game.Find<AudioStreamPlayer>("Music"));
			Assert.Equal(1, Engine.TimeScale);
			game.Do("key Escape\nwait 0.1\nkeyup Escape\nclick PauseMainMenu");
			Assert.IsType<MainMenuUI>(game.Tree.CurrentScene);
			// The pause menu's quit also ends the run from within the level.
			game.Do("click Start\nwait 2.1\nkey Escape\nwait 0.1\nkeyup Escape\nclick PauseQuit");
			Assert.True(game.Tree.HasQuit);
		}
		using (var game = new Game())
		{
			// Holding Shift while pressing Escape ends the run, with no pause menu click.
			game.Do("click Start\nwait 2.1\nkey Shift\nkey Escape\nwait 0.1");
			Assert.True(game.Tree.HasQuit);
		}
	}
}

static class NodeExtensions
{
	/// <summary>
	/// Returns only direct children, in child order, unlike Game.All, which walks the whole tree.
	/// </summary>
	public static System.Collections.Generic.List<T> GetChildren<T>(this Node node) =>
		Enumerable.Range(0, node.GetChildCount()).Select(i => node.GetChild(i)).OfType<T>().ToList();
}
