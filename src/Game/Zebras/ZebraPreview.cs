/*
 * Tallies each zebra type's minimum spawn count across all waves of the current level. It then
 * places disabled zebras at Poisson-disk sample points as a static preview, with each type's share
 * proportional to its tally.
 */
using Godot;
using System.Collections.Generic;
using Quavelia.PoniesVsZebras.Tools;
using Quavelia.PoniesVsZebras.Game.Zebras.Data;

namespace Quavelia.PoniesVsZebras.Game.Zebras
{
	public partial class ZebraPreview : Node2D
	{
		[Export] private LevelState levelState;
		[Export] private Node2D spawnPos;

		public override void _Ready()
		{
			Dictionary<ZebraData, int> zebras = new Dictionary<ZebraData, int>();
			Level level = levelState.CurrentLevel;
			int total = 0;
			for (int i = 0; i < level.Waves.Length; i++)
			{
				for (int j = 0; j < level.Waves[i].Spawns.Length; j++)
				{
					ZebraSpawnData spawn = level.Waves[i].Spawns[j];
					// A missing key leaves zAmount at 0, so adding the key first keeps the indexer
					// assignment valid.
					if (zebras.TryGetValue(spawn.Zebra, out int zAmount) == false)
						zebras.Add(spawn.Zebra, 0);
					zAmount += spawn.AmountInWaveMin;
					zebras[spawn.Zebra] = zAmount;
					total += spawn.AmountInWaveMin;
				}
			}
			poisson.minDistance = 0.5f;
			poisson.sampleRetries = 100;
			poisson.dimensions = spread;
			List<Vector2> vertices = poisson.SampleRegion();

			int index = 0;
			foreach (var zebra in zebras)
			{
				// Rounding up each share of ten: tallies 1 and 2 of 3 give 4 and 7, so eleven
				// zebras appear.
				int amount = Mathf.CeilToInt((float)zebra.Value / total * 10);
				for (int i = 0; i < amount; i++)
				{
					var zebraInstance = ResourceLoader.Load<PackedScene>(zebra.Key.Prefab.ResourcePath).Instantiate<ZebraInstance>();
					AddChild(zebraInstance);
					zebraInstance.disabled = true;
					zebraInstance.Position = (vertices[index] - spread / 2) * 100;
					index++;
				}
			}
		}

		private Poisson poisson = new Poisson();
		private Vector2 spread = new Vector2(1.5f, 3);
	}
}
