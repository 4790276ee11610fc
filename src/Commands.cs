/*
 * Implements custom event script commands as delegates that take the running event, its split
 * arguments and a context. Most wrap their work in Step, which advances CurrentCommand afterwards.
 * The if commands instead move it by one or two, so only the single next command is guarded, and
 * else reads lastIf to mirror that choice. Several commands rewrite themselves into built-in
 * commands with ReplaceCurrentCommand, or insert command lists after themselves, as func, for,
 * foreach and parseCommands do. The static tables persist across events; Tokens reads them, and
 * exitEvent_Postfix clears the temporary functions, the answers and the goto target.
 */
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
        /// <summary>
        /// Values are always stored as text. Numeric results are written by SetNum in invariant
        /// culture, so the comparisons in if parse them back the same way.
        /// </summary>
        internal static Dictionary<string, string> vars = new();
        /// <summary>
        /// Class name to field name to value; a class comes into being with its first field.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, string>> classes = new();
        internal static Dictionary<string, List<string>> arrays = new();
        /// <summary>
        /// Separator used when an array is joined for printAllVars or the Array token; arrays with
        /// no entry use a comma.
        /// </summary>
        internal static Dictionary<string, string> arraySeps = new();
        /// <summary>
        /// Function name to its command list, already split on backslashes, ready for
        /// InsertNextCommands.
        /// </summary>
        internal static Dictionary<string, string[]> funcs = new();
        /// <summary>
        /// Names that exitEvent_Postfix removes from funcs when an event ends.
        /// </summary>
        internal static HashSet<string> tempFuncs = new();
        /// <summary>
        /// Answers queued for the next dynamicQuestion; that command clears them once it has used
        /// them.
        /// </summary>
        internal static List<(string answer, string commands)> answers = new();
        /// <summary>
        /// exitEvent_Postfix leaves this list alone, so ids stay here across events until
        /// clearRandomEvent.
        /// </summary>
        internal static List<string> randomEvents = new();
        /// <summary>
        /// After the current event exits, exitEvent_Postfix plays this event id and resets it to
        /// null.
        /// </summary>
        internal static string gotoEvent;
        /// <summary>
        /// Shared by every if command, so a nested or later if overwrites the result that else
        /// reads.
        /// </summary>
        internal static bool lastIf;
        /// <summary>
        /// Pan state kept between ticks of viewportMoveTo; only one pan can run at a time.
        /// </summary>
        private static Vector2? panFrom;
        private static float panTime;

        /// <summary>
        /// Joins the arguments from the index onwards with single spaces; an index past the end
        /// gives an empty string.
        /// </summary>
        private static string Rest(string[] args, int from) => string.Join(" ", args.Skip(from));
        /// <summary>
        /// Backslash separates commands so that a whole list fits inside one slash-separated event
        /// command.
        /// </summary>
        private static string[] SplitCommands(string text) => text.Split('\\', StringSplitOptions.TrimEntries);
        /// <summary>
        /// Case-insensitive, so one delegate can tell apart the several command names that share
        /// it.
        /// </summary>
        private static bool Is(string[] args, string name) => args[0].Equals(name, StringComparison.OrdinalIgnoreCase);
        internal static string Sep(string array) => arraySeps.GetValueOrDefault(array, ",");
        /// <summary>
        /// Invariant culture, so "1.5" parses the same whatever the player's locale.
        /// </summary>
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

        // A command that does its work and goes on to the next.
        private static EventCommandDelegate Step(EventCommandDelegate work) => (e, args, c) =>
        {
            // If work throws, CurrentCommand is not advanced.
            work(e, args, c);
            e.CurrentCommand++;
        };

        private static void PrintClass(string name)
        {
            // An undefined class name throws KeyNotFoundException from the indexer.
            foreach (var field in classes[name])
                ModEntry.monitor.Log($"{name}.{field.Key} = {field.Value}", LogLevel.Info);
        }

        private static void Loop(Event @event, string name, IEnumerable<string> values, string command)
        {
            // Example: for i 1 2 print x inserts "var i 1", "print x", "var i 2", "print x" right
            // after this command, then steps onto the first of them.
            @event.InsertNextCommands(values.SelectMany(v => new[] { $"var {name} {v}", command }).ToArray());
            @event.CurrentCommand++;
        }

        public static EventCommandDelegate DoCG = Step((e, args, c) =>
        {
            // The vn name also switches CGManager into VN mode before the CG is shown.
            if (Is(args, "vn")) CGManager.mode = CGManager.Mode.VN;
            CGManager.ShowCG(args[1], GetBool(args, 2), GetFloat(args, 3, 1f), false);
        });

        public static EventCommandDelegate DoCGClear = Step((e, args, c) => CGManager.CGClear());
        public static EventCommandDelegate SetCGFade = Step((e, args, c) => CGManager.SetStartingFade(GetFloat(args, 1)));

        // cgAnim <msBetweenFrames> <loops> <wait> <frame...>; with wait, StopAnimation steps past it.
        public static EventCommandDelegate DoCGAnimation = (e, args, c) =>
        {
            // Without wait the event moves on at once; with wait the command stays current and
            // CheckForNextCommand_Prefix holds the event.
            bool wait = GetBool(args, 3);
            // Frames start at index 4, e.g. cgAnim 100 3 false a b c plays a, b and c at 100 ms
            // for 3 loops.
            CGManager.Animate(args.Skip(4).ToArray(), GetInt(args, 1), false, 1f, GetInt(args, 2), wait);
            if (!wait) e.CurrentCommand++;
        };

        /// <summary>
        /// The value keeps its inner spaces: var name Hello there stores "Hello there".
        /// </summary>
        public static EventCommandDelegate DoVar = Step((e, args, c) => vars[args[1]] = Rest(args, 2));
        /// <summary>
        /// Either operand may be a number or a variable name, and anything else counts as 0: add x
        /// 5 with x unset stores "5".
        /// </summary>
        public static EventCommandDelegate DoAdd = Step((e, args, c) => SetNum(args[1], Num(args[1]) + Num(args[2])));
        /// <summary>
        /// Example: sum t a 2 with a = 3 stores "5" in t; t itself counts only if it is listed.
        /// </summary>
        public static EventCommandDelegate DoSum = Step((e, args, c) => SetNum(args[1], args.Skip(2).Sum(Num)));
        /// <summary>
        /// No separator is inserted, and a missing variable starts empty: s = "x", varAppend s abc
        /// gives "xabc".
        /// </summary>
        public static EventCommandDelegate DoVarAppend = Step((e, args, c) => vars[args[1]] = vars.GetValueOrDefault(args[1]) + Rest(args, 2));

        public static EventCommandDelegate DoClass = Step((e, args, c) =>
        {
            classes.TryAdd(args[1], new());
            classes[args[1]][args[2]] = Rest(args, 3);
        });

        /// <summary>
        /// Replaces the whole list; each item is one argument, so items cannot hold spaces.
        /// </summary>
        public static EventCommandDelegate DoArray = Step((e, args, c) => arrays[args[1]] = args.Skip(2).ToList());

        public static EventCommandDelegate DoArrayAdd = Step((e, args, c) =>
        {
            arrays.TryAdd(args[1], new());
            arrays[args[1]].AddRange(args.Skip(2));
        });

        /// <summary>
        /// Removes only the first matching item; a missing array throws.
        /// </summary>
        public static EventCommandDelegate DoArrayRemove = Step((e, args, c) => arrays[args[1]].Remove(args[2]));
        /// <summary>
        /// arraySepSpace exists because a lone space cannot be passed as an argument.
        /// </summary>
        public static EventCommandDelegate DoArraySep = Step((e, args, c) => arraySeps[args[1]] = Is(args, "arraySepSpace") ? " " : args[2]);

        // print logs at Info; printDebug, printWarn ... at the level in the name.
        public static EventCommandDelegate DoPrint = Step((e, args, c) => ModEntry.monitor.Log(Rest(args, 1), args[0].Length > 5 ? Enum.Parse<LogLevel>(args[0][5..], true) : LogLevel.Info));
        public static EventCommandDelegate DoPrintClass = Step((e, args, c) => PrintClass(args[1]));

        /// <summary>
        /// Logs variables first, then arrays joined with their own separators, then every class
        /// field.
        /// </summary>
        public static EventCommandDelegate DoPrintAllVars = Step((e, args, c) =>
        {
            foreach (var v in vars)
                ModEntry.monitor.Log($"{v.Key} = {v.Value}", LogLevel.Info);
            foreach (var a in arrays)
                ModEntry.monitor.Log($"{a.Key} = {string.Join(Sep(a.Key), a.Value)}", LogLevel.Info);
            foreach (var name in classes.Keys)
                PrintClass(name);
        });

        /// <summary>
        /// Not wrapped in Step: the rewritten text, with its tokens filled in, is run as the
        /// current command.
        /// </summary>
        public static EventCommandDelegate DoParseTokens = (e, args, c) => e.ReplaceCurrentCommand(TokenParser.ParseText(Rest(args, 1)));
        /// <summary>
        /// The commands are inserted after this one, so they run next, in order.
        /// </summary>
        public static EventCommandDelegate DoParseCommands = Step((e, args, c) => e.InsertNextCommands(SplitCommands(Rest(args, 1))));

        // func <name> <commands> defines; func <name> runs. funcTemp ones are forgotten when the event ends.
        public static EventCommandDelegate DoFunc = Step((e, args, c) =>
        {
            // Three or more arguments define a function; two run it, and running an unknown name
            // throws.
            if (args.Length > 2)
            {
                // Redefining a name replaces its commands.
                funcs[args[1]] = SplitCommands(Rest(args, 2));
                // A name stays marked temporary even if later redefined with plain func, so it is
                // still removed when the event ends.
                if (Is(args, "funcTemp")) tempFuncs.Add(args[1]);
            }
            else
                e.InsertNextCommands(funcs[args[1]]);
        });

        // if <var> <op> <value>: numbers compare as numbers, else as text.
        public static EventCommandDelegate DoIf = (e, args, c) =>
        {
            // The left side is always a variable's value, and the right side is literal text, not
            // looked up.
            string a = vars.GetValueOrDefault(args[1]), b = Rest(args, 3);
            // Example: x = "10" with if x > 9 compares numerically and is true, where ordinal text
            // order would put "10" before "9". An unset variable is null and compares as text.
            int cmp = IsNumber(a, out var x) && IsNumber(b, out var y) ? x.CompareTo(y) : string.CompareOrdinal(a, b);
            // An unknown operator counts as false, so the next command is skipped.
            Branch(e, args[2] switch
            {
                "==" => cmp == 0,
                "!=" => cmp != 0,
                "<" => cmp < 0,
                ">" => cmp > 0,
                "<=" => cmp <= 0,
                ">=" => cmp >= 0,
                _ => false
            });
        };

        // ifClass <class> <field> <value>; ifClassNull <class> [field] is true when it is not set.
        public static EventCommandDelegate DoIfClass = (e, args, c) =>
        {
            bool found = classes.TryGetValue(args[1], out var fields);
            string value = null;
            // The && stops the field lookup when the class is missing, so fields is never read as
            // null.
            if (args.Length > 2) found = found && fields.TryGetValue(args[2], out value);
            Branch(e, Is(args, "ifClassNull") ? !found : found && value == Rest(args, 3));
        };

        /// <summary>
        /// Looks only at the actors of this event.
        /// </summary>
        public static EventCommandDelegate DoIfChar = (e, args, c) => Branch(e, e.getActorByName(args[1]) != null);
        public static EventCommandDelegate DoIfFlag = (e, args, c) => Branch(e, Game1.player.mailReceived.Contains(args[1]));
        public static EventCommandDelegate DoIfMod = (e, args, c) => Branch(e, ModEntry.helper.ModRegistry.IsLoaded(args[1]));
        /// <summary>
        /// The count defaults to 1.
        /// </summary>
        public static EventCommandDelegate DoIfItem = (e, args, c) => Branch(e, Game1.player.Items.ContainsId(args[1], GetInt(args, 2, 1)));
        /// <summary>
        /// A probability from 0 to 1: 0.25 runs the next command about one time in four.
        /// </summary>
        public static EventCommandDelegate DoIfRandom = (e, args, c) => Branch(e, Game1.random.NextDouble() < GetFloat(args, 1));
        public static EventCommandDelegate DoGameStateQuery = (e, args, c) => Branch(e, GameStateQuery.CheckConditions(Rest(args, 1)));

        /// <summary>
        /// Pattern if … / A / else / B. When true, the if ran A and reaches else, which skips B;
        /// when false, the if jumps onto else, which runs B.
        /// </summary>
        public static EventCommandDelegate DoElse = (e, args, c) => e.CurrentCommand += lastIf ? 2 : 1;

        // for <var> <from> <to> <command...>
        public static EventCommandDelegate DoFor = (e, args, c) =>
        {
            int from = GetInt(args, 2);
            // Inclusive range of count to - from + 1: for i 1 3 gives 1, 2 and 3, and a reversed
            // range such as 3 1 inserts nothing.
            Loop(e, args[1], Enumerable.Range(from, Math.Max(0, GetInt(args, 3) - from + 1)).Select(i => i.ToString()), Rest(args, 4));
        };

        // foreach <var> <array> <command...>
        public static EventCommandDelegate DoForeach = (e, args, c) => Loop(e, args[1], arrays[args[2]], Rest(args, 3));

        /// <summary>
        /// The answer text is one argument; the rest of the line is that answer's commands.
        /// </summary>
        public static EventCommandDelegate DoAddAnswer = Step((e, args, c) => answers.Add((args[1], Rest(args, 2))));

        public static EventCommandDelegate DoDynamicQuestion = (e, args, c) =>
        {
            // Builds "quickQuestion Q#A1#A2(break)cmds1(break)cmds2", with answers and their
            // command lists in the order they were added.
            e.ReplaceCurrentCommand($"quickQuestion {Rest(args, 1)}#{string.Join("#", answers.Select(a => a.answer))}(break){string.Join("(break)", answers.Select(a => a.commands))}");
            // Clearing here means each dynamic question uses up the queued answers.
            answers.Clear();
        };

        public static EventCommandDelegate DoClearDynamicQuestion = Step((e, args, c) => answers.Clear());
        /// <summary>
        /// A duplicated id is in the list twice, so it is picked more often.
        /// </summary>
        public static EventCommandDelegate DoAddRandomEvent = Step((e, args, c) => randomEvents.AddRange(args.Skip(1)));
        public static EventCommandDelegate DoClearRandomEvent = Step((e, args, c) => randomEvents.Clear());

        public static EventCommandDelegate DoSwitchRandomEvent = (e, args, c) =>
        {
            // An empty list logs an error and the command is skipped instead of switching.
            if (randomEvents.Count == 0)
                e.LogCommandErrorAndSkip(args, "no random events were added");
            else
                e.ReplaceCurrentCommand("switchEvent " + randomEvents[Game1.random.Next(randomEvents.Count)]);
        };

        /// <summary>
        /// Only stores the id; the event continues and the jump happens after it exits.
        /// </summary>
        public static EventCommandDelegate DoSetGotoEvent = Step((e, args, c) => gotoEvent = args[1]);

        public static EventCommandDelegate DoGotoEvent = (e, args, c) =>
        {
            // Unlike setGotoEvent, this ends the current event at once.
            gotoEvent = args[1];
            e.exitEvent();
        };

        public static EventCommandDelegate DoEndTeleport = (e, args, c) =>
        {
            // The exit location is set before exitEvent, so the player leaves to that tile.
            e.setExitLocation(args[1], GetInt(args, 2), GetInt(args, 3));
            e.exitEvent();
        };

        // viewportMoveTo <tileX> <tileY> <ms>: pans until the viewport is centred on the tile.
        public static EventCommandDelegate DoViewportMoveTo = (e, args, c) =>
        {
            // Captured on the first tick of a pan only.
            panFrom ??= new Vector2(Game1.viewport.X, Game1.viewport.Y);
            // The command stays current until the pan ends, so the event calls it again each tick
            // and the elapsed time adds up.
            panTime += (float)Game1.currentGameTime.ElapsedGameTime.TotalMilliseconds;
            // A tile is 64 pixels, and +32 aims at its centre. Example: tile (10, 5) in a 1280×720
            // viewport gives (32, -8).
            var to = new Vector2(GetInt(args, 1) * 64 + 32 - Game1.viewport.Width / 2, GetInt(args, 2) * 64 + 32 - Game1.viewport.Height / 2);
            // Max(1, …) guards against division by zero; a time of 0 finishes on the first tick.
            float t = Math.Min(1f, panTime / Math.Max(1f, GetFloat(args, 3)));
            var at = Vector2.Lerp(panFrom.Value, to, t);
            Game1.viewport.X = (int)Math.Round(at.X);
            Game1.viewport.Y = (int)Math.Round(at.Y);
            if (t < 1f) return;
            // Reset so the next pan captures a new start.
            panFrom = null;
            panTime = 0;
            e.CurrentCommand++;
        };

        /// <summary>
        /// Picks one line from args[2] onwards uniformly: speakRandom Abigail Hi Hello may give
        /// speak Abigail "Hello". With no lines, args[2] is out of range.
        /// </summary>
        public static EventCommandDelegate DoSpeakRandom = (e, args, c) => e.ReplaceCurrentCommand($"speak {args[1]} \"{args[2 + Game1.random.Next(args.Length - 2)]}\"");
        /// <summary>
        /// The sprite size is fixed at 16×32; arguments 2 to 4 fill the tile and facing slots of
        /// addTemporaryActor.
        /// </summary>
        public static EventCommandDelegate DoTempActor = (e, args, c) => e.ReplaceCurrentCommand($"addTemporaryActor {args[1]} 16 32 {args[2]} {args[3]} {args[4]} false Character");

        public static EventCommandDelegate DoShowFrameWithFlip = Step((e, args, c) =>
        {
            var actor = e.getActorByName(args[1]);
            actor.Sprite.CurrentFrame = GetInt(args, 2);
            actor.flip = GetBool(args, 3);
        });

        public static EventCommandDelegate DoHaltCharacter = Step((e, args, c) => e.getActorByName(args[1]).Halt());

        public static EventCommandDelegate DoOpenAllDoors = Step((e, args, c) =>
        {
            // Iterates over a copy of the keys, so the writes do not touch the collection being
            // enumerated.
            foreach (var door in c.Location.interiorDoors.Keys.ToList())
                c.Location.interiorDoors[door] = true;
        });

        // animateName <actor> <name> [ms]: the loop part of intro/loop/outro in Data/animationDescriptions.
        public static EventCommandDelegate DoAnimateName = (e, args, c) =>
        {
            // Takes the middle slash part of the description and loops it with flip false; the
            // frame time defaults to 100 ms.
            if (Game1.content.Load<Dictionary<string, string>>("Data\\animationDescriptions").TryGetValue(args[2], out var description))
                e.ReplaceCurrentCommand($"animate {args[1]} false true {GetInt(args, 3, 100)} {description.Split('/')[1]}");
            else
                e.LogCommandErrorAndSkip(args, "no animation description " + args[2]);
        };

        public static EventCommandDelegate DoSpriteObject = Step((e, args, c) =>
        {
            // An unknown id gives error-item data, so the error sprite is drawn instead of
            // failing. Tile coordinates are scaled by 64 to pixels.
            var data = ItemRegistry.GetDataOrErrorItem(args[1]);
            c.Location.TemporarySprites.Add(new TemporaryAnimatedSprite(data.TextureName, data.GetSourceRect(), new Vector2(GetInt(args, 2), GetInt(args, 3)) * 64f, false, 0f, Color.White));
        });

        // puppet <name> <textureAsset> <x> <y>
        public static EventCommandDelegate DoPuppet = Step((e, args, c) =>
        {
            var texture = Game1.content.Load<Texture2D>(args[2]);
            // The source starts as the whole texture, and the position is in screen pixels.
            PuppetManager.puppets[args[1]] = new Puppet { Texture = texture, Source = texture.Bounds, Position = new Vector2(GetFloat(args, 3), GetFloat(args, 4)) };
        });

        // x y scaleX scaleY depth || x y scale depth || x y srcX srcY srcW srcH scaleX scaleY flip depth
        public static EventCommandDelegate DoPuppetPosition = Step((e, args, c) =>
        {
            var p = PuppetManager.puppets[args[1]];
            // The length counts the command and puppet names: 6, 7 and 12 mean 4, 5 and 10 values.
            // Example: puppetPosition p 100 50 2 0.5 sets scale (2, 2) and depth 0.5.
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
                    throw new ArgumentException("puppetPosition takes 4, 5 or 10 values");
            }
            // Reached only by a valid length, since default throws first and leaves the puppet
            // unchanged.
            p.Position = new Vector2(GetFloat(args, 2), GetFloat(args, 3));
            p.Depth = GetFloat(args, args.Length - 1);
        });

        public static EventCommandDelegate DoPuppetFrame = Step((e, args, c) => PuppetManager.puppets[args[1]].SetFrame(GetInt(args, 2)));

        // puppetDefineAnimation <name> <anim> <ms> <frame...>
        public static EventCommandDelegate DoPuppetDefineAnimation = Step((e, args, c) => PuppetManager.puppets[args[1]].Animations[args[2]] = (GetInt(args, 3), args.Skip(4).Select(int.Parse).ToArray()));

        // puppetAnimate <name> <anim> [loop=true]
        public static EventCommandDelegate DoPuppetAnimate = Step((e, args, c) =>
        {
            // The animation must first be defined with puppetDefineAnimation, or the lookup
            // throws.
            var p = PuppetManager.puppets[args[1]];
            var (ms, frames) = p.Animations[args[2]];
            p.Play(frames, ms, GetBool(args, 3, true), false);
        });

        // puppetBoil <name> <ms> <frame...>
        public static EventCommandDelegate DoPuppetBoilAnimation = Step((e, args, c) => PuppetManager.puppets[args[1]].Play(args.Skip(3).Select(int.Parse).ToArray(), GetInt(args, 2), true, true));
        public static EventCommandDelegate DoPuppetFlip = Step((e, args, c) => PuppetManager.puppets[args[1]].Flip = GetBool(args, 2));

        // puppetRotateTo <name> <degrees> [ms=0]
        public static EventCommandDelegate DoPuppetRotateTo = Step((e, args, c) =>
        {
            var p = PuppetManager.puppets[args[1]];
            p.RotationTo = MathHelper.ToRadians(GetFloat(args, 2));
            // Speed is set from the current rotation: 90° over 500 ms is π/2 ÷ 500 radians per
            // millisecond; 0 ms turns at once.
            p.RotationSpeed = PuppetManager.Speed(p.Rotation, p.RotationTo, GetFloat(args, 3));
        });

        public static EventCommandDelegate DoPuppetScale = Step((e, args, c) =>
        {
            float x = GetFloat(args, 2);
            // With one value, both axes get it.
            PuppetManager.puppets[args[1]].Scale = new Vector2(x, GetFloat(args, 3, x));
        });

        // puppetShow|puppetHide <name>; puppetClear [name] removes it, or all.
        public static EventCommandDelegate DoPuppetShow = Step((e, args, c) =>
        {
            // One delegate serves puppetShow, puppetHide and puppetClear.
            if (!Is(args, "puppetClear"))
                PuppetManager.puppets[args[1]].Shown = Is(args, "puppetShow");
            else if (args.Length > 1)
                PuppetManager.puppets.Remove(args[1]);
            else
                PuppetManager.puppets.Clear();
        });

        // puppetFade <name> <alpha> <ms>; puppetFadeIn <name> <ms> from 0 to 1; puppetFadeOut <name> <ms> to 0.
        public static EventCommandDelegate DoPuppetFade = Step((e, args, c) =>
        {
            var p = PuppetManager.puppets[args[1]];
            if (Is(args, "puppetFadeIn")) p.Alpha = 0f;
            // puppetFade's time is args[3], the others' is args[2]; reading the last argument
            // covers both. puppetFadeOut over 500 ms from alpha 1 fades 1/500 a millisecond.
            p.AlphaTo = Is(args, "puppetFade") ? GetFloat(args, 2) : Is(args, "puppetFadeIn") ? 1f : 0f;
            p.AlphaSpeed = PuppetManager.Speed(p.Alpha, p.AlphaTo, GetFloat(args, args.Length - 1));
        });

        /// <summary>
        /// The max includes this puppet itself; one above all others draws last, since drawing is
        /// in ascending depth.
        /// </summary>
        public static EventCommandDelegate DoPuppetFront = Step((e, args, c) => PuppetManager.puppets[args[1]].Depth = PuppetManager.puppets.Values.Max(p => p.Depth) + 1f);
    }
}
