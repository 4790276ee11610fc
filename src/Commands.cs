using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI;
using StardewValley;
using StardewValley.Delegates;
using StardewValley.TokenizableStrings;
using static StardewValley.ArgUtility;

namespace StardewCGEvents
{
    /// <summary>The event commands; their state lives for the game session.</summary>
    internal static class Commands
    {
        internal static Dictionary<string, string> vars = new();
        internal static Dictionary<string, Dictionary<string, string>> classes = new();
        internal static Dictionary<string, List<string>> arrays = new();
        internal static Dictionary<string, string> arraySeps = new();
        internal static Dictionary<string, string[]> funcs = new();
        internal static HashSet<string> tempFuncs = new();
        internal static List<(string answer, string commands)> answers = new();
        internal static List<string> randomEvents = new();
        internal static string gotoEvent;
        internal static bool lastIf;
        private static Vector2? panFrom;
        private static float panTime;

        private static string Rest(string[] args, int from) => string.Join(" ", args.Skip(from));
        private static string[] SplitCommands(string text) => text.Split('\\', StringSplitOptions.TrimEntries);
        private static bool Is(string[] args, string name) => args[0].Equals(name, StringComparison.OrdinalIgnoreCase);
        internal static string Sep(string array) => arraySeps.GetValueOrDefault(array, ",");
        private static bool IsNumber(string s, out double d) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        // A number, else a variable's value, else 0.
        private static double Num(string s) => IsNumber(s, out var d) ? d : vars.TryGetValue(s, out var v) ? Num(v) : 0;
        private static void SetNum(string name, double value) => vars[name] = value.ToString(CultureInfo.InvariantCulture);

        // True runs the next command, false skips it.
        private static void Branch(Event @event, bool result)
        {
            lastIf = result;
            @event.CurrentCommand += result ? 1 : 2;
        }

        private static void Loop(Event @event, string name, IEnumerable<string> values, string command)
        {
            @event.InsertNextCommands(values.SelectMany(v => new[] { $"var {name} {v}", command }).ToArray());
            @event.CurrentCommand++;
        }

        public static void DoCG(Event @event, string[] args, EventContext context)
        {
            if (Is(args, "vn")) CGManager.mode = CGManager.Mode.VN;
            CGManager.ShowCG(args[1], GetBool(args, 2), GetFloat(args, 3, 1f), false);
            @event.CurrentCommand++;
        }

        public static void DoCGClear(Event @event, string[] args, EventContext context)
        {
            CGManager.CGClear();
            @event.CurrentCommand++;
        }

        public static void SetCGFade(Event @event, string[] args, EventContext context)
        {
            CGManager.SetStartingFade(GetFloat(args, 1));
            @event.CurrentCommand++;
        }

        // cgAnim <msBetweenFrames> <loops> <wait> <frame...>; with wait, StopAnimation steps past it.
        public static void DoCGAnimation(Event @event, string[] args, EventContext context)
        {
            bool wait = GetBool(args, 3);
            CGManager.Animate(args.Skip(4).ToArray(), GetInt(args, 1), false, 1f, GetInt(args, 2), wait);
            if (!wait) @event.CurrentCommand++;
        }

        public static void DoVar(Event @event, string[] args, EventContext context)
        {
            vars[args[1]] = Rest(args, 2);
            @event.CurrentCommand++;
        }

        public static void DoAdd(Event @event, string[] args, EventContext context)
        {
            SetNum(args[1], Num(args[1]) + Num(args[2]));
            @event.CurrentCommand++;
        }

        public static void DoSum(Event @event, string[] args, EventContext context)
        {
            SetNum(args[1], args.Skip(2).Sum(Num));
            @event.CurrentCommand++;
        }

        public static void DoVarAppend(Event @event, string[] args, EventContext context)
        {
            vars[args[1]] = vars.GetValueOrDefault(args[1]) + Rest(args, 2);
            @event.CurrentCommand++;
        }

        public static void DoClass(Event @event, string[] args, EventContext context)
        {
            classes.TryAdd(args[1], new());
            classes[args[1]][args[2]] = Rest(args, 3);
            @event.CurrentCommand++;
        }

        public static void DoArray(Event @event, string[] args, EventContext context)
        {
            arrays[args[1]] = args.Skip(2).ToList();
            @event.CurrentCommand++;
        }

        public static void DoArrayAdd(Event @event, string[] args, EventContext context)
        {
            arrays.TryAdd(args[1], new());
            arrays[args[1]].AddRange(args.Skip(2));
            @event.CurrentCommand++;
        }

        public static void DoArrayRemove(Event @event, string[] args, EventContext context)
        {
            arrays[args[1]].Remove(args[2]);
            @event.CurrentCommand++;
        }

        public static void DoArraySep(Event @event, string[] args, EventContext context)
        {
            arraySeps[args[1]] = Is(args, "arraySepSpace") ? " " : args[2];
            @event.CurrentCommand++;
        }

        // print logs at Info; printDebug, printWarn ... at the level in the name.
        public static void DoPrint(Event @event, string[] args, EventContext context)
        {
            ModEntry.monitor.Log(Rest(args, 1), args[0].Length > 5 ? Enum.Parse<LogLevel>(args[0][5..], true) : LogLevel.Info);
            @event.CurrentCommand++;
        }

        public static void DoPrintClass(Event @event, string[] args, EventContext context)
        {
            foreach (var field in classes[args[1]])
                ModEntry.monitor.Log($"{args[1]}.{field.Key} = {field.Value}", LogLevel.Info);
            @event.CurrentCommand++;
        }

        public static void DoPrintAllVars(Event @event, string[] args, EventContext context)
        {
            foreach (var v in vars)
                ModEntry.monitor.Log($"{v.Key} = {v.Value}", LogLevel.Info);
            foreach (var a in arrays)
                ModEntry.monitor.Log($"{a.Key} = {string.Join(Sep(a.Key), a.Value)}", LogLevel.Info);
            foreach (var c in classes)
                DoPrintClass(@event, new[] { "printClass", c.Key }, context);
            @event.CurrentCommand++;
        }

        public static void DoParseTokens(Event @event, string[] args, EventContext context)
        {
            @event.ReplaceCurrentCommand(TokenParser.ParseText(Rest(args, 1)));
        }

        public static void DoParseCommands(Event @event, string[] args, EventContext context)
        {
            @event.InsertNextCommands(SplitCommands(Rest(args, 1)));
            @event.CurrentCommand++;
        }

        // func <name> <commands> defines; func <name> runs. funcTemp ones are forgotten when the event ends.
        public static void DoFunc(Event @event, string[] args, EventContext context)
        {
            if (args.Length > 2)
            {
                funcs[args[1]] = SplitCommands(Rest(args, 2));
                if (Is(args, "funcTemp")) tempFuncs.Add(args[1]);
            }
            else
                @event.InsertNextCommands(funcs[args[1]]);
            @event.CurrentCommand++;
        }

        // if <var> <op> <value>: numbers compare as numbers, else as text.
        public static void DoIf(Event @event, string[] args, EventContext context)
        {
            string a = vars.GetValueOrDefault(args[1]), b = Rest(args, 3);
            int cmp = IsNumber(a, out var x) && IsNumber(b, out var y) ? x.CompareTo(y) : string.CompareOrdinal(a, b);
            Branch(@event, args[2] switch
            {
                "==" => cmp == 0,
                "!=" => cmp != 0,
                "<" => cmp < 0,
                ">" => cmp > 0,
                "<=" => cmp <= 0,
                ">=" => cmp >= 0,
                _ => false
            });
        }

        // ifClass <class> <field> <value>; ifClassNull <class> [field] is true when it is not set.
        public static void DoIfClass(Event @event, string[] args, EventContext context)
        {
            bool found = classes.TryGetValue(args[1], out var c);
            string value = null;
            if (args.Length > 2) found = found && c.TryGetValue(args[2], out value);
            Branch(@event, Is(args, "ifClassNull") ? !found : found && value == Rest(args, 3));
        }

        public static void DoIfChar(Event @event, string[] args, EventContext context) => Branch(@event, @event.getActorByName(args[1]) != null);

        public static void DoIfFlag(Event @event, string[] args, EventContext context) => Branch(@event, Game1.player.mailReceived.Contains(args[1]));

        public static void DoIfMod(Event @event, string[] args, EventContext context) => Branch(@event, ModEntry.helper.ModRegistry.IsLoaded(args[1]));

        public static void DoIfItem(Event @event, string[] args, EventContext context) => Branch(@event, Game1.player.Items.ContainsId(args[1], GetInt(args, 2, 1)));

        public static void DoIfRandom(Event @event, string[] args, EventContext context) => Branch(@event, Game1.random.NextDouble() < GetFloat(args, 1));

        public static void DoGameStateQuery(Event @event, string[] args, EventContext context) => Branch(@event, GameStateQuery.CheckConditions(Rest(args, 1)));

        public static void DoElse(Event @event, string[] args, EventContext context)
        {
            @event.CurrentCommand += lastIf ? 2 : 1;
        }

        // for <var> <from> <to> <command...>
        public static void DoFor(Event @event, string[] args, EventContext context)
        {
            int from = GetInt(args, 2);
            Loop(@event, args[1], Enumerable.Range(from, Math.Max(0, GetInt(args, 3) - from + 1)).Select(i => i.ToString()), Rest(args, 4));
        }

        // foreach <var> <array> <command...>
        public static void DoForeach(Event @event, string[] args, EventContext context)
        {
            Loop(@event, args[1], arrays[args[2]], Rest(args, 3));
        }

        public static void DoAddAnswer(Event @event, string[] args, EventContext context)
        {
            answers.Add((args[1], Rest(args, 2)));
            @event.CurrentCommand++;
        }

        public static void DoDynamicQuestion(Event @event, string[] args, EventContext context)
        {
            @event.ReplaceCurrentCommand($"quickQuestion {Rest(args, 1)}#{string.Join("#", answers.Select(a => a.answer))}(break){string.Join("(break)", answers.Select(a => a.commands))}");
            answers.Clear();
        }

        public static void DoClearDynamicQuestion(Event @event, string[] args, EventContext context)
        {
            answers.Clear();
            @event.CurrentCommand++;
        }

        public static void DoAddRandomEvent(Event @event, string[] args, EventContext context)
        {
            randomEvents.AddRange(args.Skip(1));
            @event.CurrentCommand++;
        }

        public static void DoClearRandomEvent(Event @event, string[] args, EventContext context)
        {
            randomEvents.Clear();
            @event.CurrentCommand++;
        }

        public static void DoSwitchRandomEvent(Event @event, string[] args, EventContext context)
        {
            if (randomEvents.Count == 0)
                @event.LogCommandErrorAndSkip(args, "no random events were added");
            else
                @event.ReplaceCurrentCommand("switchEvent " + randomEvents[Game1.random.Next(randomEvents.Count)]);
        }

        public static void DoSetGotoEvent(Event @event, string[] args, EventContext context)
        {
            gotoEvent = args[1];
            @event.CurrentCommand++;
        }

        public static void DoGotoEvent(Event @event, string[] args, EventContext context)
        {
            gotoEvent = args[1];
            @event.exitEvent();
        }

        public static void DoEndTeleport(Event @event, string[] args, EventContext context)
        {
            @event.setExitLocation(args[1], GetInt(args, 2), GetInt(args, 3));
            @event.exitEvent();
        }

        // viewportMoveTo <tileX> <tileY> <ms>: pans until the viewport is centred on the tile.
        public static void DoViewportMoveTo(Event @event, string[] args, EventContext context)
        {
            panFrom ??= new Vector2(Game1.viewport.X, Game1.viewport.Y);
            panTime += (float)Game1.currentGameTime.ElapsedGameTime.TotalMilliseconds;
            var to = new Vector2(GetInt(args, 1) * 64 + 32 - Game1.viewport.Width / 2, GetInt(args, 2) * 64 + 32 - Game1.viewport.Height / 2);
            float t = Math.Min(1f, panTime / Math.Max(1f, GetFloat(args, 3)));
            var at = Vector2.Lerp(panFrom.Value, to, t);
            Game1.viewport.X = (int)Math.Round(at.X);
            Game1.viewport.Y = (int)Math.Round(at.Y);
            if (t < 1f) return;
            panFrom = null;
            panTime = 0;
            @event.CurrentCommand++;
        }

        public static void DoSpeakRandom(Event @event, string[] args, EventContext context)
        {
            @event.ReplaceCurrentCommand($"speak {args[1]} \"{args[2 + Game1.random.Next(args.Length - 2)]}\"");
        }

        public static void DoTempActor(Event @event, string[] args, EventContext context)
        {
            @event.ReplaceCurrentCommand($"addTemporaryActor {args[1]} 16 32 {args[2]} {args[3]} {args[4]} false Character");
        }

        public static void DoShowFrameWithFlip(Event @event, string[] args, EventContext context)
        {
            var actor = @event.getActorByName(args[1]);
            actor.Sprite.CurrentFrame = GetInt(args, 2);
            actor.flip = GetBool(args, 3);
            @event.CurrentCommand++;
        }

        public static void DoHaltCharacter(Event @event, string[] args, EventContext context)
        {
            @event.getActorByName(args[1]).Halt();
            @event.CurrentCommand++;
        }

        public static void DoOpenAllDoors(Event @event, string[] args, EventContext context)
        {
            foreach (var door in context.Location.interiorDoors.Keys.ToList())
                context.Location.interiorDoors[door] = true;
            @event.CurrentCommand++;
        }

        // animateName <actor> <name> [ms]: the loop part of intro/loop/outro in Data/animationDescriptions.
        public static void DoAnimateName(Event @event, string[] args, EventContext context)
        {
            if (Game1.content.Load<Dictionary<string, string>>("Data\\animationDescriptions").TryGetValue(args[2], out var description))
                @event.ReplaceCurrentCommand($"animate {args[1]} false true {GetInt(args, 3, 100)} {description.Split('/')[1]}");
            else
                @event.LogCommandErrorAndSkip(args, "no animation description " + args[2]);
        }

        public static void DoSpriteObject(Event @event, string[] args, EventContext context)
        {
            var data = ItemRegistry.GetDataOrErrorItem(args[1]);
            context.Location.TemporarySprites.Add(new TemporaryAnimatedSprite(data.TextureName, data.GetSourceRect(), new Vector2(GetInt(args, 2), GetInt(args, 3)) * 64f, false, 0f, Color.White));
            @event.CurrentCommand++;
        }

        // puppet <name> <textureAsset> <x> <y>
        public static void DoPuppet(Event @event, string[] args, EventContext context)
        {
            var texture = Game1.content.Load<Texture2D>(args[2]);
            PuppetManager.puppets[args[1]] = new Puppet { Texture = texture, Source = texture.Bounds, Position = new Vector2(GetFloat(args, 3), GetFloat(args, 4)) };
            @event.CurrentCommand++;
        }

        // x y scaleX scaleY depth || x y scale depth || x y srcX srcY srcW srcH scaleX scaleY flip depth
        public static void DoPuppetPosition(Event @event, string[] args, EventContext context)
        {
            var p = PuppetManager.puppets[args[1]];
            switch (args.Length)
            {
                case 6:
                    p.Scale = new Vector2(GetFloat(args, 4));
                    break;
                case 7:
                    p.Scale = new Vector2(GetFloat(args, 4), GetFloat(args, 5));
                    break;
                case 12:
                    p.Source = new Rectangle(GetInt(args, 4), GetInt(args, 5), GetInt(args, 6), GetInt(args, 7));
                    p.Scale = new Vector2(GetFloat(args, 8), GetFloat(args, 9));
                    p.Flip = GetBool(args, 10);
                    break;
                default:
                    @event.LogCommandErrorAndSkip(args, "puppetPosition takes 4, 5 or 10 values");
                    return;
            }
            p.Position = new Vector2(GetFloat(args, 2), GetFloat(args, 3));
            p.Depth = GetFloat(args, args.Length - 1);
            @event.CurrentCommand++;
        }

        public static void DoPuppetFrame(Event @event, string[] args, EventContext context)
        {
            PuppetManager.puppets[args[1]].SetFrame(GetInt(args, 2));
            @event.CurrentCommand++;
        }

        // puppetDefineAnimation <name> <anim> <ms> <frame...>
        public static void DoPuppetDefineAnimation(Event @event, string[] args, EventContext context)
        {
            PuppetManager.puppets[args[1]].Animations[args[2]] = (GetInt(args, 3), args.Skip(4).Select(int.Parse).ToArray());
            @event.CurrentCommand++;
        }

        // puppetAnimate <name> <anim> [loop=true]
        public static void DoPuppetAnimate(Event @event, string[] args, EventContext context)
        {
            var p = PuppetManager.puppets[args[1]];
            var (ms, frames) = p.Animations[args[2]];
            p.Play(frames, ms, GetBool(args, 3, true), false);
            @event.CurrentCommand++;
        }

        // puppetBoil <name> <ms> <frame...>
        public static void DoPuppetBoilAnimation(Event @event, string[] args, EventContext context)
        {
            PuppetManager.puppets[args[1]].Play(args.Skip(3).Select(int.Parse).ToArray(), GetInt(args, 2), true, true);
            @event.CurrentCommand++;
        }

        public static void DoPuppetFlip(Event @event, string[] args, EventContext context)
        {
            PuppetManager.puppets[args[1]].Flip = GetBool(args, 2);
            @event.CurrentCommand++;
        }

        // puppetRotateTo <name> <degrees> [ms=0]
        public static void DoPuppetRotateTo(Event @event, string[] args, EventContext context)
        {
            var p = PuppetManager.puppets[args[1]];
            p.RotationTo = MathHelper.ToRadians(GetFloat(args, 2));
            p.RotationSpeed = PuppetManager.Speed(p.Rotation, p.RotationTo, GetFloat(args, 3));
            @event.CurrentCommand++;
        }

        public static void DoPuppetScale(Event @event, string[] args, EventContext context)
        {
            float x = GetFloat(args, 2);
            PuppetManager.puppets[args[1]].Scale = new Vector2(x, GetFloat(args, 3, x));
            @event.CurrentCommand++;
        }

        // puppetShow|puppetHide <name>; puppetClear [name] removes it, or all.
        public static void DoPuppetShow(Event @event, string[] args, EventContext context)
        {
            if (!Is(args, "puppetClear"))
                PuppetManager.puppets[args[1]].Shown = Is(args, "puppetShow");
            else if (args.Length > 1)
                PuppetManager.puppets.Remove(args[1]);
            else
                PuppetManager.puppets.Clear();
            @event.CurrentCommand++;
        }

        // puppetFade <name> <alpha> <ms>; puppetFadeIn <name> <ms> from 0 to 1; puppetFadeOut <name> <ms> to 0.
        public static void DoPuppetFade(Event @event, string[] args, EventContext context)
        {
            var p = PuppetManager.puppets[args[1]];
            if (Is(args, "puppetFadeIn")) p.Alpha = 0f;
            p.AlphaTo = Is(args, "puppetFade") ? GetFloat(args, 2) : Is(args, "puppetFadeIn") ? 1f : 0f;
            p.AlphaSpeed = PuppetManager.Speed(p.Alpha, p.AlphaTo, GetFloat(args, args.Length - 1));
            @event.CurrentCommand++;
        }

        public static void DoPuppetFront(Event @event, string[] args, EventContext context)
        {
            PuppetManager.puppets[args[1]].Depth = PuppetManager.puppets.Values.Max(p => p.Depth) + 1f;
            @event.CurrentCommand++;
        }
    }
}
