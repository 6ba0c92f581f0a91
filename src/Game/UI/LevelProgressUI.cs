using Quavelia.PoniesVsZebras.Game.Zebras;
using Godot;

namespace Quavelia.PoniesVsZebras.Game.UI;

public partial class LevelProgressUI : Node {
	[Export] private PackedScene flagPrefab;
	[Export] private LevelState state;
	
	[Export] private Control progressBar;
	[Export] private Control flagParent;
	[Export] private Texture2D victoryFlag;
	
	private float totalLevelTime;
	private float lastTime;

	private WaveDefinition prevSmallWave;
	private WaveDefinition prevWave;
	private float prevWaveTotalTime;
	private int largeWaveCount;

	/// <summary>
	/// Totals only small waves, since large waves add nothing to the bar; flags and fill are both
	/// fractions of this sum.
	/// </summary>
	public override void _Ready() {
		// Determine the total time of the entire level
		totalLevelTime = 0;
		for (int i = 0; i < state.CurrentLevel.Waves.Length; i++) {
			if (state.CurrentLevel.Waves[i].LargeWave == false) {
				totalLevelTime += state.CurrentLevel.Waves[i].Duration;
				totalLevelTime += state.CurrentLevel.Waves[i].GoToNextWhenSeconds;
			}
		}

		int lastTotal = 0;
		for (int i = 0; i < state.CurrentLevel.Waves.Length; i++) {
			if (state.CurrentLevel.Waves[i].LargeWave) {
				// Flags are added in wave order, so child index N is the Nth large wave, which the
				// victory swap relies on.
				var flag = ResourceLoader.Load<PackedScene>(flagPrefab.ResourcePath).Instantiate<Control>();
				flagParent.AddChild(flag);
				// Places the flag where the preceding small waves end, e.g. small waves of 10+5
				// and 20+5 seconds with a large wave between them give 15/40, a flag at 37.5% of
				// the width.
				flag.Position = new Vector2(flagParent.Size.X * (lastTotal / totalLevelTime), 0);
				continue;
			}
			lastTotal += state.CurrentLevel.Waves[i].Duration;
			lastTotal += state.CurrentLevel.Waves[i].GoToNextWhenSeconds;
		}
	}

	public override void _Process(double delta) {
		// If the waves are still in progress
		if (state.WaveCount < state.CurrentLevel.Waves.Length) {
			// Determine the time spent on the current wave
			var currentWave = state.CurrentLevel.Waves[state.WaveCount];

			// If the wave has changed since last frame (just started a new wave)
			if (prevWave != null && prevWave != currentWave && prevWave.LargeWave) {
				// Assumes flagParent holds only the flags and that each flag's first child is a
				// TextureRect.
				var child = flagParent.GetChild(largeWaveCount);
				var textrect = child.GetChild<TextureRect>(0);
				textrect.Texture = victoryFlag;
				largeWaveCount++;
			}
			
			// If it is a small wave (large waves do not contribute to level completion)
			if (currentWave.LargeWave == false) {
				// If the wave has changed since last frame (just started a new wave)
				if (prevSmallWave != null && prevSmallWave != currentWave) {
					// Banks the finished small wave's share so the fill never drops back when a
					// new wave starts at zero.
					lastTime += (prevSmallWave.Duration + prevSmallWave.GoToNextWhenSeconds) / totalLevelTime;
				}

				// Determine the total time of this wave
				var totalWaveTime = currentWave.Duration + currentWave.GoToNextWhenSeconds;
				// Determine how much (as a percentage) does this wave take of the whole level
				float waveTime = totalWaveTime / totalLevelTime;
				// Determine the progress through the current wave in seconds - remapped 0-1
				float progress = state.WaveTime / totalWaveTime;
				// Determine how far through the current wave the player has progressed (0-1)
				waveTime *= progress;
				
				// Set the scale of the progress bar
				// - totalTime: how much of the level has been passed before this wave
				// - plus: how far through the current wave the player has progressed
				progressBar.Scale = new Vector2(lastTime + waveTime, 1);

				prevWaveTotalTime = waveTime;
				
				// Save the current progress for next finding how much progress is made by previous waves
				prevSmallWave = currentWave;
			}

			// Save the current progress for next finding how much progress is made by previous waves
			prevWave = currentWave;
		}
	}
}
