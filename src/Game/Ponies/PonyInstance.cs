/*
 * Base for placed ponies: a timer collects frame time, and once it reaches timeTillAction it calls
 * TryAction. The timer resets only when TryAction returns true, so a failed action is retried
 * every frame. When Damage drops health to zero or below, it calls Death, which releases the
 * placement slot and frees the node.
 */
using Godot;
using Quavelia.PoniesVsZebras.Game.Ponies;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;

namespace Quavelia.PoniesVsZebras.Game.Ponies;

public abstract partial class PonyInstance : Area2D, IHealth
{
    [Export] public LevelState state;
    [Export] public AnimatedSprite2D anim;
    [Export] protected bool startActionReady = true;

    public Vector2 placedPos;
    protected int laneIndex;
    public PonyData data;

    [Export] protected float timeTillAction;
    [Export] float health;

    public float Health
    {
        get { return health; }
        set { health = value; }
    }

    public int LaneIndex
    {
        get { return laneIndex; }
        set { laneIndex = value; }
    }

    protected float timer;

    public override void _Ready()
    {
        // Starting the timer at the threshold lets the first action fire on the first frame.
        if(startActionReady)
            timer = timeTillAction;
    }

    public override void _Process(double delta)
    {
        timer += (float)delta;
        if (timer >= timeTillAction)
        {
            if (TryAction())
                timer = 0;
        }
    }

    public virtual bool TryAction()
    {
        return false;
    }

    /// <summary>
    /// Returns true only when this hit kills, for example health 5 minus 9999 gives -9994, then
    /// Death runs.
    /// </summary>
    public bool Damage(float amount)
    {
        health -= amount;

        if (health <= 0)
        {
            Death();
            return true;
        }
        else
        {
            return false;
        }
    }

    public virtual void Death()
    {
        PonySelectionData.Instance.SetInstance(null, placedPos);
        QueueFree();
    }
}
