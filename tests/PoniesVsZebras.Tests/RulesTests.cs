/*
 * Checks the rules underneath the game. Love, PonySelectionData and LevelState are built and
 * driven directly, while placement refusals, wave spending and missile piercing are played through
 * a Game. Private fields are set by name with Set where no member reaches them.
 */
using System.Linq;
using Godot;
using Quavelia.PoniesVsZebras.Game;
using Quavelia.PoniesVsZebras.Game.Grid;
using Quavelia.PoniesVsZebras.Game.Ponies;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;
using Quavelia.PoniesVsZebras.Game.UI;
using Quavelia.PoniesVsZebras.Game.Zebras;
using Quavelia.PoniesVsZebras.Game.Zebras.Data;
using Quavelia.PoniesVsZebras.Start;
using Xunit;

namespace Quavelia.PoniesVsZebras.Tests;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RulesTests
{
	[Fact]
	public void LoveRefusesOverdraftsAndCarriesTheMeterOver()
	{
		// Reset gives a balance of 50, since a withdrawal of 51 is refused and one of 50 is
		// accepted, and it gives a meter of 99.
		var love = new Love { maxLoveMeter = 120 };
		love.Reset();
		var changes = new System.Collections.Generic.List<int>();
		love.BalanceChangeEvent += changes.Add;
		Assert.False(love.Withdraw(51));
		// A withdrawal of zero is refused as well.
		Assert.False(love.Withdraw(0));
		Assert.True(love.Withdraw(50));
		// A negative deposit is ignored: only -50 and 30 reach the event, and the balance ends at
		// 0 + 30.
		love.Deposit(-5);
		love.Deposit(30);
		Assert.Equal(30, love.totalLoveBalance);
		Assert.Equal(new[] { -50, 30 }, changes);

		// The meter goes to 99 + 31 = 130, which passes 120, and the overflow carries over: 130 −
		// 120 = 10.
		Assert.True(love.IncrementLoveMeter(31));
		Assert.Equal(10, love.loveMeter);
		// 10 + 100 = 110 stays below 120.
		Assert.False(love.IncrementLoveMeter(100));
		// 110 + 300 = 410, and only one maximum is taken off, leaving 290.
		Assert.True(love.IncrementLoveMeter(300));
		Assert.Equal(290, love.loveMeter);
	}

	[Fact]
	public void PlacementRefusesBusyOrOutsideCellsDearOrCoolingCardsAndCancels()
	{
		using var game = new Game();
		game.StartLevel(0, 1);
		// Card 1, the missile pony, costs more than the starting 50, so nothing is placed.
		game.Drag(Game.Card(1), Game.Cell(3, 0));
		Assert.Empty(game.All<PonyInstance>());

		// The LovePony takes the whole 50. After the deposit, card 0 is refused at once because of
		// its cooldown.
		game.Drag(Game.Card(0), Game.Cell(0, 0));
		game.Love.Deposit(100);
		game.Drag(Game.Card(0), Game.Cell(1, 0));
		Assert.Single(game.All<PonyInstance>());

		// After 5 s the cooldown is over. A drag onto the busy cell shows a red preview and places
		// nothing.
		game.Do("wait 5");
		game.Do($"move 50 50\npress\nwait 0.1\nmove {Game.Cell(0, 0).X} {Game.Cell(0, 0).Y}\nwait 0.1");
		Assert.Equal(new Color(1, 0.3f, 0.3f, 0.7f), game.Find<Sprite2D>("Preview").Modulate);
		game.Do("release\nwait 0.1");
		// Dropping at y 620, below the grid, places nothing. Escape, and then a right click, each
		// cancel a drag in flight.
		game.Drag(Game.Card(0), new Vector2(100, 620));
		game.Do("move 50 50\npress\nwait 0.1\nmove 400 150\nkey Escape\nwait 0.1\nkeyup Escape\nkey Escape\nwait 0.1\nkeyup Escape\nrelease\nwait 0.1");
		game.Do("move 50 50\npress\nwait 0.1\nmove 400 150\npress right\nwait 0.1\nrelease right\nrelease\nwait 0.1");
		Assert.Single(game.All<PonyInstance>());
		// None of the refused or cancelled drags took love.
		Assert.Equal(100, game.Love.totalLoveBalance);

		game.Drag(Game.Card(0), Game.Cell(2, 0));
		Assert.Equal(2, game.All<PonyInstance>().Count);
		// A free cell works: the second LovePony costs 50 of the 100.
		Assert.Equal(50, game.Love.totalLoveBalance);
	}

	[Fact]
	public void PonySelectionDataKeepsOnlyCellsOfItsGrid()
	{
		var data = new PonySelectionData();
		var pony = new LovePony();
		// Before InitWithGrid, every position is refused.
		Assert.False(data.SetInstance(pony, Vector2.Zero));
		Assert.Null(data.GetInstance(Vector2.Zero));

		// Two by two tiles of 10 px from (100, 100) cover x and y from 100 up to 120.
		data.InitWithGrid(new Grid2D { Tiles = new Vector2I(2, 2), TileSize = 10, Position = new Vector2(100, 100) });
		PonyInstance placed = null, removed = null;
		data.PlacementEvent += p => placed = p;
		data.RemovalEvent += p => removed = p;
		// x 125 lies past the grid, so no cell is set and no event is raised.
		Assert.False(data.SetInstance(pony, new Vector2(125, 105)));
		Assert.Null(data.GetInstance(new Vector2(95, 105)));
		Assert.Null(placed);

		// (115, 105) falls in cell (1, 0), as (119, 101) does.
		Assert.True(data.SetInstance(pony, new Vector2(115, 105)));
		Assert.Same(pony, placed);
		Assert.Same(pony, data.GetPonyOnPos(new Vector2(119, 101)));
		// Setting null clears the cell and raises the removal event with the pony that was there.
		Assert.True(data.SetInstance(null, new Vector2(115, 105)));
		Assert.Same(pony, removed);
		Assert.Null(data.GetInstance(new Vector2I(1, 0)));
	}

	[Fact]
	public void LevelStateStaysOnItsLastLevel()
	{
		Level first = new Level(), last = new Level();
		var state = new LevelState { CurrentLevel = first, WaveCount = 3 };
		// The list of levels is private, so it is set by name.
		state.Set("levels", new[] { first, last });
		Assert.False(state.IsLastLevel());
		Assert.True(state.NextLevel());
		// At the last level NextLevel returns false and the level stays.
		Assert.True(state.NextLevel() == false && state.IsLastLevel());
		LevelState.GameOver = true;
		// ResetLevelState keeps the current level but zeroes the wave count and clears the static
		// game-over flag.
		state.ResetLevelState();
		Assert.Same(last, state.CurrentLevel);
		Assert.Equal(0, state.WaveCount);
		Assert.False(LevelState.GameOver);
	}

	[Fact]
	public void WavesSpendExactlyTheirZebrasAndTheLevelIsWonOnlyOnceTheyAreGone()
	{
		using var game = new Game();
		// Minimum and maximum are equal, so the wave must spawn exactly 3 plain and 2 explosive
		// zebras.
		var spawns = new[] { (Data.Zebra, 3), (Data.ExplosiveZebra, 2) }.Select(s => new ZebraSpawnData
		{
			Zebra = GD.Load<ZebraData>(s.Item1), AmountInWaveMin = s.Item2, AmountInWaveMax = s.Item2,
		}).ToArray();
		// The waves are replaced before Start, so the level runs this one ten-second wave.
		game.State.CurrentLevel.Waves = new[] { new WaveDefinition { Duration = 10, GoToNextWhenSeconds = 1, Spawns = spawns } };
		game.Do("click Start\nwait 2.1");
		// This is set once the level is loaded and before Submit, so no introduction zebras join
		// the count.
		game.Find<WaveManager>().noIntroduction = true;
		game.Do("wait 5.4\nclick Submit\nwait 16");

		var zebras = game.Find<Node2D>("Zebras").GetChildren<ZebraInstance>();
		// The exact type is compared so that the explosive zebras, which are also ZebraInstance,
		// are not counted as plain ones.
		Assert.Equal(3, zebras.Count(z => z.GetType() == typeof(ZebraInstance)));
		Assert.Equal(2, zebras.OfType<ExplosiveZebra>().Count());
		Assert.True(game.Find<WaveManager>().wavesDone);
		// The waves are done, but the level is not won while their zebras live. Once all of them
		// die, one frame is enough.
		Assert.False(game.Find<GameWonUI>().Visible);

		foreach (var zebra in zebras) zebra.Death();
		game.Do("wait 0.1");
		Assert.True(game.Find<GameWonUI>().Visible);
	}

	[Fact]
	public void AMissileDamagesAsManyZebrasAsItPierces()
	{
		using var game = new Game();
		game.Do("click Start\nwait 2.1");
		var missile = GD.Load<PackedScene>("res://Prefabs/Missile.tscn").Instantiate<Projectile>();
		missile.Set("piercingValue", 2);
		game.Tree.CurrentScene.AddChild(missile);
		missile.GlobalPosition = new Vector2(800, 150);
		var zebras = new[] { 900, 1000, 1100 }.Select(x => game.Zebra(Scenes.Zebra, new Vector2(x, 150))).ToArray();
		game.Do("wait 1.5");
		// A missile with piercing 2 starts at x 800 in the lane at y 150, with zebras at 900, 1000
		// and 1100. The first two drop from 5 to 4 health, the third is untouched, and the missile
		// is gone.
		Assert.Equal(new[] { 4f, 4f, 5f }, zebras.Select(z => z.Health));
		Assert.False(GodotObject.IsInstanceValid(missile));
	}
}
