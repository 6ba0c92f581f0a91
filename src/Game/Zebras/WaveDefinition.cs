/*
 * An editor resource describing one wave: its timing values, a large-wave flag, and the zebra
 * types that may spawn, each with a minimum and maximum amount.
 */
using Godot;
using System.Collections.Generic;
using Quavelia.PoniesVsZebras.Game.Zebras.Data;

namespace Quavelia.PoniesVsZebras.Game.Zebras
{
    [GlobalClass]
    public partial class WaveDefinition : Resource
    {
        [Export] private bool largeWave;
        [Export] private int goToNextWhenSeconds;
        [Export] private int duration;
        [Export] private ZebraSpawnData[] spawns;


        public ZebraSpawnData[] Spawns { get => spawns; set => spawns = value; }

        public int GoToNextWhenSeconds { get => goToNextWhenSeconds; set => goToNextWhenSeconds = value; }
        public int Duration { get => duration; set => duration = value; }

        public bool LargeWave { get => largeWave; set => largeWave = value; }

        /// <summary>
        /// Rolls one inclusive random count for each spawn entry and maps that entry's zebra type
        /// to it. For example, a min of 2 and a max of 4 gives 2, 3 or 4. All the rolls are summed
        /// into totalZebras.
        /// </summary>
        public Godot.Collections.Dictionary<ZebraData, int> GetZebraCount(out int totalZebras)
        {
            totalZebras = 0;
            var dict = new Godot.Collections.Dictionary<ZebraData, int>();
            var rng = new RandomNumberGenerator();
            for (int i = 0; i < spawns.Length; i++)
            {
                int count = rng.RandiRange(spawns[i].AmountInWaveMin,spawns[i].AmountInWaveMax);
                // The dictionary is keyed by zebra type, so each type should appear only once in
                // spawns.
                dict.Add(spawns[i].Zebra, count);
                totalZebras += count;
            }
            return dict;
        }
    }
}
