/*
 * Registers a DynamicDialogueCode token that picks one of the slash-listed dialogue keys the named
 * NPC actually has, at random, and returns its text. The token fails when the NPC is unknown or
 * has none of the keys.
 */
using System;
using System.Linq;
using StardewValley;
using StardewValley.TokenizableStrings;

namespace StardewCGEvents
{
    /// <summary>[DynamicDialogueCode npc topic/topic/...]: the text of one listed topic that the NPC's dialogue has.</summary>
    internal static class DynamicDialogue
    {
        public static void Init()
        {
            TokenParser.RegisterParser("DynamicDialogueCode", DynamicDialogueCode);
        }

        private static bool DynamicDialogueCode(string[] query, out string replacement, Random random, Farmer player)
        {
            replacement = null;
            var dialogue = Game1.getCharacterFromName(query.ElementAtOrDefault(1))?.Dialogue;
            // Keys the NPC lacks are dropped first, so [DynamicDialogueCode Abigail a/b] with only
            // b defined always yields b's text.
            var topics = query.ElementAtOrDefault(2)?.Split('/').Where(t => dialogue?.ContainsKey(t) == true).ToList();
            if (topics == null || topics.Count == 0) return false;
            replacement = dialogue[topics[random.Next(topics.Count)]];
            return true;
        }
    }
}
