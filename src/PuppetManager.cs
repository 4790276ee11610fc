/*
 * Keeps a table of named puppets that event commands create and change. Each update tick moves
 * every puppet's alpha, rotation and frame, and the shown puppets are drawn after the HUD in order
 * of depth. Fades and turns store a target and a speed per millisecond; Approach steps toward the
 * target each tick and clamps, so the value never overshoots. Frames index into a grid of
 * source-sized cells across the texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.Delegates;

namespace StardewCGEvents
{
    /// <summary>A named screen-space sprite drawn over the CG.</summary>
    internal class Puppet
    {
        public Texture2D Texture;
        public Vector2 Position;
        public Rectangle Source;
        public Vector2 Scale = Vector2.One;
        public float Rotation, RotationTo, RotationSpeed;
        public float Alpha = 1f, AlphaTo = 1f, AlphaSpeed;
        public float Depth;
        public bool Flip, Shown = true;
        public Dictionary<string, (int ms, int[] frames)> Animations = new();
        private int[] frames;
        private int frameMs, frameIndex;
        private bool loop, boil;
        private float frameTimer;

        // Frames are laid left to right, row by row, in the source's size.
        public void SetFrame(int frame)
        {
            // Example: a 128-wide texture with a 32-wide source has 4 columns, so frame 5 lands at
            // x 32 one row down. Max(1, …) stops a source wider than the texture from dividing by
            // zero.
            int columns = Math.Max(1, Texture.Width / Source.Width);
            Source.X = frame % columns * Source.Width;
            Source.Y = frame / columns * Source.Height;
        }

        public void Play(int[] frames, int ms, bool loop, bool boil)
        {
            (this.frames, frameMs, this.loop, this.boil, frameIndex, frameTimer) = (frames, ms, loop, boil, 0, 0f);
            // The first frame shows at once and the timer restarts at zero.
            SetFrame(frames[0]);
        }

        public void Update(float ms)
        {
            Alpha = PuppetManager.Approach(Alpha, AlphaTo, AlphaSpeed, ms);
            Rotation = PuppetManager.Approach(Rotation, RotationTo, RotationSpeed, ms);
            // Only frame stepping waits for the timer; fades and turns advance every tick. Until
            // Play is called, frames is null and the current frame stays.
            if (frames == null || (frameTimer += ms) < frameMs) return;
            frameTimer = 0f;
            int n = frames.Length;
            // A boil switches to a random other frame of the list.
            frameIndex = boil ? (frameIndex + 1 + Game1.random.Next(Math.Max(1, n - 1))) % n : loop ? (frameIndex + 1) % n : Math.Min(frameIndex + 1, n - 1);
            SetFrame(frames[frameIndex]);
        }
    }

    internal static class PuppetManager
    {
        internal static Dictionary<string, Puppet> puppets = new();

        public static void Init(IModHelper helper)
        {
            helper.Events.GameLoop.UpdateTicked += (s, e) =>
            {
                foreach (var p in puppets.Values)
                    p.Update((float)Game1.currentGameTime.ElapsedGameTime.TotalMilliseconds);
            };
            helper.Events.Display.RenderedHud += Display_RenderedHud;
        }

        private static void Display_RenderedHud(object sender, RenderedHudEventArgs e)
        {
            // Depth orders the drawing only; the layer depth passed is 0. The origin is the
            // source's centre, so Position is where that centre lands and rotation turns about it.
            foreach (var p in puppets.Values.Where(p => p.Shown).OrderBy(p => p.Depth))
                e.SpriteBatch.Draw(p.Texture, p.Position, p.Source, Color.White * p.Alpha, p.Rotation, p.Source.Size.ToVector2() / 2f, p.Scale, p.Flip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
        }

        // Units a millisecond to go from one value to another in ms; 0 means at once.
        internal static float Speed(float from, float to, float ms) => ms > 0 ? Math.Abs(to - from) / ms : 0f;

        internal static float Approach(float value, float to, float speed, float ms) =>
            speed <= 0 ? to : value < to ? Math.Min(to, value + speed * ms) : Math.Max(to, value - speed * ms);

        internal static bool Action_Puppets(string[] args, TriggerActionContext context, out string error)
        {
            error = null;
            // Case-insensitive, so "puppets Clear" also works; any other argument returns the
            // usage error.
            if (args.ElementAtOrDefault(1)?.ToLower() == "clear")
            {
                puppets.Clear();
                return true;
            }
            error = "usage: puppets clear";
            return false;
        }
    }
}
