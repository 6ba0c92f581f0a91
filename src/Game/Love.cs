/*
 * Tracks the player's love currency and a separate fill meter. Withdraw and Deposit change the
 * balance and raise BalanceChangeEvent with the signed change. IncrementLoveMeter fills the meter
 * and reports each time it wraps past maxLoveMeter.
 */
using Godot;

namespace Quavelia.PoniesVsZebras.Game
{
    [GlobalClass]
    public partial class Love : Resource
    {
        [Export]
        public int totalLoveBalance;

        public delegate void BalanceEvent(int change);

        public event BalanceEvent BalanceChangeEvent;

        [Export]
        public int loveMeter;

        [Export]
        public int maxLoveMeter;

        /// <summary>
        /// Casts before dividing so the result is fractional; a meter of 50 out of 200 gives 0.25
        /// instead of integer 0.
        /// </summary>
        public float LovePercentage => (float)loveMeter / maxLoveMeter;

        public bool CanWithdraw(int amount)
        {
            return totalLoveBalance - amount >= 0;
        }

        public bool Withdraw(int amount)
        {
            // Zero and negative amounts are refused before the balance check, so no event fires
            // for them.
            if (amount <= 0) return false;
            if (!CanWithdraw(amount)) return false;

            totalLoveBalance -= amount;
            BalanceChangeEvent?.Invoke(-amount);

            return true;
        }
        public void Deposit(int amount)
        {
            if (amount <= 0) return;
            totalLoveBalance += amount;

            BalanceChangeEvent?.Invoke(amount);
        }

        public bool IncrementLoveMeter(int amount)
        {
            // Overflow carries over: with a maximum of 100, a meter at 95 plus 10 becomes 5 and
            // returns true; only one maximum is subtracted per call.
            loveMeter += amount;

            if (loveMeter >= maxLoveMeter)
            {
                loveMeter -= maxLoveMeter;
                return true;
            }

            return false;
        }

        public void Reset()
        {
            // Sets the starting values directly and raises no BalanceChangeEvent.
            loveMeter = 99;
            totalLoveBalance = 50;
        }
    }

}
