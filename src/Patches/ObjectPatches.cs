using StardewModdingAPI;
using StardewValley;

namespace StardewCGEvents.Patches
{
    /// <summary>The Harmony patches that ModEntry applies; they act while a CG shows.</summary>
    internal static class ObjectPatches
    {
        // The patches read only the managers' static state.
        public static void Init(IModHelper helper)
        {
        }

        public static void exitEvent_Postfix()
        {
            CGManager.OnExitEvent();
            PuppetManager.puppets.Clear();
            foreach (var name in Commands.tempFuncs)
                Commands.funcs.Remove(name);
            Commands.tempFuncs.Clear();
            Commands.answers.Clear();
            if (Commands.gotoEvent is string id)
            {
                Commands.gotoEvent = null;
                Game1.PlayEvent(id, false, false);
            }
        }

        // The event waits while a CG animation started with wait runs.
        public static bool CheckForNextCommand_Prefix() => !(CGManager.Animating && CGManager.progressEventWhenAnimationDone);

        public static bool prefixReceiveRightClick()
        {
            if (!CGManager.ShowingCg) return true;
            CGManager.ToggleText();
            return false;
        }

        // While the text is hidden a click or key brings it back instead of advancing the dialogue.
        public static bool prefixReceiveLeftClick()
        {
            if (!CGManager.hideText) return true;
            CGManager.ToggleText();
            return false;
        }

        public static bool prefixReceiveKeyPress() => prefixReceiveLeftClick();

        public static bool prefixDialogBoxDraw() => !CGManager.hideText;

        public static bool prefixDialogBoxUpdate() => !CGManager.hideText;

        public static bool prefixDialogBoxDrawPortrait() => !CGManager.ShowingVn;

        // VN mode has no portrait, so the box spans the screen's width.
        public static void prefixDialogBoxDrawBox(ref int xPos, ref int boxWidth)
        {
            if (!CGManager.ShowingVn) return;
            xPos = 0;
            boxWidth = Game1.uiViewport.Width;
        }

        public static void Game1_drawDialogue_prefix()
        {
            CGManager.hideText = false;
        }
    }
}
