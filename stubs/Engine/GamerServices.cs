// Part of the engine stand-in (stubs/Engine): stands in for the Xbox Live guide
// (Microsoft.Xna.Framework.GamerServices): the trial state, the marketplace and game invites.
// It is a sign-in and billing service, so nothing here buys, unlocks or signs in: the game is a
// trial and the marketplace answers unpaid, unless a test's own call sets the trial state.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        // True, always, unless a test sets it.
        public static bool IsTrialMode { get; set; } = true;

        // Opens nothing and buys nothing: the billing stand-in answers unpaid.
        public static void ShowMarketplace(PlayerIndex playerIndex)
        {
        }

        // There are no friends to invite: nothing is sent.
        public static void ShowGameInvite(PlayerIndex playerIndex, IEnumerable<Gamer> recipients)
        {
        }
    }

    public abstract class Gamer
    {
    }

    // A player's avatar; the text screen draws none.
    public class AvatarDescription
    {
    }
}
