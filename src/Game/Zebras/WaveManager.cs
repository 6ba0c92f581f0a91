using System.Collections.Generic;
using System.Linq;
using Godot;
using Quavelia.PoniesVsZebras.Game.Zebras.Data;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;
using Quavelia.PoniesVsZebras.Game.Grid;

namespace Quavelia.PoniesVsZebras.Game.Zebras
{
	/// <summary>
	/// The Wavemanager is responsible for spawning the zebras in the correct amounts at the correct time
	/// </summary>
	public partial class WaveManager : Node
	{
		/// <summary>
		/// The <see cref="Grid2D"/> that the game board consists of
		/// </summary>
		[Export] public Grid2D grid;

		/// <summary>
		/// The <see cref="PonySelectionData"/> that defines owned ponies
		/// </summary>
		[Export] public PonySelectionData selectionData;

		/// <summary>
		/// The <see cref="LevelState"/> that defines the current level/wave combination
		/// </summary>
		[Export] public LevelState levelState;

		/// <summary>
		/// Reference to every pony's Love to start and stop Love generation when spawning new ponies or the game ended
		/// </summary>
		[Export] public Love love;

		/// <summary>
		/// Parent node to spawn the zebras on
		/// </summary>
		[Export] public Node zebraParent;

		/// <summary>
		/// The default zebra to spawn when an introduction is shown
		/// </summary>
		[Export] public ZebraData defaultZebra;

		/// <summary>
		/// How many seconds until the wavemanager starts
		/// </summary>
		[Export] public float secondsBeforeStart;

		/// <summary>
		/// How many seconds within the first round for the first zebra to spawn
		/// </summary>
		[Export] public float secondsBeforeFirstZebra;

		/// <summary>
		/// In which column of the grid the zebras spawn
		/// </summary>
		[Export] public int startLane = 12;

		/// <summary>
		/// How many seconds should be waited before starting spawining zebras in when a large wave came in
		/// </summary>
		[Export] public int timeBeforeLargeWave = 5;

		/// <summary>
		/// Should the introduction be skipped
		/// </summary>
		[Export] public bool noIntroduction = false;

		/// <summary>
		/// Event raised whenever a new wave starts
		/// </summary>
		public static StartNewWave WaveStarted;

		/// <summary>
		/// if the wave manager is disabled. Default is true, manually set to false once the level begins
		/// </summary>
		public bool disabled = true;

		/// <summary>
		/// if waves are done but zebras are still alive
		/// </summary>
		public bool wavesDone = false;

		private float currentTime = 0;
		private float timeTillNextWave = 0;

		private WaveDefinition currentWave;
		private Godot.Collections.Dictionary<ZebraData, int> currentSpawns;
		private float timeBetweenSpawn = 0;
		private int totalZebras = 0;
		private int zebrasSpawnedInWave = 0;
		private float spawnTimer = 0;
		private bool introductionDone = false;

		private float waitTimeLargeWave = 0;

		public override void _Ready()
		{
			levelState.ResetLevelState();
		}

		public override void _Process(double delta)
		{
			// if the wavemanager is disabled
			if(disabled) return;

			// if the waves are done..only check if zebras are still alive
			if(wavesDone)
			{
				CheckIfLevelDone();
				return;
			}

			// if the current wave is large, and we shouldnt go to the next wave yet
			if(waitTimeLargeWave > 0)
			{
				// Returning here also stops wave time, so a large wave's duration only counts
				// after the pause.
				waitTimeLargeWave -= (float)delta;
				return;
			}

			
			if(currentWave == null)
			{
				GetNextWave(true);
				if(!noIntroduction) Introduction();
			}

			// While the introduction runs, neither wave time nor spawning advances.
			if(!introductionDone && !noIntroduction) return;

			// increment our timer
			levelState.WaveTime += (float)delta;
			levelState.TotalTime += (float)delta;
			timeTillNextWave = currentWave.Duration - levelState.WaveTime;

			// spawn each tick
			spawnTimer -= (float)delta;
			if(spawnTimer < 0)
			{
				// Adding rather than assigning keeps any overshoot, so spacing does not drift with
				// frame length. spawnTimer starts at 0, so the first zebra of a wave comes on the
				// first tick.
				spawnTimer += timeBetweenSpawn;
				SpawnZebra();
			}

			// check if wave has ended
			if(timeTillNextWave + currentWave.GoToNextWhenSeconds < 0)
			{
				GetNextWave(false);
			}
		}

		private void Introduction()
		{
			var introTween = CreateTween();
			// Introduction schedule: 35 seconds, a zebra, 15 seconds, a zebra, 15 seconds, then
			// waves begin. These zebras bypass the wave counts.
			introTween.TweenInterval(35);
			// first zebra
			introTween.TweenCallback(Callable.From(() => SpawnZebra(defaultZebra, true)));
			introTween.TweenInterval(15);
			introTween.TweenCallback(Callable.From(() => SpawnZebra(defaultZebra, true)));
			introTween.TweenInterval(15);
			introTween.TweenCallback(Callable.From(() => introductionDone = true));
		}

		private void CheckIfLevelDone()
		{
			// if we have no zebras left alive on the playground
			if(zebraParent.GetChildCount() == 0)
			{
				GD.Print("Finished Level");

				disabled = true;

				for (int i = 0; i < levelState.CurrentLevel.UnlocksOnWin.Length; i++)
				{
					// Ponies already unlocked are skipped so the list holds no duplicates.
					if(!selectionData.UnlockedPony(levelState.CurrentLevel.UnlocksOnWin[i]))
						selectionData.unlockedPonies.Add(levelState.CurrentLevel.UnlocksOnWin[i]);
				}

				LevelState.GameWinEvent?.Invoke();
			}
		}

		private void GetNextWave(bool first)
		{
			GD.Print("Next Wave");

			// The first call only resets total time; later calls move WaveCount on before the wave
			// is fetched.
			if(first) levelState.TotalTime = 0; else levelState.WaveCount++;

			currentWave = levelState.GetWave();

			// if currentWave is null, we won and all zebras are defeated
			if(currentWave is null)
			{
				// Waves are done but the level is only won once the remaining zebras are gone.
				wavesDone = true;
				return;
			}

			// reset timer for correct time calc
			levelState.WaveTime = 0;
			zebrasSpawnedInWave = 0;

			currentSpawns = currentWave.GetZebraCount(out totalZebras);
			// Spreads the wave's zebras evenly over its duration, e.g. 60 seconds and 12 zebras
			// gives one every 5 seconds.
			timeBetweenSpawn = (float)currentWave.Duration / totalZebras;
			spawnTimer = 0;

			if(currentWave.LargeWave) waitTimeLargeWave = timeBeforeLargeWave;

			// send event that new wave is here!
			WaveStarted?.Invoke(currentWave);
		}

		private void SpawnZebra(ZebraData data, bool bypassWave = false)
		{
			// remove our zebra from our current spawnlist if necessary
			if(!bypassWave)
			{
				// Counts are lowered and emptied types removed so the proportional pick only sees
				// what is left and the remaining total stays equal to the sum of counts.
				currentSpawns[data]--;
				
				zebrasSpawnedInWave++;

				// if we dont need more of that kind of zebras, remove it
				if(!(currentSpawns[data] > 0)) currentSpawns.Remove(data);
			}

			var zebra = ResourceLoader.Load<PackedScene>(data.Prefab.ResourcePath).Instantiate<ZebraInstance>();
			zebraParent.AddChild(zebra);
			// RandiRange is inclusive, so lanes span 0 to Tiles.Y-1. Using the lane as ZIndex
			// draws lower lanes over higher ones.
			var lane = new RandomNumberGenerator().RandiRange(0, grid.Tiles.Y-1);
			zebra.ZIndex = lane;
			zebra.GlobalPosition = grid.GetMiddle(new Vector2I(startLane, lane));
		}

		private void SpawnZebra()
		{
			// get random zebra
			var data = GetProportionalZebra();
			
			// if choosing zebra goes wrong, return
			if(data == null) return;

			SpawnZebra(data);
		}

		private ZebraData GetProportionalZebra()
		{
			// if the current wave is only the last zebra, return default (prevent errors)
			if(totalZebras -zebrasSpawnedInWave -1 < 0) return null;

			// Each type is chosen in proportion to its remaining count: rng falls in
			// 0..remaining-1 and each type's count is subtracted in turn. With 3 of A and 1 of B
			// left, rng 0-2 picks A and 3 picks B.
			var rng = new RandomNumberGenerator().RandiRange(0, totalZebras - zebrasSpawnedInWave - 1);
			
			foreach(var zebra in currentSpawns)
			{
				rng -= zebra.Value;
				if(rng < 0) return zebra.Key;
			}
			return null;
		}

		public delegate void StartNewWave(WaveDefinition wave);
	}
}
