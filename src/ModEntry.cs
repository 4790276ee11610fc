/*
 * Hooks CG display into the game after launch: any warp clears the shown image, and the cg console
 * command shows its first argument with a black backdrop, scale 1 and closing by input allowed.
 */
using HarmonyLib;
using StardewCGEvents.Patches;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using System;
using static Microsoft.Xna.Framework.Graphics.SpriteBatch;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Xml.Schema;

namespace StardewCGEvents
{
    /// <summary>The mod entry point.</summary>
    public partial class ModEntry : Mod
    {
        private void Game_Launched(object sender, GameLaunchedEventArgs e)
        {
            Helper.Events.Player.Warped += this.Player_Warped;

            Helper.ConsoleCommands.Add("cg", "show black screen", StartCG);
        }

        private void Player_Warped(object sender, EventArgs e)
        {
            CGManager.CGClear();
        }

        private void StartCG(string command, string[] args)
        {
            // args[0] may be an asset name under CG or a color name.
            CGManager.ShowCG(args[0], false, 1f, true);
        }
    }
}
