/*
 * Drives the mod end to end. A static constructor starts the stub host with the mod on a
 * background thread. Each test then enqueues host lines into Host.Lines, which Game1.Update drains
 * once per tick, and checks the captured console output and the mod's static state. Play makes an
 * Event straight from a script the current one, and Hold keeps that event open on a dialogue box.
 * All tests share one game, one log and the mod's static state, so parallel runs are off, and
 * tests close boxes, warp, or wait out a CG clear that an earlier event's end scheduled.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Xna.Framework;
using StardewCGEvents;
using StardewModdingAPI;
using StardewValley;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The start program's host runs the mod on its own thread; the tests send it host lines and event scripts.
public class Tests
{
    /// <summary>
    /// The Event most recently built by Play, so a test can inspect its actors after it has ended
    /// and Game1.CurrentEvent is null again.
    /// </summary>
    static Event last;
    /// <summary>
    /// Receives Console output from both threads once the static constructor redirects it; Run
    /// clears it before each batch of lines.
    /// </summary>
    static StringWriter log = new();

    /// <summary>
    /// Runs once before the first test. The first Update follows LoadContent, which calls Host.Load
    /// and the mod's Entry, so ticks &gt; 0 means the mod's commands are registered. The thread is
    /// a background one so it does not keep the test process alive.
    /// </summary>
    static Tests()
    {
        Console.SetOut(log);
        new Thread(() => Host.Run("content", new ModEntry())) { IsBackground = true }.Start();
        Wait(() => Game1.ticks > 0);
    }

    static void Wait(Func<bool> done)
    {
        // Polls every 10 ms and gives up silently after 500 tries, about 5 s; the assertion that
        // follows is what fails if the condition never became true.
        for (int i = 0; i < 500 && !done(); i++) Thread.Sleep(10);
    }

    // Runs host lines, each until no event runs or it waits on a dialogue box, and returns what was logged.
    static string Run(params string[] lines)
    {
        log.GetStringBuilder().Clear();
        foreach (var line in lines)
        {
            Host.Lines.Enqueue(line);
            // Twice, as an event that ends may start the next one in the same tick.
            for (int i = 0; i < 2; i++)
            {
                // Update drains the queue at its start and increments ticks at its end. With ticks
                // at n when read, an Update already under way ends at n+1, and the next one, which
                // handles the line, ends at n+2. Waiting for ticks > n+1 therefore means the line
                // has been handled.
                int tick = Game1.ticks;
                Wait(() => Game1.ticks > tick + 1 && (Game1.CurrentEvent == null || Game1.activeClickableMenu != null));
            }
        }
        return log.ToString();
    }

    static string Play(string script, params string[] lines)
    {
        // The header fills the music, viewport and actor slots (0 to 2), so the script starts at
        // index 3, where Event begins. The actor slot makes Abigail an actor, while farmer is
        // skipped. The empty line leads Host.Line to return at once, so Run only waits for the
        // event to run.
        Game1.CurrentEvent = last = new Event("none/0 0/farmer 0 0 0 Abigail 1 1 0/" + script, Game1.currentLocation);
        return Run(lines.Prepend("").ToArray());
    }

    // An event's end clears the CG 1500 ms later.
    static void AfterEarlierEventsAreCleared() => Thread.Sleep(1600);

    // Plays the script and holds the event on a dialogue box.
    static string Hold(string script) => Play(script + "/speak Abigail .");

    [Fact]
    public void ConsoleCgShowsAPictureAColourOrTheMissingOneAndAButtonOrWarpClosesIt()
    {
        Run("cg pic");
        Assert.True(CGManager.ShowingCg && CGManager.canHideText);
        Run("click left");
        Assert.False(CGManager.ShowingCg);
        // A plain colour name instead of a picture; the text-hiding switch is expected off for it.
        Run("cg red");
        Assert.False(CGManager.canHideText);
        Assert.Contains("[Error] Missing CG in CGManager ShowCG(): nosuch", Run("cg nosuch"));
        Run("warp Farm 0 0");
        Assert.False(CGManager.ShowingCg);
    }

    [Fact]
    public void TileAndTriggerActionsShowACgButNotWithin100msOfAClose()
    {
        AfterEarlierEventsAreCleared();
        // Host passes args[1..], so the mod receives "cg pic true 2"; the last value is expected
        // as the scale.
        Run("tileaction cg pic true 2");
        Assert.Equal(2f, CGManager.cgScale);
        // Queued without waiting, so the key press and the next action are drained in the same
        // tick. The action then falls within 100 ms of the close and must not show; 150 ms later
        // it must.
        Host.Lines.Enqueue("key Space");
        Run("action cg red");
        Assert.False(CGManager.ShowingCg);
        Thread.Sleep(150);
        Run("action cg red");
        Assert.True(CGManager.ShowingCg);
        Run("warp Farm 0 0");
    }

    [Fact]
    public void VnHidesTheTextOnRightClickAndCrossFadesAfterSetCGFade()
    {
        Play("vn pic/speak Abigail a/setCGFade 1/cg red/speak Abigail b/cgClear/speak Abigail c");
        Assert.True(CGManager.ShowingVn);
        Run("click right");
        Assert.True(CGManager.hideText && Game1.activeClickableMenu != null);
        // The text comes back only after 0.15 s of game time.
        Thread.Sleep(500);
        Run("click left");
        Assert.False(CGManager.hideText);
        Assert.NotNull(Game1.activeClickableMenu);
        // Each left click now closes one box and runs to the next speak: this one passes setCGFade
        // 1 and cg red to reach b, the next passes cgClear to reach c, and the last lets the event
        // end.
        Run("click left");
        Assert.Equal(1f, CGManager.thisFadeTimerStart);
        Assert.True(CGManager.fadeTimer > 0f && CGManager.ShowingVn);
        Run("click left");
        Assert.False(CGManager.ShowingCg);
        Run("click left");
        Assert.Null(Game1.CurrentEvent);
    }

    [Fact]
    public void CgAnimWithWaitHoldsTheEventUntilItHasLooped()
    {
        AfterEarlierEventsAreCleared();
        // 50 ms frames, with the event expected to wait: 'after' must come only after blue has
        // been logged twice.
        string shown = Play("cgAnim 50 2 true red blue/print after");
        Assert.Matches(@"(?s)\[Trace\] blue.*\[Trace\] blue.*after", shown);
        Assert.Equal(2, Regex.Matches(shown, @"\[Trace\] blue").Count);
        // Without waiting, 'after' must print at once, and blue only within the 300 ms sleep while
        // the box holds the event.
        Hold("cgAnim 100 1 false red blue/print after");
        Thread.Sleep(300);
        Assert.Matches(@"(?s)after.*\[Trace\] blue", log.ToString());
        Run("click left", "warp Farm 0 0");
    }

    [Fact]
    public void EventEndClearsTheCgLaterDropsTemporaryStateAndPlaysTheGotoEvent()
    {
        // The script ends without a speak, so the event ends within this Run. The end is expected
        // to keep the CG showing for now, drop puppets, answers and funcTemp functions but keep
        // func ones, and play event next, which logs 'went on'.
        string log = Play(@"cg red/puppet p blob 0 0/funcTemp t print t/func keep print k/addAnswer a print a/setGotoEvent next/print before");
        Assert.Matches("(?s)before.*went on", log);
        Assert.True(CGManager.ShowingCg);
        Assert.Empty(PuppetManager.puppets);
        Assert.Empty(Commands.answers);
        Assert.True(Commands.funcs.ContainsKey("keep") && !Commands.funcs.ContainsKey("t"));
        Thread.Sleep(1600);
        Assert.False(CGManager.ShowingCg);
        log = Play("gotoEvent next/print skipped");
        Assert.Contains("went on", log);
        Assert.DoesNotContain("skipped", log);
    }

    [Fact]
    public void VariablesClassesArraysTokensAndPrint()
    {
        // Expected values traced: a is 5+2 = 7; s is 7+3+0.5 = 10.5; u, never set, becomes 0+1 =
        // 1; t is x then xy; arr becomes b c, then b c d, then b d, joined by ';' as b;d, and
        // index 1 is d; k.f is 'v w'. Unknown tokens stay as typed. arraySepSpace puts back the
        // space seen in printAllVars, and printWarn shows its token unparsed.
        string log = Play("var a 5/add a 2/sum s a 3 0.5/add u 1/varAppend t x/append t y/array arr b c/arrayAdd arr d/arrayRemove arr c/arraySep arr ;/class k f v w/"
            + "parseTokens print [Var a] [Var s] [Var u] [Var t] [Array arr] [Array arr 1] [Class k f] [Var nosuch] [Array arr 9]/arraySepSpace arr/printWarn [Var a]/printAllVars");
        Assert.Contains("[Info] 7 10.5 1 xy b;d d v w [Var nosuch] [Array arr 9]", log);
        Assert.Contains("[Warn] [Var a]", log);
        Assert.Contains("[Info] arr = b d", log);
        Assert.Contains("[Info] k.f = v w", log);
    }

    [Fact]
    public void FunctionsAndParsedCommandsInsertTheirCommands()
    {
        // The verbatim string keeps the backslashes that separate a function's commands; the bare
        // 'func f' is expected to run f's commands in place before parseCommands inserts its own.
        Assert.Matches(@"(?s)one.*two.*three.*four", Play(@"func f print one\print two/func f/parseCommands print three\print four"));
    }

    [Fact]
    public void BranchesRunOrSkipTheNextCommandAndElseFollowsTheLastOne()
    {
        // Setup: a mail flag, two of item 7 and ring r on the right hand.
        Run("mail seen", "item 7 2", "wear rightRing r");
        string log = Play("var v 10/if v > 9/print A/else/print B/if v == abc/print C/else/print D/if nosuch == x/print E/"
            + "class k2 f 1/ifClass k2 f 1/print F/ifClassNull k2 g/print G/ifClassNull k2/print H/ifChar Abigail/print I/ifChar Nobody/print J/"
            + "ifFlag seen/print K/ifMod modauthor.StardewCGEvents/print L/ifItem 7 3/print M/ifRandom 0/print N/gsq PLAYER_WEARING_RING r/print O");
        Assert.Equal("ADFGIKLO", string.Concat(Regex.Matches(log, @"\[Info\] (\w)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value)));
    }

    [Fact]
    public void ForAndForeachRunTheCommandForEachValue()
    {
        // The bounds are inclusive, so 1 3 gives three passes.
        Assert.Matches("(?s)i1.*i2.*i3.*xp.*xq", Play("for i 1 3 parseTokens print i[Var i]/array xs p q/foreach x xs parseTokens print x[Var x]"));
    }

    [Fact]
    public void WarpPlaysTheFirstEventWhosePreconditionsPass()
    {
        // Host.Warp plays the first Town event that may play: the one printing 'arrived' must
        // play, and the one printing 'never' must not.
        string log = Run("warp Town 0 0");
        Assert.Contains("arrived", log);
        Assert.DoesNotContain("never", log);
    }

    [Fact]
    public void ConsoleCommandsReadWornItemsAndDynamicDialogue()
    {
        // Host's wear puts shirt into shirtItem and hat into the hat field; the output below is
        // what these commands are expected to log for those items.
        string log = Run("wear shirt 1215", "wear hat MMMLittleWitchHat", "testThoseDamnClothesCommands", "showWornItems", "dd Abigail nothing/weather", "ddd", "dd Abigail nothing");
        Assert.Contains("[Trace] True\n[Trace] True\n[Trace] False\n[Trace] False\n[Trace] False", log);
        Assert.Contains("Shirt: 1215", log);
        Assert.Equal(1000, Regex.Matches(log, "Looks like rain").Count);
        Assert.True(log.Contains("[Trace] P\n") && log.Contains("[Trace] F\n"));
        Assert.Contains("[DynamicDialogueCode Abigail nothing]", log);
    }

    [Fact]
    public void QuestionsRandomEventsAndActorsBecomeTheGamesCommands()
    {
        string log = Play(@"addAnswer Yes print y\print yy/addAnswer ""No way"" print n/dynamicQuestion Well?/addRandomEvent e1 e2 e3/switchRandomEvent/"
            + @"tempActor Bob 3 4 2/speakRandom Abigail ""one"" ""two""/sim/unsim/endsim/animateName Abigail wave 50", "click left");
        Assert.Contains(@"[game] quickQuestion Well?#Yes#No way(break)print y\print yy(break)print n", log);
        Assert.Matches(@"\[game\] switchEvent e[123]", log);
        Assert.Contains("[game] addTemporaryActor Bob 16 32 3 4 2 false Character", log);
        Assert.Matches(@"\[game\] Abigail: (one|two)", log);
        Assert.Contains("[game] beginSimultaneousCommand\n[game] endSimultaneousCommand\n[game] endSimultaneousCommand", log);
        Assert.Contains("[game] animate Abigail false true 50 2 3", log);
    }

    [Fact]
    public void ActorsDoorsSpritesCameraAndEndTeleport()
    {
        var here = Game1.currentLocation;
        // Starts closed so openAllDoors has something to change.
        here.interiorDoors[new Point(1, 1)] = false;
        string log = Play("showFrameWithFlip Abigail 5 true/haltCharacter Abigail/openAllDoors/spriteObject 30 2 3/moveCamera 10 10 200/cg red/endTeleport Farm 1 2");
        Assert.True(last.getActorByName("Abigail") is { flip: true, Sprite.CurrentFrame: 5 });
        Assert.Contains("[game] Abigail halts", log);
        Assert.True(here.interiorDoors[new Point(1, 1)]);
        // Sprite 30 in the 24-wide sheet: 30 % 24 × 16 = 96 and 30 / 24 × 16 = 16. Tile 2, 3 times
        // 64 gives 128, 192.
        Assert.Equal((new Rectangle(96, 16, 16, 16), new Vector2(128, 192)), (here.TemporarySprites[^1].SourceRect, here.TemporarySprites[^1].Position));
        Assert.Equal((32, 312), (Game1.viewport.X, Game1.viewport.Y));
        // The event ends here, and its exit warp to Farm is expected to hide the CG, as a warp did
        // in the first test.
        Assert.Equal("Farm", Game1.currentLocation.Name);
        Assert.False(CGManager.ShowingCg);
    }

    [Fact]
    public void BadEventInputIsLoggedAndSkipped()
    {
        // Each bad command is expected to log its error and be skipped, so the event still reaches
        // 'print end'.
        string log = Play("clearRandomEvents/switchRandomEvent/animateName Abigail nosuch/print end");
        Assert.Contains("no random events were added", log);
        Assert.Contains("no animation description nosuch", log);
        Assert.Contains("[Info] end", log);
    }

    [Fact]
    public void PuppetsAreAnimatedFadedRotatedOrderedAndGoWithTheEvent()
    {
        // puppetPosition a sets position 10 20, source 0 0 32 32, scale 2 3, flip and depth 5.
        // With loop off and 20 ms frames, by 300 ms 'run' rests on its last frame, 3, and 3 × 32 =
        // 96 is the expected source x. b fades out within 100 ms, and puppetFront gives it the
        // higher depth.
        Hold("cg red/puppet a blob 100 100/puppet b blob 200 100/puppetPosition a 10 20 0 0 32 32 2 3 true 5/"
            + "puppetDefineAnimation a run 20 1 2 3/puppetAnimate a run false/puppetFadeOut b 100/puppetFront b/puppetRotateTo b 90/puppetScale b 2/puppetHide a");
        Thread.Sleep(300);
        var (a, b) = (PuppetManager.puppets["a"], PuppetManager.puppets["b"]);
        Assert.Equal((new Rectangle(96, 0, 32, 32), new Vector2(10, 20), new Vector2(2, 3), true, false), (a.Source, a.Position, a.Scale, a.Flip, a.Shown));
        Assert.Equal((0f, MathHelper.PiOver2, new Vector2(2)), (b.Alpha, b.Rotation, b.Scale));
        Assert.True(b.Depth > a.Depth);
        Run("click left");
        Assert.Empty(PuppetManager.puppets);
    }

    [Fact]
    public void PuppetPositionFormsFramesFadesAndTheTriggerAction()
    {
        // Short forms: four values are expected to give x, y, one scale and depth, and five give
        // x, y, two scales and depth. The fade for e takes 0 ms, so its alpha is 0.5 at once. d's
        // fade-in lasts 100000 ms, so its alpha has barely risen, hence the range check.
        Hold("puppet c blob 0 0/puppetPosition c 1 2 3 4/puppet d blob 0 0/puppetPosition d 5 6 7 8 9/"
            + "puppet e blob 0 0/puppetPosition e 0 0 0 0 32 16 1 1 false 0/puppetFrame e 5/puppetFade e 0.5 0/puppetFadeIn d 100000");
        var p = PuppetManager.puppets;
        Assert.Equal((new Vector2(1, 2), new Vector2(3), 4f), (p["c"].Position, p["c"].Scale, p["c"].Depth));
        Assert.Equal((new Vector2(5, 6), new Vector2(7, 8), 9f), (p["d"].Position, p["d"].Scale, p["d"].Depth));
        Assert.Equal((new Rectangle(32, 16, 32, 16), 0.5f), (p["e"].Source, p["e"].Alpha));
        Assert.InRange(p["d"].Alpha, 0.0001f, 0.1f);
        Assert.Contains("usage: puppets clear", Run("action puppets dance"));
        Run("action puppets clear");
        Assert.Empty(p);
        Run("click left");
    }
}
