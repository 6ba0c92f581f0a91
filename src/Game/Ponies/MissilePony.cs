/*
 * Fires only when its lane has enemies. It plays the attack frames, and when that animation
 * finishes it restores the normal frames and spawns a missile scene at the spawn marker.
 */
using Godot;
using System;
using Array = Godot.Collections.Array;

namespace Quavelia.PoniesVsZebras.Game.Ponies;

public partial class MissilePony : PonyInstance
{
	[Export] private PackedScene missilePrefab;
	[Export] private SpriteFrames attackFrames;
	[Export] private Node2D spawnPosition;
	private SpriteFrames normalFrames;

    public override void _Ready()
    {
        base._Ready();
		normalFrames = anim.SpriteFrames;
    }


    public override bool TryAction()
    {
        if (state.EnemiesCountPerLane[LaneIndex] > 0) 
		{
			SpawnMissile();
			return true;
		}
		else return false;
    }

    private void SpawnMissile()
    {
        anim.SpriteFrames = attackFrames;
		anim.Play();
		anim.AnimationFinished += Anim_AnimationFinished;
    }

    private void Anim_AnimationFinished()
    {
        // Unsubscribing first keeps one action from spawning more missiles on later animation
        // finishes.
        anim.AnimationFinished -= Anim_AnimationFinished;
		anim.SpriteFrames = normalFrames;

		Node2D missile = ResourceLoader.Load<PackedScene>(missilePrefab.ResourcePath).Instantiate<Node2D>();
		GetTree().Root.GetChild(0).AddChild(missile);
		missile.GlobalPosition = spawnPosition.GlobalPosition;
    
    }
}
