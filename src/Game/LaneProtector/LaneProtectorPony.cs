/*
 * Runs a clickable pony that, once active, adds to the love meter on each new left click made
 * while the cursor is over it and again on a repeating timer, spawning a love drop whenever the
 * meter call returns true. Hover state comes from the Hovering callback, which is subscribed by
 * collision layer on ready and removed on exit. After TriggerProtection, the pony stops making
 * love, runs right and frees itself once off screen.
 */
using Quavelia.PoniesVsZebras.Tools;
using Godot;

namespace Quavelia.PoniesVsZebras.Game.LaneProtector;

public partial class LaneProtectorPony : StaticBody2D
{

	[Export] private PackedScene loveDropPrefab = null;
	[Export] private AnimatedSprite2D anim = null;
	[Export] private SpriteFrames runningFrames = null;
	[Export] private SpriteFrames normalFrames = null;
	[Export] private SpriteFrames clickedFrames = null;

	[Export] public LevelState levelState = null;
	[Export] public CpuParticles2D particles = null;
	[Export] public Love love = null;

	public LaneProtectorSpawner spawner = null;

	private int amountOfLoveIncrementForClick = 3;
	
	private int amountOfLoveIncrement = 4;
	private float loveIncrementTriggerTime = 3.5f;

	public bool active = false;

	private bool isPressed = false;
	private bool wasPressed = false;

	private bool isHoveringOver = false;
	private bool triggerd = false;

	private float loveTimer = 0;

	public override void _Ready()
	{
		anim.SpriteFrames = normalFrames;
		Hovering.Instance?.SubcribeLayer(CollisionLayer, HoveringOver);
	}

	public override void _ExitTree()
	{
		Hovering.Instance?.UnsubscribeLayer(CollisionLayer, HoveringOver);
	}

	public override void _Process(double delta)
	{
		if (!active)
			return;

		if(!triggerd)
		{
			isPressed = Input.IsMouseButtonPressed(MouseButton.Left);
			anim.SpriteFrames = isPressed && isHoveringOver ? clickedFrames : normalFrames;

			// Comparing against wasPressed gives edge detection, so holding the button counts as
			// one click.
			if (isPressed && !wasPressed && isHoveringOver)
			{
				particles.Restart();
				spawner.PlayClip();

				if (love.IncrementLoveMeter(amountOfLoveIncrementForClick))
					SpawnLove();
			}

			wasPressed = isPressed;

			loveTimer += (float)delta;
			if(loveTimer > loveIncrementTriggerTime)
			{
				// Subtracting instead of zeroing keeps the overshoot: at 3.6 the timer restarts
				// from 0.1, and at most one tick fires per frame.
				loveTimer -= loveIncrementTriggerTime;

				if (love.IncrementLoveMeter(amountOfLoveIncrement))
					SpawnLove();
			}
		}
		else
		{
			Position += Vector2.Right * (float)delta * 100f;
			if(Position.X > DisplayServer.ScreenGetSize().X + 100)
			{
				QueueFree();
			}
		}
	}

	private void HoveringOver(HoverInfo info)
	{
		// When the cursor moves onto another object, PrevObj names this pony and the flag clears.
		if (info.Obj as LaneProtectorPony == this) isHoveringOver = true;
		if (info.PrevObj as LaneProtectorPony == this) isHoveringOver = false;
	}

	public void TriggerProtection()
	{
		// The guard stops a second trigger from counting PonyProtectorUsed again.
		if (!triggerd)
		{
			anim.SpriteFrames = runningFrames;
			anim.Play();
			levelState.PonyProtectorUsed++;
			triggerd = true;
		}
	}

	private void SpawnLove()
	{
		Node2D drop = ResourceLoader.Load<PackedScene>(loveDropPrefab.ResourcePath).Instantiate<Node2D>();
		GetTree().Root.GetChild(0).AddChild(drop);
		drop.GlobalPosition = GlobalPosition;

		Tween tween = drop.CreateTween();
		// Slides the drop 30 pixels right of its spawn point over 0.2 seconds.
		tween.TweenProperty(drop, "position", new Vector2(30, 0), 0.2f).AsRelative().SetTrans(Tween.TransitionType.Quad);
	}
}
