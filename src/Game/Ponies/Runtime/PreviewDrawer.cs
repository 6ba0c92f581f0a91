/*
 * Shows a preview sprite under the pointer: the selected pony's sprite while placing, and the
 * delete icon in bulldoze mode. Each frame it reads the hover hit for its physics mask and writes
 * a position into the shared selection data. Inside the grid that position is the grid's middle
 * for the hit point; outside it is the raw hit point. Events from that data for mode, selection
 * and validity changes pick the texture and the tint.
 */
using Quavelia.PoniesVsZebras.Game.Grid;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;
using Quavelia.PoniesVsZebras.Tools;
using Godot;

namespace Quavelia.PoniesVsZebras.Game.Ponies.Runtime;


public partial class PreviewDrawer : Sprite2D
{
	[Export]
	Grid2D grid;

	[Export]
	PonySelectionData selectionData;

	[Export]
	SelectionValidator validator;

	[Export]
	Texture2D deletePreviewIcon;

	[Export(PropertyHint.Layers2DPhysics)]
	uint mask;

	[Export]
	Color validColor;

	[Export]
	Color invalidColor;

	public override void _Ready()
	{

		// Registers the mask with no callback, because this drawer reads the hover result itself
		// each frame in UpdatePosition.
		Hovering.Instance.SubcribeLayer(mask, null);

		selectionData.ModeChanged += SelectionData_ModeChanged;
		selectionData.SelectionUpdateEvent += SelectionData_SelectionUpdateEvent;
		selectionData.ValidationChanged += SelectionData_ValidationChanged;

	}

	public override void _ExitTree()
	{
		// Instance can be null during teardown, and the null-conditional then skips the
		// unsubscribe.
		Hovering.Instance?.UnsubscribeLayer(mask, null);
		selectionData.ModeChanged -= SelectionData_ModeChanged;
		selectionData.SelectionUpdateEvent -= SelectionData_SelectionUpdateEvent;
		selectionData.ValidationChanged -= SelectionData_ValidationChanged;
	}

	private void SelectionData_ModeChanged()
	{
		UpdateSelection();
	}

	private void SelectionData_ValidationChanged()
	{
		UpdateValidState();
	}

	private void SelectionData_SelectionUpdateEvent()
	{
		UpdateSelection();
	}

	public override void _Process(double delta)
	{

		UpdatePosition();
	}

	public void UpdatePosition()
	{
		HoverInfo info = Hovering.Instance.GetSelectionForMask(mask);
		// Without a hit the selection position keeps its last value.
		if (info.HitDetect)
		{
			if (grid.InBounds(info.Hit["position"].AsVector2()))
				selectionData.Position = grid.GetMiddle(info.Hit["position"].AsVector2());
			else
				selectionData.Position = info.Hit["position"].AsVector2();
		}
	}

	public void UpdateSelection()
	{
		if (selectionData.BulldozeMode)
		{
			PonyData data = selectionData.HoveringPony?.data;
			// With no hovered unit, SetSprite clears the texture and leaves Position unchanged, so
			// Vector2.Zero is never applied.
			Vector2 position = data != null ? selectionData.HoveringPony.Position : Vector2.Zero;
			SetSprite(data, position);
			// These two lines override what SetSprite set, so bulldoze mode always shows the
			// delete icon at the selection position.
			Position = selectionData.Position;
			Texture = deletePreviewIcon;
		}
		else if (!selectionData.BulldozeMode)
			SetSprite(selectionData.SelectedPony, selectionData.Position);
	}

	public void UpdateValidState()
	{
		// The tint comes from Valid, which SelectionValidator writes into the same selection data.
		Modulate = selectionData.Valid ? validColor : invalidColor;
	}

	private void SetSprite(PonyData data, Vector2 position)
	{
		bool valid = data != null;
		Texture = valid ? data.Sprite : null;
		// Null data clears the texture but leaves the previous position.
		if (!valid) return;
		Position = position;
	}
}
