/*
 * Sets up the mod when the game loads it. Entry stores the helper, monitor and instance in static
 * fields, runs attribute-based Harmony patching, and initialises each subsystem. It then registers
 * the event commands, preconditions, tile action and trigger actions, applies the manual Harmony
 * patches, and adds console commands. Entry must assign the static helper before calling Harmony()
 * and the Init methods that read it. The console commands write diagnostics to the log.
 */
using StardewCGEvents.Patches;
using StardewModdingAPI;
using StardewValley;
using StardewValley.Delegates;
using HarmonyLib;
using System;
using StardewValley.TokenizableStrings;
using StardewValley.Menus;
using StardewModdingAPI.Events;
using StardewValley.Triggers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace StardewCGEvents
{
    public sealed partial class ModEntry : Mod
    {
        /// <summary>
        /// Static copy of the SMAPI helper, assigned in Entry before any Init call, so static code
        /// such as Harmony() can reach it without a mod instance.
        /// </summary>
        internal static IModHelper helper;
        /// <summary>
        /// Static copy of this mod's monitor. It is set early in Entry, so static methods and the
        /// console commands can log through it from then on.
        /// </summary>
        internal static IMonitor monitor;
        /// <summary>
        /// Holds the single mod instance that SMAPI created, so static code can reach it as an
        /// IMod.
        /// </summary>
        internal static IMod _instance;
        /// <summary>
        /// SMAPI calls this once per mod load. The assignments come first because Harmony() and the
        /// Init calls below read the static fields, and Harmony() would fail on a null helper if it
        /// ran before them.
        /// </summary>
        public override void Entry(IModHelper helper)
        {
            _instance = this;
            monitor = this.Monitor;
            ModEntry.helper = helper;
            // Applies every Harmony attribute patch in this assembly under this fixed id. This
            // Harmony instance is separate from the one Harmony() creates below with the mod's
            // registry id.
            new Harmony("modauthor.stardewcgevent").PatchAll();

            // Each manager receives the same helper. These calls run before RegisterCommands, so
            // the systems exist before the command table points event scripts at them.
            PuppetManager.Init(helper);

            Tokens.Init(helper);

            CGManager.Init(helper);

            ObjectPatches.Init(helper);

            GSQ.Init(helper);

            DynamicDialogue.Init();

            RegisterCommands();

            // Manual patches come after all Init calls. Any state the patch methods rely on in
            // ObjectPatches is therefore set up by ObjectPatches.Init first.
            Harmony();

            // Console commands take a name, a help text (empty here) and a callback with the
            // signature (string command, string[] args).
            helper.ConsoleCommands.Add("ddd", "", this.DDD);
            helper.ConsoleCommands.Add("dd", "", this.DD);
            helper.ConsoleCommands.Add("showWornItems", "", this.ShowWornItems);
            helper.ConsoleCommands.Add("testThoseDamnClothesCommands", "", this.testThoseDamnClothesCommands);

            // SMAPI raises GameLaunched once, after every mod's Entry has run, so work placed in
            // Game_Launched can rely on other mods being loaded.
            helper.Events.GameLoop.GameLaunched += this.Game_Launched;
        }

        /// <summary>
        /// Logs the result of five built-in wearing queries, one per equipment slot.
        /// CheckConditions returns a bool, so each log line reads True or False. The same item id
        /// is checked in the shirt, ring, boots and pants slots.
        /// </summary>
        private void testThoseDamnClothesCommands(string command, string[] args)
        {
            monitor.Log(GameStateQuery.CheckConditions("PLAYER_WEARING_HAT MMMLittleWitchHat").ToString());
            monitor.Log(GameStateQuery.CheckConditions("PLAYER_WEARING_SHIRT 1215").ToString());
            monitor.Log(GameStateQuery.CheckConditions("PLAYER_WEARING_RING 1215").ToString());
            monitor.Log(GameStateQuery.CheckConditions("PLAYER_WEARING_BOOTS 1215").ToString());
            monitor.Log(GameStateQuery.CheckConditions("PLAYER_WEARING_PANTS 1215").ToString());
        }

        /// <summary>
        /// Logs the item id in each equipment slot of the current player. Every id starts as the
        /// literal text "null", so an empty slot prints "null" and not a blank line.
        /// </summary>
        private void ShowWornItems(string command, string[] args)
        {
            string itemIdShirt = "null";
            string itemIdPants = "null";
            string itemIdBoots = "null";
            string itemIdHat = "null";
            string itemIdLeftRing = "null";
            string itemIdRightRing = "null";

            // The ?. guard covers a missing net field, and the != null check covers an empty slot.
            // Both must pass before ItemId is read, or the read would throw.
            if (Game1.player.shirtItem?.Value != null)
                itemIdShirt = Game1.player.shirtItem.Value.ItemId;

            if (Game1.player.pantsItem?.Value != null)
                itemIdPants = Game1.player.pantsItem.Value.ItemId;

            if (Game1.player.boots?.Value != null)
                itemIdBoots = Game1.player.boots.Value.ItemId;

            if (Game1.player.hat?.Value != null)
                itemIdHat = Game1.player.hat?.Value.ItemId;

            if (Game1.player.leftRing?.Value != null)
                itemIdLeftRing = Game1.player.leftRing.Value.ItemId;

            if (Game1.player.rightRing?.Value != null)
                itemIdRightRing = Game1.player.rightRing.Value.ItemId;

            Monitor.Log($"Shirt: {itemIdShirt}");
            Monitor.Log($"Pants: {itemIdPants}");
            Monitor.Log($"Boots: {itemIdBoots}");
            Monitor.Log($"Hat: {itemIdHat}");
            Monitor.Log($"Left Ring: {itemIdLeftRing}");
            Monitor.Log($"Right Ring: {itemIdRightRing}");
        }
        /// <summary>
        /// Echoes the command name and each argument, builds a DynamicDialogueCode token from the
        /// first two arguments, and parses that token 1000 times, logging each result. For example,
        /// arguments foo and bar give the text "[DynamicDialogueCode foo bar]", and ParseText
        /// resolves the bracketed token into its output text.
        /// </summary>
        private void DD(string command, string[] args)
        {

            Monitor.Log("Arg1:" + command);
            for(int x = 0; x < args.Length; x++)
            {
                Monitor.Log("arg2:" + args[x]);
            }
            // Only args[0] and args[1] are read here, so at least two arguments must be given or
            // indexing throws.
            string output = "[DynamicDialogueCode " + args[0] + " "
                + args[1] + "]";

            // Repeated parsing shows how the token's output varies from one call to the next. The
            // count is fixed at 1000 whatever the arguments are.
            for (int x = 0; x < 1000; x++) { 
                monitor.Log(TokenParser.ParseText(output));
            }
        }
        /// <summary>
        /// Parses a fixed DynamicDialogueCode token 100 times for a single named character and logs
        /// each result. Nothing is logged when that character is not present in the game.
        /// </summary>
        private void DDD(string command, string[] args)
        {
            if (Game1.getCharacterFromName("Anubia") == null) return;
            string output = "[DynamicDialogueCode Anubia prose/fanclub/events/friendship/weather/friends]";

            for (int x = 0; x < 100; x++)
            {
                monitor.Log(TokenParser.ParseText(output));
            }
        }

        /// <summary>
        /// Patches vanilla Event, DialogueBox and Game1 methods with handlers in ObjectPatches.
        /// This Harmony instance is keyed by the mod's registry id. Where a handler is a prefix,
        /// Harmony skips the original method whenever the prefix returns false.
        /// </summary>
        public static void Harmony()//patches
        {
            // The type HarmonyLib.Harmony is used here inside a method that has the same name.
            // This works because a new expression can only name a type.
            var harmony = new Harmony(helper.ModRegistry.ModID);
            harmony.Patch(
               original: AccessTools.Method(typeof(Event), nameof(Event.exitEvent), new Type[] { }),
               postfix: new HarmonyMethod(typeof(ObjectPatches), "exitEvent_Postfix")
            );
            harmony.Patch(
              original: AccessTools.Method(typeof(Event), "CheckForNextCommand"),
              prefix: new HarmonyMethod(typeof(ObjectPatches), "CheckForNextCommand_Prefix")
            );/*seemingly run event update, using harmony for hijacking*/
            harmony.Patch(
               original: AccessTools.Method(typeof(DialogueBox), nameof(DialogueBox.drawBox), new Type[] { typeof(SpriteBatch), typeof(int), typeof(int), typeof(int), typeof(int) }),
               prefix: new HarmonyMethod(typeof(ObjectPatches), "prefixDialogBoxDrawBox")
            );/*dialogbox process*/
            harmony.Patch(
               original: AccessTools.Method(typeof(DialogueBox), nameof(DialogueBox.drawPortrait), new Type[] { typeof(SpriteBatch) }),
               prefix: new HarmonyMethod(typeof(ObjectPatches), "prefixDialogBoxDrawPortrait")
            );/*dialogbox process*/
            harmony.Patch(
               original: AccessTools.Method(typeof(DialogueBox), nameof(DialogueBox.draw), new Type[] { typeof(SpriteBatch) }),
               prefix: new HarmonyMethod(typeof(ObjectPatches), nameof(ObjectPatches.prefixDialogBoxDraw))
            );
            harmony.Patch(
               original: AccessTools.Method(typeof(DialogueBox), nameof(DialogueBox.update), new Type[] { typeof(GameTime) }),
               prefix: new HarmonyMethod(typeof(ObjectPatches), "prefixDialogBoxUpdate")
            );/*dialogbox process*/
            harmony.Patch(
               original: AccessTools.Method(typeof(DialogueBox), nameof(DialogueBox.receiveRightClick), new Type[] { typeof(int), typeof(int), typeof(bool) }),
               prefix: new HarmonyMethod(typeof(ObjectPatches), "prefixReceiveRightClick")
            );/*dialogbox process*/
            harmony.Patch(
               original: AccessTools.Method(typeof(DialogueBox), nameof(DialogueBox.receiveLeftClick), new Type[] { typeof(int), typeof(int), typeof(bool) }),
               prefix: new HarmonyMethod(typeof(ObjectPatches), nameof(ObjectPatches.prefixReceiveLeftClick))
            );/*dialogbox process*/
            harmony.Patch(
               original: AccessTools.Method(typeof(DialogueBox), nameof(DialogueBox.receiveKeyPress), new Type[] { typeof(Keys) }),
               prefix: new HarmonyMethod(typeof(ObjectPatches), "prefixReceiveKeyPress")
            );/*dialogbox process*/
            // The prefix runs before the game opens dialogue for an NPC, so it can act before the
            // dialogue box is created.
            harmony.Patch(
               original: AccessTools.Method(typeof(Game1), nameof(Game1.drawDialogue), new Type[] { typeof(NPC) }),
               prefix: new HarmonyMethod(typeof(ObjectPatches), "Game1_drawDialogue_prefix")
            );//for black background


        }

        /// <summary>
        /// Maps event script command names, event precondition keys, a tile action and trigger
        /// actions to their handlers. An alias only adds another name for an existing command, so
        /// both names run the same handler with the same registration.
        /// </summary>
        private static void RegisterCommands()
        {
            Event.RegisterCommand("cg", Commands.DoCG);
            // vn is an alias for cg, so event scripts may use either name.
            Event.RegisterCommandAlias("vn", "cg");
            Event.RegisterCommand("cgClear", Commands.DoCGClear);
            Event.RegisterCommandAlias("vnClear", "cgClear");
            Event.RegisterCommand("setCGFade", Commands.SetCGFade);
            Event.RegisterCommand("cgAnim", Commands.DoCGAnimation);
            Event.RegisterCommandAlias("cgAnimate", "cgAnim");
            Event.RegisterCommandAlias("cgAnimation", "cgAnim");
            Event.RegisterCommand("var", Commands.DoVar);
            Event.RegisterCommand("class", Commands.DoClass);
            Event.RegisterCommand("add", Commands.DoAdd);
            Event.RegisterCommand("sum", Commands.DoSum);
            Event.RegisterCommand("varAppend", Commands.DoVarAppend);
            Event.RegisterCommandAlias("append", "varAppend");
            Event.RegisterCommand("array", Commands.DoArray);
            Event.RegisterCommand("arrayAdd", Commands.DoArrayAdd);
            Event.RegisterCommand("arrayRemove", Commands.DoArrayRemove);
            Event.RegisterCommand("arraySep", Commands.DoArraySep);
            Event.RegisterCommandAlias("arraySeperator", "arraySep");
            Event.RegisterCommandAlias("arraySeparator", "arraySep");
            // Four spellings (arraySep, arraySeperator, arraySeparator and arraySepSpace) all
            // reach DoArraySep. Any difference between them can only come from the handler reading
            // the arguments.
            Event.RegisterCommandAlias("arraySepSpace", "arraySep");
            Event.RegisterCommand("for", Commands.DoFor);
            Event.RegisterCommand("foreach", Commands.DoForeach);
            Event.RegisterCommand("if", Commands.DoIf);
            Event.RegisterCommand("ifClass", Commands.DoIfClass);
            // ifClassNull is only an alias, so DoIfClass serves it too.
            Event.RegisterCommandAlias("ifClassNull", "ifClass");
            Event.RegisterCommand("ifChar", Commands.DoIfChar);
            Event.RegisterCommand("ifFlag", Commands.DoIfFlag);
            Event.RegisterCommand("ifMod", Commands.DoIfMod);
            Event.RegisterCommand("ifItem", Commands.DoIfItem);
            Event.RegisterCommand("ifRandom", Commands.DoIfRandom);
            Event.RegisterCommand("gsq", Commands.DoGameStateQuery);
            Event.RegisterCommand("else", Commands.DoElse);
            Event.RegisterCommand("addAnswer", Commands.DoAddAnswer);
            Event.RegisterCommand("dynamicQuestion", Commands.DoDynamicQuestion);
            Event.RegisterCommand("clearDynamicQuestion", Commands.DoClearDynamicQuestion);
            Event.RegisterCommand("parseCommands", Commands.DoParseCommands);
            Event.RegisterCommand("clearRandomEvent", Commands.DoClearRandomEvent);
            Event.RegisterCommandAlias("clearRandomEvents", "clearRandomEvent");
            Event.RegisterCommand("addRandomEvent", Commands.DoAddRandomEvent);
            Event.RegisterCommand("switchRandomEvent", Commands.DoSwitchRandomEvent);
            Event.RegisterCommand("gotoEvent", Commands.DoGotoEvent);
            Event.RegisterCommand("setGotoEvent", Commands.DoSetGotoEvent);
            Event.RegisterCommand("spriteObject", Commands.DoSpriteObject);
            Event.RegisterCommandAlias("addTemporaryAnimatedSpriteObject", "spriteObject"); // mapsprite.
            Event.RegisterCommand("func", Commands.DoFunc);
            Event.RegisterCommandAlias("funcTemp", "func");
            Event.RegisterCommand("parseTokens", Commands.DoParseTokens);
            Event.RegisterCommandAlias("parseToken", "parseTokens");
            Event.RegisterCommand("endTeleport", Commands.DoEndTeleport);
            Event.RegisterCommand("viewportMoveTo", Commands.DoViewportMoveTo);
            Event.RegisterCommandAlias("moveCamera", "viewportMoveTo");//in place of vanilla moveCamera
            Event.RegisterCommand("speakRandom", Commands.DoSpeakRandom);
            Event.RegisterCommand("tempActor", Commands.DoTempActor);
            Event.RegisterCommand("showFrameWithFlip", Commands.DoShowFrameWithFlip);
            Event.RegisterCommand("haltCharacter", Commands.DoHaltCharacter);
            Event.RegisterCommand("openAllDoors", Commands.DoOpenAllDoors);
            Event.RegisterCommand("animateName", Commands.DoAnimateName);
            Event.RegisterCommand("print", Commands.DoPrint);
            // Five print variants are aliases of one command. If DoPrint picks a log level by
            // name, it must read that from the arguments it is given.
            Event.RegisterCommandAlias("printDebug", "print");
            Event.RegisterCommandAlias("printInfo", "print");
            Event.RegisterCommandAlias("printWarn", "print");
            Event.RegisterCommandAlias("printAlert", "print");
            Event.RegisterCommandAlias("printError", "print");
            Event.RegisterCommand("printClass", Commands.DoPrintClass);
            Event.RegisterCommand("printAllVars", Commands.DoPrintAllVars);
            Event.RegisterCommand("puppet", Commands.DoPuppet);
            Event.RegisterCommand("puppetPosition", Commands.DoPuppetPosition); //position x y scalex scaley depth || position x y scale depth || x y sourcerectx sourcerecty sourcerectwidth sourcerectheight scalex scaley flip depth
            Event.RegisterCommand("puppetFrame", Commands.DoPuppetFrame);
            Event.RegisterCommand("puppetDefineAnimation", Commands.DoPuppetDefineAnimation);
            Event.RegisterCommand("puppetAnimate", Commands.DoPuppetAnimate);
            Event.RegisterCommand("puppetFlip", Commands.DoPuppetFlip);
            Event.RegisterCommand("puppetRotateTo", Commands.DoPuppetRotateTo);
            Event.RegisterCommand("puppetScale", Commands.DoPuppetScale);
            Event.RegisterCommand("puppetShow", Commands.DoPuppetShow);
            Event.RegisterCommandAlias("puppetClear", "puppetShow");
            Event.RegisterCommandAlias("puppetHide", "puppetShow");
            Event.RegisterCommand("puppetBoil", Commands.DoPuppetBoilAnimation);
            // puppetFade and puppetFadeIn are each registered directly to DoPuppetFade, while
            // puppetFadeOut reaches the same method as an alias of puppetFade.
            Event.RegisterCommand("puppetFade", Commands.DoPuppetFade);
            Event.RegisterCommand("puppetFadeIn", Commands.DoPuppetFade);
            Event.RegisterCommandAlias("puppetFadeOut", "puppetFade");
            Event.RegisterCommand("puppetFront", Commands.DoPuppetFront);
            // These short names are aliases for the command names beginSimultaneousCommand and
            // endSimultaneousCommand, so sim, unsim and endsim resolve to whatever those commands
            // do.
            Event.RegisterCommandAlias("sim", "beginSimultaneousCommand");
            Event.RegisterCommandAlias("unsim", "endSimultaneousCommand");
            Event.RegisterCommandAlias("endsim", "endSimultaneousCommand");

            // Both the false key and the null key map to ReturnFalse, so an event that lists
            // either precondition fails that check.
            Event.RegisterPrecondition("false", Preconditions.ReturnFalse);
            Event.RegisterPrecondition("null", Preconditions.ReturnFalse);
            Event.RegisterPrecondition("ifChar", Preconditions.CheckIfChar);
            Event.RegisterPrecondition("ifMod", Preconditions.CheckIfMod);
            Event.RegisterPrecondition("ifModAll", Preconditions.CheckIfModAll);
            Event.RegisterPrecondition("ifModAny", Preconditions.CheckIfModAny);
            Event.RegisterPrecondition("visitedLocation", Preconditions.CheckVisitedLocation);

            // Tile actions, trigger actions and event commands are kept in separate registries.
            // Registering cg in each of them therefore causes no clash.
            GameLocation.RegisterTileAction("cg", CGManager.TileAction_CG);

            TriggerActionManager.RegisterAction("cg", CGManager.Action_CG);
            // Trigger actions registered here can be named from trigger data, which reaches the
            // puppet system outside events.
            TriggerActionManager.RegisterAction("puppets", PuppetManager.Action_Puppets);
            
        }
    }
}
