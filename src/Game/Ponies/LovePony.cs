/*
 * Pony whose action always succeeds by spawning a love drop at its position and sliding it right.
 */
using Godot;
using System.Timers;

namespace Quavelia.PoniesVsZebras.Game.Ponies;

public partial class LovePony : PonyInstance
{
	[Export] private PackedScene loveDropPrefab;

    public override bool TryAction()
    {
        SpawnLove();
        return true;
    }

    private void SpawnLove()
    {
        Node2D drop = ResourceLoader.Load<PackedScene>(loveDropPrefab.ResourcePath).Instantiate<Node2D>();
        GetTree().Root.GetChild(0).AddChild(drop);
        drop.GlobalPosition = this.GlobalPosition;

        Tween tween = drop.CreateTween();
        // AsRelative adds (30, 0) to the drop's current position over 0.2 seconds, instead of
        // moving it to that absolute point.
        tween.TweenProperty(drop, "position", new Vector2(30f, 0f), 0.2f).AsRelative().SetTrans(Tween.TransitionType.Quad);
    }
}
