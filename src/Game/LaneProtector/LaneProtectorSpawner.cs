/*
 * Places one randomly chosen pony scene per grid row, just left of the first column, and gives
 * each pony a reference to this spawner. EnableLaneProtectors later switches every child pony
 * active. _Ready also sets custom cursors and starts one polyphonic player on which PlayClip
 * layers random clips.
 */
using Quavelia.PoniesVsZebras.Game.Grid;
using Godot;

namespace Quavelia.PoniesVsZebras.Game.LaneProtector
{
	public partial class LaneProtectorSpawner : Node2D
	{
		[Export] private LevelState levelState;
		[Export] public PackedScene[] ponies;
		[Export] public Grid2D grid;
		[Export] public Texture2D petHandCursor;
		[Export] public Texture2D pointHandCursor;
		[Export] public AudioStream[] clips;
		[Export] public AudioStreamPlayer2D audio;

		public override void _Ready()
		{
			// A polyphonic stream lets up to 32 clips overlap. The player must already be playing
			// before PlayClip can fetch its playback.
			AudioStreamPolyphonic polyphonic = new AudioStreamPolyphonic
			{
				Polyphony = 32
			};
			audio.Stream = polyphonic;
			audio.Play();

			// Resets the shared used-protector count to zero for this level.
			levelState.PonyProtectorUsed = 0;

			SpawnPonies();

			Input.SetCustomMouseCursor(petHandCursor, Input.CursorShape.PointingHand);
			// The hotspot (28, 4) marks the click point within the arrow image.
			Input.SetCustomMouseCursor(pointHandCursor, Input.CursorShape.Arrow, new Vector2(28, 4));
		}

		private void SpawnPonies()
		{
			for (int i = 0; i < grid.Tiles.Y; i++)
			{
				RandomNumberGenerator random = new RandomNumberGenerator();
				// Column -1 is one tile left of the grid, and 30 more pixels shift the pony
				// further left.
				Vector2 position = grid.GetMiddle(new Vector2I(-1, i)) - new Vector2(30, 0);
				LaneProtectorPony pony =
					ResourceLoader.Load<PackedScene>(ponies[random.RandiRange(0, ponies.Length - 1)].ResourcePath, null,
						ResourceLoader.CacheMode.Reuse).Instantiate<LaneProtectorPony>();
				pony.spawner = this;
				AddChild(pony);
				pony.GlobalPosition = position;
			}
		}

		public void EnableLaneProtectors()
		{
			// Every child is cast to LaneProtectorPony, so only ponies should be added under this
			// node.
			for (int i = 0; i < GetChildCount(); i++) GetChild<LaneProtectorPony>(i).active = true;
		}

		public void PlayClip()
		{
			RandomNumberGenerator random = new RandomNumberGenerator();
			AudioStreamPlaybackPolyphonic playback = audio.GetStreamPlayback() as AudioStreamPlaybackPolyphonic;
			// RandiRange is inclusive at both ends, so any clip can be picked.
			int index = random.RandiRange(0, clips.Length - 1);
			playback.PlayStream(clips[index]);
		}
	}
}
