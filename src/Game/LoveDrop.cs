using Quavelia.PoniesVsZebras.Tools;
using Godot;

namespace Quavelia.PoniesVsZebras.Game;

/// <summary>
/// Love dropped by ponies and lane protectors: a left press while the cursor is over it deposits
/// its amount and picks it up.
/// </summary>
public partial class LoveDrop : Area2D
{
	[Export] private Love love = null;
	[Export] private int amount = 25;

	private bool wasPressed = false;
	private bool isHoveringOver = false;

	public override void _Ready()
	{
		Hovering.Instance?.SubcribeLayer(CollisionLayer, HoveringOver);
	}

	public override void _ExitTree()
	{
		Hovering.Instance?.UnsubscribeLayer(CollisionLayer, HoveringOver);
	}

	public override void _Process(double delta)
	{
		bool isPressed = Input.IsMouseButtonPressed(MouseButton.Left);
		// Only the frame the button goes down counts, so one held press picks up one drop.
		if (isPressed && !wasPressed && isHoveringOver)
		{
			love.Deposit(amount);
			QueueFree();
		}
		wasPressed = isPressed;
	}

	private void HoveringOver(HoverInfo info)
	{
		if (info.Obj as LoveDrop == this) isHoveringOver = true;
		if (info.PrevObj as LoveDrop == this) isHoveringOver = false;
	}
}
