/*
 * Moves an Area2D enemy left each frame until a pony overlaps it, then halts and drains that
 * pony's health per second. Crossing X below zero raises the lose event once, guarded by the
 * shared LevelState.GameOver flag. Touching a lane protector triggers it and frees the zebra.
 */
using Godot;

namespace Quavelia.PoniesVsZebras.Game.Zebras
{
	public partial class ZebraInstance : Area2D, IHealth
	{
		[Export] private float speed;
		[Export] private float damageOverTime;
		public bool disabled = false;

		[Export] private float health;
		public float Health { get => health; set => health = value; }

		[Export] protected AnimatedSprite2D anim;
		protected Ponies.PonyInstance ponyInRange = null;

		public override void _Ready()
		{
			anim.Pause();
			AreaEntered += LaneProtectorCollision;
			BodyEntered += LaneProtectorCollision;
		}

		public virtual void TryActionOnPony(float delta)
		{
			// A freed pony leaves a stale reference; clearing it lets the zebra walk again next
			// frame.
			if (ponyInRange == null) return;
			if (GodotObject.IsInstanceValid(ponyInRange))
				ponyInRange.Damage(damageOverTime * delta);
			else
				ponyInRange = null;
		}

		private Tween damageTween;

		public override void _Process(double delta)
		{
			if (disabled) return;
			if (ponyInRange == null)
			{
				Position += new Vector2(-speed * (float)delta, 0);
				if (anim.IsPlaying() == false) anim.Play();
			}
			else
				if (anim.IsPlaying() == true) anim.Pause();

			if (Position.X < 0 && !LevelState.GameOver)
			{
				LevelState.GameLoseEvent?.Invoke();
				LevelState.GameOver = true;
			}
			TryActionOnPony((float)delta);
		}

		private void LaneProtectorCollision(Node node)
		{
			if (node is LaneProtector.LaneProtectorPony lane)
			{
				lane.TriggerProtection();
				Death();
			}
			if (node is Ponies.PonyInstance pony)
			{
				// Only ponies with health left stop the zebra.
				if (pony.Health > 0)
					ponyInRange = pony;
			}
		}
		public bool Damage(float amount)
		{
			// Killing the running tween restarts the one-second red-to-white fade on every hit.
			if (damageTween != null) damageTween.Kill();
			Modulate = new Color(1, 0.5f, 0.5f, 1);
			damageTween = CreateTween();
			damageTween.TweenProperty(this, "modulate", new Color(1, 1, 1, 1), 1f);
			health -= amount;
			// True means this hit killed, e.g. health 5 hit for 6 frees the zebra.
			if (health <= 0) { Death(); return true; }
			return false;
		}

		public void Death()
		{
			QueueFree();
		}
	}
}
