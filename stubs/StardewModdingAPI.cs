// Stand-in for the mod loader (its API and its start), not the real one: only what the mod calls, written from
// its calls. The loader's interfaces are plain classes here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Netcode;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.Triggers;

namespace StardewModdingAPI;

public enum LogLevel { Trace, Debug, Info, Warn, Error, Alert }

public interface IMod { }

public abstract class Mod : IMod
{
    public IModHelper Helper { get; internal set; }
    public IMonitor Monitor { get; internal set; }
    public abstract void Entry(IModHelper helper);
}

public class IMonitor
{
    /// <summary>
    /// Every level, Trace included, goes to standard output here with only the level as prefix;
    /// SMAPI keeps Trace messages out of its console by default and writes them to its log file.
    /// </summary>
    public void Log(string message, LogLevel level = LogLevel.Trace) => Console.WriteLine($"[{level}] {message}");
}

public class IModHelper(string modId)
{
    public IModEvents Events = new();
    public ICommandHelper ConsoleCommands = new();
    public IModRegistry ModRegistry = new(modId);
}

public class ICommandHelper
{
    internal Dictionary<string, Action<string, string[]>> commands = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// A second Add with the same name replaces the earlier callback, and the documentation is
    /// dropped; SMAPI throws when a command name is already registered.
    /// </summary>
    public void Add(string name, string documentation, Action<string, string[]> callback) => commands[name] = callback;
}

// Only this mod is loaded.
public class IModRegistry(string modId)
{
    public string ModID => modId;
    public bool IsLoaded(string uniqueID) => string.Equals(uniqueID, modId, StringComparison.OrdinalIgnoreCase);
}

/// <summary>Plays the loader's part: loads the mod into the game, raises its events and runs console lines.</summary>
public static class Host
{
    public static readonly ConcurrentQueue<string> Lines = new();
    internal static IModHelper Helper;

    public static void Run(string contentFolder, Mod mod)
    {
        new Thread(() => { for (string line; (line = Console.ReadLine()) != null;) Lines.Enqueue(line); }) { IsBackground = true }.Start();
        using var game = new Game1(contentFolder, mod);
        game.Run();
    }

    internal static string[] Files(string folder) => Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : [];

    internal static void Load(Mod mod)
    {
        string manifest = Path.Combine(Path.GetDirectoryName(mod.GetType().Assembly.Location), "manifest.json");
        mod.Helper = Helper = new IModHelper(JsonDocument.Parse(File.ReadAllText(manifest)).RootElement.GetProperty("UniqueID").GetString());
        mod.Monitor = new IMonitor();
        // Each dialogue file makes a world NPC.
        foreach (var file in Files(Path.Combine(Game1.content.root, "Characters", "Dialogue")))
        {
            string name = Path.GetFileNameWithoutExtension(file);
            Game1.characters.Add(new NPC { Name = name, Dialogue = Game1.content.Load<Dictionary<string, string>>("Characters/Dialogue/" + name) });
        }
        Game1.currentLocation = Game1.getLocationFromName("Farm");
        mod.Entry(Helper);
        Helper.Events.GameLoop.GameLaunched?.Invoke(null, new());
    }

    internal static void Warp(string location, int x, int y)
    {
        Game1.currentLocation = Game1.getLocationFromName(location);
        Game1.player.locationsVisited.Add(location);
        Helper.Events.Player.Warped?.Invoke(null, new());
        Game1.PlayEvent(null);
    }

    internal static void Line(string line)
    {
        var args = ArgUtility.SplitBySpaceQuoteAware(line);
        if (args.Length == 0) return;
        string rest = line.Trim()[args[0].Length..].Trim();
        try
        {
            if (Helper.ConsoleCommands.commands.TryGetValue(args[0], out var command))
            {
                command(args[0], args[1..]);
                return;
            }
            switch (args[0])
            {
                case "warp": Warp(args[1], ArgUtility.GetInt(args, 2), ArgUtility.GetInt(args, 3)); break;
                case "ebi": if (!Game1.PlayEvent(args[1], false, false)) Console.WriteLine("[host] no event " + args[1]); break;
                case "action": if (!TriggerActionManager.TryRunAction(rest, out var error)) Console.WriteLine("[host] action failed: " + error); break;
                case "tileaction": GameLocation.tileActions[args[1]](Game1.currentLocation, args[1..], Game1.player, Point.Zero); break;
                case "mail": Game1.player.mailReceived.Add(args[1]); break;
                case "item": Game1.player.Items.Add(new Item { ItemId = args[1], Stack = ArgUtility.GetInt(args, 2, 1) }); break;
                case "wear": ((NetRef<Item>)typeof(Farmer).GetField(args[1] is "shirt" or "pants" ? args[1] + "Item" : args[1]).GetValue(Game1.player)).Value = new Item { ItemId = args[2] }; break;
                case "click":
                case "key":
                    Helper.Events.Input.ButtonPressed?.Invoke(null, new());
                    var box = Game1.activeClickableMenu;
                    if (args[0] == "key") box?.receiveKeyPress(Enum.Parse<Keys>(args[1], true));
                    else if (args[1] == "right") box?.receiveRightClick(0, 0);
                    else box?.receiveLeftClick(0, 0);
                    break;
                case "quit": Game1.game1.Exit(); break;
                default: Console.WriteLine("[host] unknown command " + args[0]); break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"[Error] {args[0]} failed: {e.GetType().Name}: {e.Message}");
        }
    }
}
