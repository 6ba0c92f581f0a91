/*
 * An enemy zebra that, once a pony is in range, swells and tints, damages every area still
 * overlapping its explosion zone, and then dies. The zone's enter and exit signals keep a list of
 * current overlaps, the per-frame check starts the explosion, and a tween runs the swell, the
 * damage pass, a pause and the death in order.
 */
using Godot;
using System.Collections.Generic;

namespace Quavelia.PoniesVsZebras.Game.Zebras
{
    public partial class ExplosiveZebra : ZebraInstance
    {
        [Export] private Area2D explosionZone;
        [Export] private SpriteFrames explosionFrames;
        /// <summary>
        /// Holds only the areas currently inside the explosion zone, kept in step by the zone's
        /// signals; Explosion reads it and then empties it.
        /// </summary>
        private List<Area2D> nodesEntered = new List<Area2D>();

        public override void _Ready()
        {
            base._Ready();
            explosionZone.AreaEntered += ExplosionZone_AreaEntered;
            explosionZone.AreaExited += ExplosionZone_AreaExited;
        }

        private void ExplosionZone_AreaExited(Area2D area)
        {
            nodesEntered.Remove(area);
        }

        private void ExplosionZone_AreaEntered(Area2D area)
        {
            nodesEntered.Add(area);
        }

        public override void _Process(double delta)
        {
            if (disabled) return;
            base._Process(delta);
            if (ponyInRange != null)
            {
                Explode();
            }
        }

        private void Explode()
        {

            // Set before the tween starts, so the early return in _Process blocks any second
            // Explode call while the tween runs.
            disabled = true;
            var tween = CreateTween().SetParallel();
            tween.TweenProperty(anim, "scale", Vector2.One * 0.1f, 1).AsRelative();
            tween.TweenProperty(anim, "modulate", new Color(0.8f, 0.6f, 0.6f), 1);
            tween.Chain().TweenCallback(Callable.From(() => { Explosion(); }));
            tween.Chain().TweenInterval(.8f);
            tween.Chain().TweenCallback(Callable.From(() => { Death(); }));
        }
        private void Explosion()
        {
            for (int i = 0; i < nodesEntered.Count; i++)
            {
                // Areas freed since they entered are skipped instead of being damaged.
                if (!GodotObject.IsInstanceValid(nodesEntered[i]))
                    continue;
                if (nodesEntered[i] is IHealth h) h.Damage(9999);
            }
            anim.Modulate = new Color(1, 1, 1);
            anim.SpriteFrames = explosionFrames;
            nodesEntered.Clear();
        }
    }
}
