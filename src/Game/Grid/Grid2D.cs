/*
 * Builds a Tiles.X by Tiles.Y field of tile instances when ready, and maps world positions to
 * integer cell indices and back. Cell (0,0) starts at this node's global position, and every cell
 * is a square of TileSize. Both exported setters refresh the editor warnings, and the warning
 * check first clamps negative tile counts to zero.
 */
namespace Quavelia.PoniesVsZebras.Game.Grid;

using Godot;

public partial class Grid2D : Node2D
{
	private Vector2I tiles;
	[Export]
	public Vector2I Tiles
	{
		get => tiles;
		set
		{
			tiles = value;
			UpdateConfigurationWarnings();
		}
	}
	
	private float tileSize;
	[Export]
	public float TileSize
	{
		get => tileSize;
		set
		{
			tileSize = value;
			UpdateConfigurationWarnings();
		}
	}

	[Export]
	private PackedScene gridTilePrefab;
	[Export]
	private Node tileParent;

	public override string[] _GetConfigurationWarnings()
	{
		OnValidate();
		if (tileSize < 0f)
            return new[] { $"dont do that" };
        return null;
	}

	private void OnValidate()
	{
		if (tiles.X < 0)
			tiles.X = 0;

		if (tiles.Y < 0)
			tiles.Y = 0;
	}

	public override void _Ready()
	{
		// Seed 0 makes the tint sequence, and so the look of the field, the same on every run.
		var random = new RandomNumberGenerator
		{
			Seed = 0
		};
		for (int i = 0; i < Tiles.X; i++)
		{
			for (int j = 0; j < Tiles.Y; j++)
			{


				var tile = GD.Load<PackedScene>(gridTilePrefab.ResourcePath).Instantiate<Node2D>();
				tileParent.AddChild(tile);
				tile.GlobalPosition = GetMiddle(new Vector2I(i, j));
				tile.SelfModulate = new Color(0, random.RandfRange(.8f, 1f), random.RandfRange(0, .3f), random.RandfRange(.1f, .2f));
			}

		}

	}

	public bool InBounds(Vector2 worldPos)
	{
		var index = GetIndex(worldPos);
		return InBounds(index);
	}

	public bool InBounds(Vector2I index)
	{
		return index.X >= 0 && index.X < Tiles.X && index.Y >= 0 && index.Y < Tiles.Y;
	}

	public Vector2 GetMiddle(Vector2 worldPos)
	{
		var index = GetIndex(worldPos);
		return GetMiddle(index);
	}

	public Vector2 GetMiddle(Vector2I index)
	{
		// With TileSize 64, index (2,1) gives (128,64) plus the half-cell (32,32), so (160,96)
		// past the grid origin.
		return new Vector2(index.X * tileSize, index.Y * tileSize) + Vector2.One * tileSize / 2
		+ GlobalPosition;
	}

	public bool GetIndex(Vector2 worldPos, out Vector2I index)
	{
		var rel = worldPos - GlobalPosition;

		rel /= tileSize;

		// Flooring rather than truncating sends a point just left of or above the origin to -1, so
		// InBounds rejects it instead of folding it into cell 0.
		index = new Vector2I(Mathf.FloorToInt(rel.X), Mathf.FloorToInt(rel.Y));
		return InBounds(index);
	}

	private Vector2I GetIndex(Vector2 worldPos)
	{
		var rel = worldPos - GlobalPosition;

		rel /= tileSize;

		return new Vector2I(Mathf.FloorToInt(rel.X), Mathf.FloorToInt(rel.Y));
	}

	private void OnDrawGizmos()
	{
	}

}
