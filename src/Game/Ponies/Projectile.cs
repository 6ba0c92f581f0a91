/*
 * Moves rightward at speed pixels per second, damages each IHealth area it enters until its pierce
 * count reaches zero, and frees itself on touching any other area.
 */
using Godot;

namespace Quavelia.PoniesVsZebras.Game.Ponies;
public partial class Projectile : Area2D
{
	[Export] private int piercingValue = 1;
	
	[Export] private float damage = 1f;
	[Export] private float speed = 30f;


	public override void _Ready()
	{
		AreaEntered += Projectile_AreaEntered;
	}

	public override void _Process(double delta)
	{
		Position += new Vector2((float)delta * speed, 0);
	}

	private void Projectile_AreaEntered(Node2D area)
	{
		if (area is IHealth h)
		{
			h.Damage(damage);
			piercingValue--;
		}
		else
		{
			QueueFree();
		}

		if (piercingValue <= 0)
			QueueFree();
	}
}
