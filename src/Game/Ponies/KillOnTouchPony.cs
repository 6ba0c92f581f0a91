/*
 * Moves the pony right at speed units per second, and it hits whatever area it touches. IHealth
 * areas take 9999 damage, and any other area ends the pony itself. 0.2 seconds after spawning, it
 * frees its placement slot.
 */
using Godot;
using Quavelia.PoniesVsZebras.Game.Ponies;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;

namespace Quavelia.PoniesVsZebras.Game.Ponies;

public partial class KillOnTouchPony : PonyInstance
{
    [Export] float speed;

    public override void _Ready()
    {
        base._Ready();
        var tween = CreateTween();
        tween.TweenInterval(0.2f);
        tween.TweenCallback(Callable.From(() =>
        {
            PonySelectionData.Instance.SetInstance(null, placedPos);
        }));
        AreaEntered += KillOnTouchPony_AreaEntered;
    }

    public override void _Process(double delta)
    {
        base._Process(delta);
        Position += Vector2.Right * speed * (float)delta;

    }

    private void KillOnTouchPony_AreaEntered(Area2D area)
    {
        if (area is IHealth health)
        {
            health.Damage(9999);
        }
        else
        {
            Death();
        }
    }

    /// <summary>
    /// Only frees the node, because the slot is already released by the tween in _Ready.
    /// </summary>
    public override void Death()
    {
        QueueFree();
    }
}
