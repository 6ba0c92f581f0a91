/*
 * Gives each grid row (lane) its own detection area, stacked TileSize apart, and keeps the
 * per-lane zebra lists and counts in LevelState in step as areas enter and leave.
 */
using Godot;
using System.Collections.Generic;
using Quavelia.PoniesVsZebras.Game.Zebras;

namespace Quavelia.PoniesVsZebras.Game.Grid;

public partial class GridZebraDetection : Node2D
{
	[Export]
	private PackedScene detectionArea;
	[Export]
	private Grid2D grid2D;
	[Export]
	private LevelState levelState;

	public override void _Ready()
	{
		// Both lane arrays are sized from Tiles.Y, so the grid's tile count must already be set
		// when this runs.
		levelState.EnemiesCountPerLane = new int[grid2D.Tiles.Y];
		levelState.enemiesInLane = new List<ZebraInstance>[grid2D.Tiles.Y];
		for (int i = 0; i < grid2D.Tiles.Y; i++)
		{
			levelState.enemiesInLane[i]=new List<ZebraInstance>();
		}
		for (int i = 0; i < grid2D.Tiles.Y; i++)
		{
			var area = GD.Load<PackedScene>(detectionArea.ResourcePath).Instantiate<Area2D>();
			AddChild(area);
			// This is a per-iteration copy, because the lambdas would otherwise all capture the
			// shared loop variable and see its final value.
			var index = i;
			area.AreaEntered += (node) => Area_AreaEntered(node, index);
			area.AreaExited += (node) => Area_AreaExited(node, index);
			area.Position = new Vector2(0, grid2D.TileSize * i);
		}
	}
	private void Area_AreaEntered(Area2D area, int index)
	{
		levelState.enemiesInLane[index].Add(area as ZebraInstance);
		levelState.EnemiesCountPerLane[index]++;
	}
	private void Area_AreaExited(Area2D area, int index)
	{
		levelState.enemiesInLane[index].Remove(area as ZebraInstance);
		
		levelState.EnemiesCountPerLane[index]--;
	}
}
