/*
 * Event precondition checks for event data. Each gets the key at args[0] and its values after it,
 * and returns whether the condition holds.
 */
using System.Linq;
using StardewValley;

namespace StardewCGEvents
{
    /// <summary>Event preconditions; args[0] is the key.</summary>
    internal static class Preconditions
    {
        /// <summary>
        /// Fails for any input.
        /// </summary>
        public static bool ReturnFalse(GameLocation location, string eventId, string[] args) => false;

        /// <summary>
        /// With no names after the key, All is true, so the check passes; the same holds for the
        /// other All checks.
        /// </summary>
        public static bool CheckIfChar(GameLocation location, string eventId, string[] args) => args.Skip(1).All(npc => Game1.getCharacterFromName(npc) != null);

        public static bool CheckIfMod(GameLocation location, string eventId, string[] args) => ModEntry.helper.ModRegistry.IsLoaded(args[1]);

        public static bool CheckIfModAll(GameLocation location, string eventId, string[] args) => args.Skip(1).All(ModEntry.helper.ModRegistry.IsLoaded);

        public static bool CheckIfModAny(GameLocation location, string eventId, string[] args) => args.Skip(1).Any(ModEntry.helper.ModRegistry.IsLoaded);

        public static bool CheckVisitedLocation(GameLocation location, string eventId, string[] args) => args.Skip(1).All(Game1.player.locationsVisited.Contains);
    }
}
