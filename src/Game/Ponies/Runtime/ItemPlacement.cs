/*
 * Places and removes ponies on the grid using the cursor cell, selected pony and bulldoze flag
 * held in shared selection data, which is refreshed every frame. An action fires when the left
 * button is released, not when it is pressed, and the selection is then cleared whether or not the
 * action succeeded; right click or Escape cancels instead. Placing instantiates the selected
 * pony's scene, records it in the selection data and withdraws its price from Love. Bulldozing a
 * hovered pony refunds part of its price and frees it.
 */
using Quavelia.PoniesVsZebras.Game.Grid;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;
using Godot;

namespace Quavelia.PoniesVsZebras.Game.Ponies.Runtime;

public partial class ItemPlacement : Node2D
{
	[Export] private Grid2D grid;
	[Export] PonySelectionData selectionData;
	[Export] Love love;
	[Export] Node2D ponyParent;
	[Export] AudioStreamPlayer2D audio;
	Vector2I startingLocation;
	bool wasPressed;

	public override void _Ready()
	{
		love.Reset();
	}

	public override void _Process(double delta)
	{
		selectionData.ScaledPlacementTime += (float)delta;

		selectionData.HoveringPony = selectionData.GetInstance(selectionData.Position);

		if (selectionData.SelectedPony == null && !selectionData.BulldozeMode)
			return;

		var mouseMask = Input.GetMouseButtonMask();
		var pressed = mouseMask.HasFlag(MouseButtonMask.Left);
		var rightClick = mouseMask.HasFlag(MouseButtonMask.Right) || Input.IsPhysicalKeyPressed(Key.Escape);


		if (rightClick)
		{
			selectionData.SelectedPony = null;
			selectionData.BulldozeMode = false;
		}
		else if (wasPressed && !pressed)
		{
			if (selectionData.BulldozeMode)
				TryBulldoze();
			else
				TryPlace();
			selectionData.SelectedPony = null;
			selectionData.BulldozeMode = false;
		}
		wasPressed = pressed;
	}

	void TryBulldoze()
	{
		if (selectionData.HoveringPony == null)
			return;
		
		DestroyItem();

	}

	void TryPlace()
	{
		if (selectionData.Valid && selectionData.InBounds && love.CanWithdraw(selectionData.SelectedPony.Price))
		{
			CreateItem();
			audio.Play();
		}
	}

	void CreateItem()
	{
		grid.GetIndex(selectionData.Position, out startingLocation);
		var newPos = selectionData.Position;

		var prefab = GD.Load<PackedScene>(selectionData.SelectedPony.Prefab);
		var instance = prefab.Instantiate() as PonyInstance;
		instance.data = selectionData.SelectedPony;
		// The row index serves as draw order, so ponies in later rows draw over those in earlier
		// rows.
		instance.ZIndex = startingLocation.Y;
		instance.LaneIndex = startingLocation.Y;
		ponyParent.AddChild(instance);
		instance.placedPos = newPos;
		instance.GlobalPosition = newPos;
		selectionData.SetInstance(instance, newPos);
		love.Withdraw(selectionData.SelectedPony.Price);

		selectionData.TimeSincePlacement[selectionData.SelectedPonyIndex] = selectionData.ScaledPlacementTime;
	}
	void DestroyItem()
	{
		// Refunds half the price, rounded up to a multiple of 5: a price of 50 gives ceil(5) * 5 =
		// 25, and a price of 75 gives ceil(7.5) * 5 = 40.
		love.Deposit(Mathf.CeilToInt(selectionData.HoveringPony.data.Price / 5f / 2f) * 5);
		selectionData.SetInstance(null, selectionData.Position);
		selectionData.HoveringPony.QueueFree();
	}
}
