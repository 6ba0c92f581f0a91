/*
 * Contract for objects that hold health, take damage and die.
 */
namespace Quavelia.PoniesVsZebras.Game
{
	public interface IHealth
	{
		public float Health { set; get; }
		public bool Damage(float amount);
		public void Death();
	}
}
