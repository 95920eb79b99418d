// Part of the engine stand-in (stubs/Engine): stands in for the Xbox Live guide
// (Microsoft.Xna.Framework.GamerServices): the trial state, the marketplace and game invites.
// It is a sign-in and billing service, so nothing here buys, unlocks or signs in: the game is a
// trial and the marketplace answers unpaid, unless a test's own call sets the trial state.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// True, always, unless a test sets it.
        /// </summary>
        public static bool IsTrialMode { get; set; } = true;

        /// <summary>
        /// Opens nothing and buys nothing: the billing stand-in answers unpaid.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex playerIndex)
        {
        }

        /// <summary>
        /// There are no friends to invite: nothing is sent.
        /// </summary>
        public static void ShowGameInvite(PlayerIndex playerIndex, IEnumerable<Gamer> recipients)
        {
        }
    }

    public abstract class Gamer
    {
    }

    /// <summary>
    /// A player's avatar; the text screen draws none.
    /// </summary>
    public class AvatarDescription
    {
    }
}
