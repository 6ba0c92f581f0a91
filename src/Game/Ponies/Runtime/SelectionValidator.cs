/*
 * Decides whether the shared selection can be placed: the spot must be inside the grid and hold no
 * pony. The check reruns on every selection update.
 */
using Quavelia.PoniesVsZebras.Game.Grid;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;
using Quavelia.PoniesVsZebras.Tools;
using Godot;

namespace Quavelia.PoniesVsZebras.Game.Ponies.Runtime;

public partial class SelectionValidator : Node
{
	[Export]
	private Grid2D grid;
	[Export]
	private PonySelectionData selectionData;
	[Export]
	private uint mask;

	public override void _Ready()
	{
		Hovering.Instance?.SubcribeLayer(mask, HoverChange);
		// Gives the selection data the grid before any validation can run against it.
		selectionData.InitWithGrid(grid);
		selectionData.SelectionUpdateEvent += Validate;
	}

	public override void _ExitTree()
	{
		Hovering.Instance?.UnsubscribeLayer(mask, HoverChange);
		selectionData.SelectionUpdateEvent -= Validate;
	}

	private void HoverChange(HoverInfo info)
	{
		// Only InBounds is cleared here, and Valid keeps its last value.
		if (info.Obj == null)
			selectionData.InBounds = false;
	}

	private void Validate()
	{
		bool inBounds = grid.InBounds(selectionData.Position);
		bool free = selectionData.GetPonyOnPos(selectionData.Position) == null;
		// An in-bounds cell that already holds a pony gives Valid false while InBounds stays true.
		selectionData.Valid = inBounds && free;
		selectionData.InBounds = inBounds;
	}
}
