/*
 * Tracks which areas are inside the explosion zone and sets off a blast as soon as the pony enters
 * the tree. A one-second tween grows and tints the sprite. It then deals 9999 damage to every
 * tracked IHealth area, switches to the explosion frames, waits 0.8 seconds and calls Death.
 */
using Godot;
using System.Collections.Generic;

namespace Quavelia.PoniesVsZebras.Game.Ponies;

public partial class ExplosivePony : PonyInstance
{
    [Export] Area2D explosionZone;
    [Export] SpriteFrames explosionFrames;

    List<Area2D> nodesEntered = new List<Area2D>();

    public override void _Ready()
    {
        base._Ready();
        explosionZone.AreaEntered += ExplosionZone_AreaEntered;
        explosionZone.AreaExited += ExplosionZone_AreaExited;
        Explode();
    }

    private void ExplosionZone_AreaExited(Area2D area)
    {
        nodesEntered.Remove(area);
    }

    private void ExplosionZone_AreaEntered(Area2D area)
    {
        nodesEntered.Add(area);
    }

    void Explode()
    {
        var tween = CreateTween().SetParallel();
        // AsRelative adds the target to the current scale, so a scale of 1 becomes 1.1 on each
        // axis.
        tween.TweenProperty(anim, "scale", Vector2.One * 0.1f, 1).AsRelative();
        tween.TweenProperty(anim, "modulate", new Color(0.8f, 0.6f, 0.6f), 1);
        // Chain holds the callback until both parallel tweeners have finished.
        tween.Chain().TweenCallback(Callable.From(() => { Explosion(); }));
        tween.Chain().TweenInterval(0.8f);
        tween.Chain().TweenCallback(Callable.From(() => { Death(); }));
    }

    void Explosion()
    {
        for (int i = 0; i < nodesEntered.Count; i++)
        {
            // Skips areas that were freed without raising AreaExited.
            if (!IsInstanceValid(nodesEntered[i]))
                continue;

            if (nodesEntered[i] is IHealth health)
            {
                health.Damage(9999);
            }
        }
        anim.Modulate = new Color(1,1,1);
        anim.SpriteFrames = explosionFrames;
        nodesEntered.Clear();
    }
}
