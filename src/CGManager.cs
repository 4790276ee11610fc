/*
 * Shows full-screen images, solid colors or frame animations over the HUD, and cross-fades away
 * from the previous image. Init hooks three SMAPI events: UpdateTicked advances the animation,
 * fade and idle-mouse timers through Update, RenderingHud draws through drawAboveAlwaysFront, and
 * ButtonPressed may close the image. ShowCG is the entry that tile actions, trigger actions and
 * animation frames all reach: it moves the current image into the previous slot, picks an asset or
 * a named color, and computes the layout. CGClear ends display by nulling the names, which stops
 * drawing, and stamps closedTime so the two actions ignore a reopen within 100 ms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StardewModdingAPI;
using StardewValley;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using StardewValley.Delegates;
using StardewModdingAPI.Events;

namespace StardewCGEvents
{
    /// <summary>
    /// All state is static, so one image or animation is shown at a time and every caller shares
    /// it.
    /// </summary>
    internal static class CGManager
    {
        /// <summary>
        /// Texture drawn each frame for the current image; for a named color or a missing asset it
        /// is a 1x1 texture stretched over DestRect.
        /// </summary>
        private static Texture2D cgTexture;
        /// <summary>
        /// Texture of the image shown before the current one, drawn over it while fadeTimer is
        /// positive so it fades away.
        /// </summary>
        private static Texture2D cgTexturePrev;
        // Whether each texture was made here; a loaded one belongs to the content manager.
        private static bool ownTexture, ownTexturePrev;
        /// <summary>
        /// 1x1 texture that ShowCG fills with black, stretched over the whole UI viewport as a
        /// backdrop unless transparent is set.
        /// </summary>
        private static Texture2D backTexture = new Texture2D(Game1.graphics.GraphicsDevice, 1, 1);
        /// <summary>
        /// Where the image lands on screen, rebuilt by ChangeScreenSize from imageWidth,
        /// imageHeight, cgScale and the viewport.
        /// </summary>
        public static Rectangle DestRect;
        /// <summary>
        /// Name of the current image; null means nothing is shown, and drawing also skips a blank
        /// or whitespace name.
        /// </summary>
        private static string cg;
        private static string cgPrev;
        /// <summary>
        /// Logical size used for layout: the asset's pixel size, 1920x1080 for a named color, or
        /// 1x1 when nothing was found.
        /// </summary>
        private static int imageWidth;
        private static int imageHeight;
        private const float GAME_TO_VIEWPORT_RATIO = 1.0f;
        public static float Scale { get; set; }

        public enum Mode { CG, VN };
        public static Mode mode = Mode.CG;
        public static float FADE_TIMER_VN_DEFAULT = 0.5f;

        public static bool ShowingCg => cg != null;
        public static bool ShowingVn => ShowingCg && mode == Mode.VN;

        /// <summary>
        /// Set by Animate and cleared by CGClear or CancelAnimationIfActive; while set, Update
        /// steps through frames.
        /// </summary>
        public static bool Animating = false;
        private static bool transparent = false;
        public static bool allowClosingCGThroughInput = false;
        public static float cgScale = 1f;
        /// <summary>
        /// Game time in milliseconds of the last CGClear; the tile and trigger actions do nothing
        /// when called within 100 ms after it.
        /// </summary>
        public static double closedTime = 0;
        private static Point mousePos = Point.Zero;
        /// <summary>
        /// Seconds the mouse has stayed at one position; any movement resets it.
        /// </summary>
        private static float mouseStillTimer = 0f;
        public static bool canHideText = false;
        /// <summary>
        /// Fade length captured by the latest ShowCG, used as the divisor of the fade alpha so it
        /// runs from 1 down to 0.
        /// </summary>
        public static float thisFadeTimerStart = 0f;
        public static float fadeTimer = 0f;
        /// <summary>
        /// Fade length for ShowCG calls that pass none; set by SetStartingFade and reset to 0 by
        /// CGClear.
        /// </summary>
        public static float fadeTimerStart = 0f;
        public static bool hasSetFade = false;

        public static void Init(IModHelper helper)
        {
            helper.Events.Display.RenderingHud += Display_RenderingHud;
            helper.Events.Input.ButtonPressed += Input_ButtonPressed;
            helper.Events.GameLoop.UpdateTicked += Game_Updated;
        }
        private static void Game_Updated(object sender, UpdateTickedEventArgs e)
        {
            Update((float)Game1.currentGameTime.ElapsedGameTime.TotalSeconds);
        }
        private static void Display_RenderingHud(object sender, RenderingHudEventArgs e)
        {
            drawAboveAlwaysFront(e.SpriteBatch);
        }
        public static bool hideText = false;
        /// <summary>
        /// Seconds left before hidden text may be shown again; Update counts it down with no floor.
        /// </summary>
        public static float debounceTimer = 0f;
        /// <summary>
        /// Hiding starts a 0.15 s debounce, and unhiding is ignored until Update has run it down,
        /// so two toggles inside that window leave the text hidden. When the current image cannot
        /// hide text, such as a solid color, text is forced visible.
        /// </summary>
        public static void ToggleText()
        {
            if (!canHideText)
            {
                hideText = false;
            } else if (hideText && debounceTimer <= 0)
            {
                hideText = !hideText;
            } else if (!hideText)
            {
                debounceTimer = 0.15f;
                hideText = !hideText;
            }
        }
        /// <summary>
        /// args[1] names the image, optional args[2] sets transparency (default false) and args[3]
        /// the scale (default 1). Returns true on every path, including when it does nothing
        /// because the name is absent or a CG closed less than 100 ms ago.
        /// </summary>
        public static bool TileAction_CG(GameLocation location, string[] args, Farmer player, Point tile)
        {
            ModEntry.monitor.Log(closedTime.ToString(), LogLevel.Trace);
            if (closedTime + 100 >= Game1.currentGameTime.TotalGameTime.TotalMilliseconds)
            {
                return true;
            }
            if (args.Length <= 1)
            {
                return true;
            }
            bool transparent = ArgUtility.GetBool(args, 2, false);
            float scale = ArgUtility.GetFloat(args, 3, 1f);
            ShowCG(args[1], transparent, scale, true);
            return true;
        }
        /// <summary>
        /// Trigger-action form of TileAction_CG with the same arguments and 100 ms guard; error is
        /// always null and the result always true.
        /// </summary>
        internal static bool Action_CG(string[] args, TriggerActionContext context, out string error)
        {
            error = null;
            if (closedTime + 100 >= Game1.currentGameTime.TotalGameTime.TotalMilliseconds)
            {
                return true;
            }
            if (args.Length <= 1)
            {
                return true;
            }
            bool transparent = ArgUtility.GetBool(args, 2, false);
            float scale = ArgUtility.GetFloat(args, 3, 1f);
            ShowCG(args[1], transparent, scale, true);
            return true;
        }
        internal static void OnExitEvent()
        {
            // Clearing waits 1500 ms, so the image stays on screen that long after the event
            // exits.
            DelayedAction.functionAfterDelay(CGClear, 1500);
        }
        private static void Input_ButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            // Any button closes the image, but only when the latest ShowCG allowed it; animation
            // frames never do.
            if (cg != null)
                if (allowClosingCGThroughInput)
                    CGClear();
            return;
        }
        /// <summary>
        /// Textures are left in place: nulling cg alone stops drawing, and nulling cgPrev means the
        /// next image appears without a crossfade.
        /// </summary>
        internal static void CGClear()
        {
            Animating = false;
            closedTime = Game1.currentGameTime.TotalGameTime.TotalMilliseconds;
            cg = null;
            cgPrev = null;
            // A fade set by SetStartingFade therefore lasts only until the CG closes.
            fadeTimerStart = 0f;
            mode = Mode.CG;
            hideText = false;
            hasSetFade = false;
            debounceTimer = 0f;
        }

        /// <summary>
        /// A fadeTimer argument overrides fadeTimerStart for this call only. The old name and
        /// texture move to the previous slot before the new one is chosen, and the crossfade draws
        /// from that slot.
        /// </summary>
        public static void ShowCG(string cgName, bool transparent, float scale, bool allowClosingInput, float? fadeTimer = null)
        {
            hideText = false;
            if (fadeTimer != null) CGManager.fadeTimer = (float)fadeTimer;
            else CGManager.fadeTimer = fadeTimerStart;
            thisFadeTimerStart = CGManager.fadeTimer;
            allowClosingCGThroughInput = allowClosingInput;
            CGManager.transparent = transparent;
            cgScale = scale;
            cgPrev = cg;
            cg = cgName;
            if (ownTexturePrev) cgTexturePrev.Dispose();
            cgTexturePrev = cgTexture;
            ownTexturePrev = ownTexture;
            // A fresh 1x1 texture is made on every call; SetTextureFromColor fills it, while an
            // asset load disposes and replaces it. It is disposed once no longer shown or fading.
            cgTexture = new Texture2D(Game1.graphics.GraphicsDevice, 1, 1);
            ownTexture = true;
            backTexture.SetData(new[] { Color.Black });
            // Asset lookup comes first, so an asset named like a color wins over the color.
            if (!SetCGTexture(cgName))
            {
                ModEntry.monitor.Log("Missing CG in CGManager ShowCG(): " + cgName, LogLevel.Error);
                // Fallback is gray with a 1x1 size, so layout makes a square as tall as the
                // viewport times the scale, e.g. 720x720 centered at X 280 in a 1280x720 viewport.
                cgTexture.SetData(new[] { Color.Gray });
                imageWidth = 1;
                imageHeight = 1;
            }
            
            ChangeScreenSize();
        }
        public static bool SetCGTexture(string cgName)
        {
            if (SetTextureFromName(cgName))
                return true;
            else if (SetTextureFromColor(cgName))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Looks up CG\name in the temporary content manager; on success the 1x1 texture made by
        /// ShowCG is disposed and replaced, and text hiding is enabled.
        /// </summary>
        public static bool SetTextureFromName(string cgName)
        {
            if (Game1.temporaryContent.DoesAssetExist<Texture2D>("CG\\"+cgName))
            {
                cgTexture.Dispose();
                cgTexture = Game1.temporaryContent.Load<Texture2D>("CG\\"+cgName);
                ownTexture = false;
                imageWidth = cgTexture.Width;
                imageHeight = cgTexture.Height;
                canHideText = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Names accepted as solid colors, matched case-insensitively through ToLower; both
        /// spellings of gray give the same color.
        /// </summary>
        private static Dictionary<string, Color> colors = new Dictionary<string, Color>() {
            {"black", Color.Black },{"white", Color.White },{"gray", Color.Gray },{"grey", Color.Gray },{"yellow", Color.Yellow },
            {"red", Color.Red},{"green", Color.Green},{"blue", Color.Blue},{"pink", Color.Pink},{"purple", Color.Purple},{"cyan", Color.Cyan}
        };
        /// <summary>
        /// The 1x1 texture gets the color and a 1920x1080 logical size: in a 1280x720 viewport at
        /// scale 1, Scale is 720/1080 and DestRect is 1280x720 at 0,0. Text hiding is turned off
        /// for colors.
        /// </summary>
        public static bool SetTextureFromColor(string cgName)
        {
            if (colors.ContainsKey(cgName.ToLower()))
            {
                var color = colors[cgName.ToLower()];
                cgTexture.SetData(new[] { color });
                imageWidth = 1920;
                imageHeight = 1080;
                canHideText = false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stops stepping frames without clearing the image or advancing the event, so the last
        /// frame stays on screen.
        /// </summary>
        internal static void CancelAnimationIfActive()
        {
            Animating = false;
            progressEventWhenAnimationDone = false;
        }
        /// <summary>
        /// Clears the image; when Animate was told to wait, the current event's command index is
        /// then advanced so the event moves on.
        /// </summary>
        public static void StopAnimation()
        {
            CGClear();
            if (progressEventWhenAnimationDone)
            {
                if (Game1.CurrentEvent != null)
                    Game1.CurrentEvent.CurrentCommand++;
            }
        }
        private static string[] frames;
        private static int timeBetweenFrames = 0;
        private static int loops = 0;
        internal static bool progressEventWhenAnimationDone = false;
        /// <summary>
        /// Starting both counters at -1 makes the first GoNextFrame land on frame 0 with loopCount
        /// 0. timeBetweenFrames is in milliseconds, and loops of -1 repeats forever.
        /// </summary>
        internal static void Animate(string[] frames, int timeBetweenFrames, bool transparent, float scale, int loops, bool wait)
        {
            CGManager.frames = frames;
            CGManager.timeBetweenFrames = timeBetweenFrames;
            CGManager.Animating = true;
            CGManager.transparent = transparent;
            CGManager.cgScale = scale;
            CGManager.loops = loops;
            CGManager.progressEventWhenAnimationDone = wait;
            loopCount = -1;
            frameIndex = -1;
            GoNextFrame();
        }
        private static int loopCount = 0;
        private static int frameIndex = 0;
        private static float animationTimer = 0;
        /// <summary>
        /// Wrapping to frame 0 counts a finished pass. With 3 frames and loops 2 the order is
        /// 0,1,2,0,1,2, then the next wrap makes loopCount 2 and stops; loops 0 and 1 both give one
        /// pass, since loopCount 0 never stops. Time past the interval is dropped when the timer
        /// resets.
        /// </summary>
        public static void GoNextFrame()
        {
            animationTimer = 0f;
            frameIndex = (frameIndex + 1) % frames.Length;
            if (frameIndex == 0)
                loopCount += 1;
            if (loopCount >= loops && loops != -1 && loopCount != 0)
            {
                StopAnimation();
            }
            else
            {
                var f = frames[frameIndex];
                ModEntry.monitor.Log(f, LogLevel.Trace);
                // Frames keep the transparent and scale given to Animate and always allow no closing
                // by input; the fade length comes from fadeTimerStart.
                ShowCG(f, transparent, cgScale, false);
            }
        }
        /// <summary>
        /// Called once per tick with the elapsed seconds.
        /// </summary>
        public static void Update(float delta_time)
        {
            if (Animating)
            {
                animationTimer += delta_time;
                // The millisecond interval is compared in seconds, e.g. 100 becomes 0.1.
                if (animationTimer > timeBetweenFrames/1000f)
                {
                    GoNextFrame();
                }
            }
            if (ShowingCg)
            {
                // fadeTimer can go negative; drawing only uses it while positive.
                fadeTimer -= delta_time;
            }
            if (Game1.getMousePosition() == mousePos)
            {
                mouseStillTimer += delta_time;
            }
            else
            {
                mouseStillTimer = 0f;
            }
            debounceTimer -= delta_time;
            mousePos = Game1.getMousePosition();
        }
        /// <summary>
        /// Later ShowCG calls that pass no fade use this length until CGClear resets it.
        /// </summary>
        public static void SetStartingFade(float fade)
        {
            CGManager.fadeTimerStart = fade;
            hasSetFade = true;
        }
        public static void ChangeScreenSize()
        {
            // Image height is fitted to the viewport height, then multiplied by cgScale; width
            // keeps the aspect ratio and the rect is centered. E.g. an 800x600 image in 1280x720
            // at scale 1 gets Scale 1.2 and a 960x720 rect at X 160.
            Scale = (Game1.uiViewport.Height * GAME_TO_VIEWPORT_RATIO) / imageHeight * cgScale;
            DestRect.Width = (int) Math.Round(imageWidth * Scale);
            DestRect.Height = (int) Math.Round(imageHeight * Scale);
            DestRect.X = (int)Math.Round((Game1.uiViewport.Width - DestRect.Width) / 2f);
            DestRect.Y = (int)Math.Round((Game1.uiViewport.Height - DestRect.Height) / 2f);
        }
        /// <summary>
        /// The skip button hides once the mouse has stayed still for 3 seconds.
        /// </summary>
        public static bool ShouldDrawMouseCursor()
        {
            if (mouseStillTimer < 3)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Layout is recomputed every draw, so a resized viewport is picked up. The previous image
        /// is drawn on top with alpha fadeTimer/thisFadeTimerStart, falling from 1 to 0; with a
        /// fade length of 0 the positive-timer check skips it, so there is no division by zero.
        /// </summary>
        public static void drawAboveAlwaysFront(SpriteBatch b)
        {
            if (string.IsNullOrWhiteSpace(cg)) return;
            ChangeScreenSize();
            if (!transparent) b.Draw(backTexture, new Rectangle(0, 0, Game1.uiViewport.Width, Game1.uiViewport.Height), Color.White);
            b.Draw(cgTexture, DestRect, Color.White);
            if (fadeTimer > 0f && !string.IsNullOrWhiteSpace(cgPrev) && cgTexturePrev != null)
            {
                var t = fadeTimer / thisFadeTimerStart;
                b.Draw(cgTexturePrev, DestRect, Color.White*t);
            }

            if (!hideText && ShouldDrawMouseCursor())
                drawSkipButton(b);
        }
        /// <summary>
        /// Drawn only for a skippable current event, with snappy menus off and no map screenshot in
        /// progress; hovering halves its opacity. The 22x15 sprite drawn at 4x fills the 88x60 area
        /// from skipBounds.
        /// </summary>
        public static void drawSkipButton(SpriteBatch b)
        {
            if (Game1.CurrentEvent != null && Game1.CurrentEvent.skippable && !Game1.options.SnappyMenus && !Game1.game1.takingMapScreenshot)
            {
                Rectangle r = skipBounds();
                Color color = Color.White;
                if (r.Contains(Game1.getOldMouseX(), Game1.getOldMouseY()))
                {
                    color *= 0.5f;
                }

                b.Draw(Game1.mouseCursors, Utility.PointToVector2(r.Location), new Rectangle(205, 406, 22, 15), color, 0f, Vector2.Zero, 4f, SpriteEffects.None, 0.92f);
            }
        }
        /// <summary>
        /// Bottom-right area, 8 px from the right edge and 64 px above the bottom, kept inside the
        /// safe area by makeSafe.
        /// </summary>
        public static Rectangle skipBounds()
        {
            int scale = 4;
            int width = 22 * scale;
            Rectangle r = new Rectangle(Game1.uiViewport.Width - width - 8, Game1.uiViewport.Height - 64, width, 15 * scale);
            Utility.makeSafe(ref r);
            return r;
        }
    }
}
