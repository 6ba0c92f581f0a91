/*
 * Holds the progress of one level run as a Godot resource: the active level, the wave counter, the
 * wave and total timers, and per-lane enemy data. GetWave uses the wave counter to pick from the
 * current level's wave array. NextLevel and ResetLevelState both reselect currentLevel from the
 * levels array through levelIndex, so levelIndex has to stay inside that array. The win and lose
 * flags and events are static, so every instance shares them, and ResetLevelState clears the
 * flags.
 */
using Quavelia.PoniesVsZebras.Game.Zebras;
using Godot;
using System.Collections.Generic;

namespace Quavelia.PoniesVsZebras.Game
{

    [GlobalClass]
    public partial class LevelState : Resource
    {

        [Export]

        private Level currentLevel;
        public Level CurrentLevel
        {
            get => currentLevel;
            set => currentLevel = value;
        }

        [Export]

        private int waveCount;
        public int WaveCount
        {
            get => waveCount;
            set => waveCount = value;
        }

        ///<summary> The time since the current wave has begun</summary>
        [Export]

        private float waveTime;

        public float WaveTime
        {
            get => waveTime;
            set => waveTime = value;
        }

        [Export]

        ///<summary> The time since the level has begun</summary>
        private float totalTime;

        public float TotalTime
        {
            get => totalTime;
            set => totalTime = value;
        }

        /// <summary>
        /// The current index of the level in the list of levels "levels" where the CurrentLevel is referenced in
        /// </summary>
        [Export]
        private int levelIndex;

        [Export]

        private int ponyProtectorUsed;
        public int PonyProtectorUsed
        {
            get => ponyProtectorUsed;
            set => ponyProtectorUsed = value;
        }

        [Export]

        private int[] enemiesPerLane;
        public int[] EnemiesCountPerLane
        {
            get => enemiesPerLane;
            set => enemiesPerLane = value;
        }

        /// <summary>
        /// Runtime lists of zebra instances, one per lane; unlike the per-lane counts above, this
        /// field is not exported, so it is not stored with the resource.
        /// </summary>
        public List<ZebraInstance>[] enemiesInLane;

        public WaveDefinition GetWave()
        {
            // Returns null once every wave has been used; with three waves, WaveCount 3 gives null
            // rather than an out-of-range index.
            if (WaveCount >= CurrentLevel.Waves.Length) return null;

            return CurrentLevel.Waves[waveCount];
        }

        [Export]

        private Level[] levels;

        public bool NextLevel()
        {
            // Stops at the final entry so levelIndex never passes the end of levels; the caller
            // gets false and currentLevel stays unchanged.
            if (IsLastLevel()) return false;

            levelIndex++;
            currentLevel = levels[levelIndex];

            return true;
        }

        public bool IsLastLevel()
        {
            // True only when levelIndex points at the last element; with three levels, that is
            // index 2.
            return levelIndex == levels.Length - 1;
        }

        public delegate void GameStateEvent();

        public static GameStateEvent GameLoseEvent;
        public static GameStateEvent GameWinEvent;

        public static bool GameOver = false;
        public static bool GameWon = false;

        public void ResetLevelState()
        {
            // Reapplies the level at levelIndex without moving the index, so a retry replays the
            // same level; ponyProtectorUsed and the lane data are left as they are.
            currentLevel = levels[levelIndex];
            waveCount = 0;
            waveTime = 0;
            totalTime = 0;

            GameOver = false;
            GameWon = false;


        }

    }
}
