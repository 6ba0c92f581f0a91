/*
 * A pony that reacts when its detection area first touches another area: it jumps up, lands on
 * that area, then calls Death on every still-valid IHealth area inside its squash area, and
 * finally dies itself. Enter and exit events keep the squash list current. Detection monitoring is
 * switched off after the first contact, so only one jump starts.
 */
using Godot;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Quavelia.PoniesVsZebras.Game.Ponies;

public partial class SquashPony : PonyInstance
{
	/// <summary>
	/// Only areas inside squashArea when the jump lands are crushed.
	/// </summary>
	[Export] private Area2D squashArea;
	[Export] private Area2D detectionArea;

	List<Area2D> squashEntered = new List<Area2D>();

	List<Area2D> detectionEntered = new List<Area2D>();
	
	public override void _Ready()
	{
		base._Ready();

		detectionArea.AreaEntered += DetectionArea_AreaEntered;
		squashArea.AreaEntered += SquashArea_AreaEntered;
		squashArea.AreaExited += SquashArea_AreaExited;
	}

	void SquashArea_AreaEntered(Area2D area)
	{
		squashEntered.Add(area);
	}

	void SquashArea_AreaExited(Area2D area)
	{
		squashEntered.Remove(area);
	}

	void DetectionArea_AreaEntered(Area2D area)
	{
		detectionEntered.Add(area);
		detectionArea.SetDeferred(Area2D.PropertyName.Monitoring, false);

		Squash();
	}

	void Squash()
	{
		var tween = CreateTween();
		var distance = GlobalPosition.X - detectionEntered[0].GlobalPosition.X;
		// The horizontal gap to the first detected area, plus 25 so the landing overshoots it: a
		// pony at x=200 and a target at x=120 give 105, and the pony ends at x=95.
		distance += 25;
		tween.TweenInterval(0.2f);
		tween.TweenProperty(this, "position", Vector2.Up * 30f, 0.3f).AsRelative().SetTrans(Tween.TransitionType.Quad);
		tween.TweenInterval(0.1f);
		tween.TweenCallback(Callable.From(() =>
		{
		}));
		// Lowers by the 30 raised earlier while moving left by the distance, so the pony lands
		// back at its starting height.
		tween.TweenProperty(this, "position", new Vector2(-distance, 30f), 0.2f).AsRelative()
			.SetTrans(Tween.TransitionType.Quad);
		tween.TweenCallback(Callable.From(() =>
		{
			DoSquash();
		}));
	}
	
	void DoSquash()
	{
		// Areas freed without firing AreaExited can still be in the list, so they are skipped by the
		// IsInstanceValid check.
		if (squashEntered.Count > 0)
		{
			for (int i = 0; i < squashEntered.Count; i++)
			{
				if (!GodotObject.IsInstanceValid(squashEntered[i]))
					continue;

				if (squashEntered[i] is IHealth h)
				{
					h.Death();
				}
			}
		}

		Death();
	}
}
