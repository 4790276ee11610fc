/*
 * Registers five game state queries that compare the item id worn in one slot with query[1]. An
 * empty slot gives null, which makes the query false.
 */
using StardewModdingAPI;
using StardewValley;

namespace StardewCGEvents
{
    /// <summary>Game state queries: PLAYER_WEARING_HAT|SHIRT|PANTS|BOOTS|RING itemId.</summary>
    internal static class GSQ
    {
        public static void Init(IModHelper helper)
        {
            GameStateQuery.Register("PLAYER_WEARING_HAT", (query, context) => context.Player.hat.Value?.ItemId == query[1]);
            GameStateQuery.Register("PLAYER_WEARING_SHIRT", (query, context) => context.Player.shirtItem.Value?.ItemId == query[1]);
            GameStateQuery.Register("PLAYER_WEARING_PANTS", (query, context) => context.Player.pantsItem.Value?.ItemId == query[1]);
            GameStateQuery.Register("PLAYER_WEARING_BOOTS", (query, context) => context.Player.boots.Value?.ItemId == query[1]);
            // Either hand counts, so a ring in the left or the right slot makes the query true.
            GameStateQuery.Register("PLAYER_WEARING_RING", (query, context) => context.Player.leftRing.Value?.ItemId == query[1] || context.Player.rightRing.Value?.ItemId == query[1]);
        }
    }
}
