/*
 * Registers three text tokens that read the variables, class fields and arrays that the event
 * commands store. Each parser returns false when the name is unknown or a needed argument is
 * absent.
 */
using System;
using System.Linq;
using StardewModdingAPI;
using StardewValley;
using StardewValley.TokenizableStrings;

namespace StardewCGEvents
{
    /// <summary>Tokens that read the event scripts' state: [Var name], [Class name field], [Array name [index]].</summary>
    internal static class Tokens
    {
        public static void Init(IModHelper helper)
        {
            TokenParser.RegisterParser("Var", Var);
            TokenParser.RegisterParser("Class", Class);
            TokenParser.RegisterParser("Array", Array);
        }

        private static bool Var(string[] query, out string replacement, Random random, Farmer player)
        {
            replacement = null;
            return query.Length > 1 && Commands.vars.TryGetValue(query[1], out replacement);
        }

        private static bool Class(string[] query, out string replacement, Random random, Farmer player)
        {
            replacement = null;
            return query.Length > 2 && Commands.classes.TryGetValue(query[1], out var fields) && fields.TryGetValue(query[2], out replacement);
        }

        private static bool Array(string[] query, out string replacement, Random random, Farmer player)
        {
            replacement = null;
            if (query.Length < 2 || !Commands.arrays.TryGetValue(query[1], out var items)) return false;
            // [Array name 2] gives the third item; an index out of range gives null, so the token
            // fails, and a non-number index makes int.Parse throw. Without an index, the items are
            // joined with the array's separator.
            replacement = query.Length > 2 ? items.ElementAtOrDefault(int.Parse(query[2])) : string.Join(Commands.Sep(query[1]), items);
            return replacement != null;
        }
    }
}
