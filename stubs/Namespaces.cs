// Stand-in for the game's and the mod loader's smaller namespaces, not the real ones: only what the mod calls.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StardewValley;
using StardewValley.Delegates;

namespace StardewModdingAPI.Events
{
    public class IModEvents
    {
        public IGameLoopEvents GameLoop = new();
        public IPlayerEvents Player = new();
        public IDisplayEvents Display = new();
        public IInputEvents Input = new();
    }

    public class IGameLoopEvents
    {
        public EventHandler<GameLaunchedEventArgs> GameLaunched;
        public EventHandler<UpdateTickedEventArgs> UpdateTicked;
    }

    public class IPlayerEvents
    {
        public EventHandler<WarpedEventArgs> Warped;
    }

    public class IDisplayEvents
    {
        public EventHandler<RenderingHudEventArgs> RenderingHud;
        public EventHandler<RenderedHudEventArgs> RenderedHud;
    }

    public class IInputEvents
    {
        public EventHandler<ButtonPressedEventArgs> ButtonPressed;
    }

    public class GameLaunchedEventArgs : EventArgs { }
    public class UpdateTickedEventArgs : EventArgs { }
    public class WarpedEventArgs : EventArgs { }
    public class ButtonPressedEventArgs : EventArgs { }

    public class RenderingHudEventArgs : EventArgs
    {
        public SpriteBatch SpriteBatch => Game1.spriteBatch;
    }

    public class RenderedHudEventArgs : RenderingHudEventArgs { }
}

namespace StardewValley.Delegates
{
    public delegate void EventCommandDelegate(Event @event, string[] args, EventContext context);
    public delegate bool EventPreconditionDelegate(GameLocation location, string eventId, string[] args);
    public delegate bool GameStateQueryDelegate(string[] query, GameStateQueryContext context);
    public delegate bool TriggerActionDelegate(string[] args, TriggerActionContext context, out string error);

    public class EventContext
    {
        public GameLocation Location;
    }

    public class GameStateQueryContext
    {
        public Farmer Player;
    }

    public class TriggerActionContext { }
}

namespace StardewValley.TokenizableStrings
{
    public delegate bool TokenParserDelegate(string[] query, out string replacement, Random random, Farmer player);

    public static class TokenParser
    {
        private static Dictionary<string, TokenParserDelegate> parsers = new(StringComparer.OrdinalIgnoreCase);

        public static void RegisterParser(string key, TokenParserDelegate parser) => parsers[key] = parser;

        // Replaces each [Key args] whose parser succeeds; any other is left as it is.
        public static string ParseText(string text) => Regex.Replace(text, @"\[([^\[\]]+)\]", m =>
        {
            var query = ArgUtility.SplitBySpaceQuoteAware(m.Groups[1].Value);
            return parsers.TryGetValue(query[0], out var parser) && parser(query, out var replacement, Game1.random, Game1.player) ? replacement : m.Value;
        });
    }
}

namespace StardewValley.Triggers
{
    public static class TriggerActionManager
    {
        private static Dictionary<string, TriggerActionDelegate> actions = new(StringComparer.OrdinalIgnoreCase);

        public static void RegisterAction(string name, TriggerActionDelegate action) => actions[name] = action;

        public static bool TryRunAction(string action, out string error)
        {
            var args = ArgUtility.SplitBySpaceQuoteAware(action);
            error = "unknown action " + args[0];
            return actions.TryGetValue(args[0], out var run) && run(args, new TriggerActionContext(), out error);
        }
    }
}

namespace StardewValley.Menus
{
    // A blank box; its text goes to the log when it opens. Any click or key closes it.
    public class DialogueBox
    {
        private int x, y, width;

        public void draw(SpriteBatch b)
        {
            width = Math.Min(1200, Game1.uiViewport.Width);
            x = (Game1.uiViewport.Width - width) / 2;
            y = Game1.uiViewport.Height - 300;
            drawBox(b, x, y, width - 300, 280);
            drawPortrait(b);
        }

        public void drawBox(SpriteBatch b, int xPos, int yPos, int boxWidth, int boxHeight) => b.Draw(Game1.staminaRect, new Rectangle(xPos, yPos, boxWidth, boxHeight), Color.Wheat);
        public void drawPortrait(SpriteBatch b) => b.Draw(Game1.staminaRect, new Rectangle(x + width - 280, y, 280, 280), Color.SaddleBrown);
        /// <summary>
        /// Empty in this stub; the game's dialogue box uses update to reveal its text over time.
        /// </summary>
        public void update(GameTime time) { }
        /// <summary>
        /// In the game, a left click moves to the next page of dialogue before closing; this stub
        /// closes the box at once.
        /// </summary>
        public void receiveLeftClick(int x, int y, bool playSound = true) => Game1.activeClickableMenu = null;
        public void receiveRightClick(int x, int y, bool playSound = true) => Game1.activeClickableMenu = null;
        public void receiveKeyPress(Keys key) => Game1.activeClickableMenu = null;
    }
}

namespace Netcode
{
    public class NetRef<T>
    {
        /// <summary>
        /// A plain field here, without the change tracking and network sync of Netcode's NetRef.
        /// </summary>
        public T Value;
    }
}

namespace xTile.Dimensions
{
    public struct Rectangle(int x, int y, int width, int height)
    {
        public int X = x, Y = y, Width = width, Height = height;
    }
}
