/*
 * Tracks areas inside the melee zone through enter and exit signals and acts only while one is
 * present. An attack waits one second, then shows attack frames with a kick sound, and 0.2 seconds
 * later kills each tracked IHealth area.
 */
using Godot;
using System.Collections.Generic;

namespace Quavelia.PoniesVsZebras.Game.Ponies;

public partial class MeleePony : PonyInstance
{
	[Export] private Area2D meleeZone;
	[Export] private SpriteFrames attackFrames;
	[Export] private AudioStreamPlayer2D kickAudio;
	private SpriteFrames normalFrames;

	private List<Area2D> nodesEntered = new List<Area2D>();

    public override void _Ready()
    {
        base._Ready();
		// Saved so the attack frames can be swapped back once the animation finishes.
		normalFrames = anim.SpriteFrames;
		meleeZone.AreaEntered += MeleeZone_AreaEntered;
		meleeZone.AreaExited += MeleeZone_AreaExited;
    }

    private void MeleeZone_AreaExited(Area2D area)
    {
        nodesEntered.Remove(area);
    }

    private void MeleeZone_AreaEntered(Area2D area)
    {
        nodesEntered.Add(area);
    }

    public override bool TryAction()
    {
        if (nodesEntered.Count > 0) 
		{
			Attack();
			return true;
		}
		else return false;
       
    }

    private void Attack()
    {
        Tween tween = CreateTween();
		anim.AnimationFinished += Anim_AnimationFinish;

		tween.TweenInterval(1f);
		tween.TweenCallback(Callable.From(() => {
			anim.SpriteFrames = attackFrames;
			anim.Play();
			kickAudio.Play();
		}));
		tween.TweenInterval(0.2f);
		tween.TweenCallback(Callable.From(DoAttack));

    }

    private void Anim_AnimationFinish()
    {
        anim.AnimationFinished -= Anim_AnimationFinish;
		anim.SpriteFrames = normalFrames;
    }

    private void DoAttack()
    {
        for (int i = 0; i < nodesEntered.Count; i++) 
		{
			// Skips entries whose nodes have since been freed.
			if (!IsInstanceValid(nodesEntered[i])) continue;

			if (nodesEntered[i] is IHealth damagable) 
			{
				damagable.Death();
			}
		}

		// Cleared after the strike, so areas still inside are not struck again until they exit and
		// re-enter.
		nodesEntered.Clear();
    }
}
