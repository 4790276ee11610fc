// Stand-in for the game, not the real one: only the types and members the mod calls, written from its calls.
// Game1 is a real MonoGame window; of the game's own event commands it performs speak and end and logs the rest.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Netcode;
using StardewModdingAPI;
using StardewValley.Delegates;
using StardewValley.Menus;
using StardewValley.TokenizableStrings;

namespace StardewValley;

public class Game1 : Game
{
    public static GraphicsDeviceManager graphics;
    public static Game1 game1;
    public static GameTime currentGameTime = new();
    public static LocalizedContentManager content, temporaryContent;
    public static Event CurrentEvent;
    public static GameLocation currentLocation;
    public static Farmer player = new();
    public static Random random = new();
    public static xTile.Dimensions.Rectangle viewport, uiViewport;
    public static Options options = new();
    public static Texture2D mouseCursors, staminaRect;
    public static SpriteBatch spriteBatch;
    public static DialogueBox activeClickableMenu;
    public static int ticks;
    internal static List<NPC> characters = new();
    private static Dictionary<string, GameLocation> locations = new();
    public bool takingMapScreenshot;
    private Mod mod;

    public Game1(string contentFolder, Mod mod)
    {
        game1 = this;
        this.mod = mod;
        graphics = new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 1280, PreferredBackBufferHeight = 720 };
        content = temporaryContent = new LocalizedContentManager { root = contentFolder };
        IsMouseVisible = true;
    }

    protected override void LoadContent()
    {
        uiViewport = viewport = new(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
        spriteBatch = new SpriteBatch(GraphicsDevice);
        // Blank placeholder art.
        mouseCursors = staminaRect = new Texture2D(GraphicsDevice, 1, 1);
        staminaRect.SetData(new[] { Color.White });
        Host.Load(mod);
    }

    protected override void Update(GameTime gameTime)
    {
        currentGameTime = gameTime;
        while (Host.Lines.TryDequeue(out var line))
            Host.Line(line);
        // While a dialogue box is open the event waits.
        if (activeClickableMenu == null)
            CurrentEvent?.Update(gameTime);
        DelayedAction.Update();
        activeClickableMenu?.update(gameTime);
        Host.Helper.Events.GameLoop.UpdateTicked?.Invoke(null, new());
        ticks++;
    }

    protected override void Draw(GameTime gameTime)
    {
        GraphicsDevice.Clear(Color.DarkOliveGreen);
        spriteBatch.Begin();
        Host.Helper.Events.Display.RenderingHud?.Invoke(null, new());
        Host.Helper.Events.Display.RenderedHud?.Invoke(null, new());
        activeClickableMenu?.draw(spriteBatch);
        spriteBatch.End();
    }

    public static Point getMousePosition() => Mouse.GetState().Position;
    public static int getOldMouseX() => Mouse.GetState().X;
    public static int getOldMouseY() => Mouse.GetState().Y;
    public static NPC getCharacterFromName(string name) => characters.Find(c => c.Name == name);
    /// <summary>
    /// An unknown name creates and stores a new empty location here; the game returns null for a
    /// name it does not know.
    /// </summary>
    public static GameLocation getLocationFromName(string name) => locations.TryGetValue(name, out var l) ? l : locations[name] = new GameLocation { Name = name };

    public static void drawDialogue(NPC speaker)
    {
        string text = speaker.CurrentDialogue.Pop();
        Console.WriteLine($"[game] {speaker.Name}: {text}");
        activeClickableMenu = new DialogueBox();
    }

    // Plays an event from Data/Events/<Location>.json; with no ID, the first of the current location's that may play.
    public static bool PlayEvent(string eventId, bool checkPreconditions = true, bool checkSeen = true)
    {
        foreach (var file in Host.Files(Path.Combine(content.root, "Data", "Events")))
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (eventId == null && name != currentLocation.Name) continue;
            var location = getLocationFromName(name);
            foreach (var (key, script) in content.Load<Dictionary<string, string>>("Data/Events/" + name))
            {
                var parts = key.Split('/');
                if (eventId != null && parts[0] != eventId || checkSeen && player.eventsSeen.Contains(parts[0])
                    || checkPreconditions && !parts.Skip(1).All(p => Event.CheckPrecondition(location, parts[0], p)))
                    continue;
                currentLocation = location;
                player.eventsSeen.Add(parts[0]);
                CurrentEvent = new Event(script, location);
                return true;
            }
        }
        return false;
    }
}

public class Options
{
    public bool SnappyMenus;
}

// Reads <name>.png as a texture and <name>.json as data from the content folder.
public class LocalizedContentManager
{
    public string root;
    private Dictionary<string, object> cache = new();

    private string PathOf<T>(string name) => Path.Combine(root, name.Replace('\\', '/') + (typeof(T) == typeof(Texture2D) ? ".png" : ".json"));

    public bool DoesAssetExist<T>(string name) => File.Exists(PathOf<T>(name));

    /// <summary>
    /// Reads loose .png and .json files straight from the folder and caches them by path; the
    /// game's content manager loads compiled .xnb assets through its asset pipeline.
    /// </summary>
    public T Load<T>(string name)
    {
        string path = PathOf<T>(name);
        if (!cache.TryGetValue(path, out var asset))
            cache[path] = asset = typeof(T) == typeof(Texture2D) ? Texture2D.FromFile(Game1.graphics.GraphicsDevice, path) : JsonSerializer.Deserialize<T>(File.ReadAllText(path));
        return (T)asset;
    }
}

public class Event
{
    private static Dictionary<string, EventCommandDelegate> commands = new(StringComparer.OrdinalIgnoreCase);
    private static Dictionary<string, string> aliases = new(StringComparer.OrdinalIgnoreCase);
    private static Dictionary<string, EventPreconditionDelegate> preconditions = new(StringComparer.OrdinalIgnoreCase);

    public static void RegisterCommand(string name, EventCommandDelegate action) => commands[name] = action;
    public static void RegisterCommandAlias(string alias, string name) => aliases[alias] = name;
    public static void RegisterPrecondition(string name, EventPreconditionDelegate action) => preconditions[name] = action;

    // A precondition that the stand-in does not know passes.
    internal static bool CheckPrecondition(GameLocation location, string eventId, string precondition)
    {
        var args = ArgUtility.SplitBySpaceQuoteAware(precondition);
        return !preconditions.TryGetValue(args[0], out var check) || check(location, eventId, args);
    }

    public List<string> eventCommands;
    public int CurrentCommand = 3;
    public bool skippable;
    public List<NPC> actors = new();
    private GameLocation location;
    private string exitLocation;
    private Point exitTile;

    // music/viewport x y/actor x y facing .../command/...
    public Event(string script, GameLocation location)
    {
        this.location = location;
        eventCommands = script.Split('/').ToList();
        var actorList = eventCommands[2].Split(' ');
        for (int i = 0; i + 3 < actorList.Length; i += 4)
            if (actorList[i] != "farmer") actors.Add(new NPC { Name = actorList[i] });
    }

    public NPC getActorByName(string name) => actors.Find(a => a.Name == name);
    public void InsertNextCommands(string[] commands) => eventCommands.InsertRange(CurrentCommand + 1, commands);
    public void ReplaceCurrentCommand(string command) => eventCommands[CurrentCommand] = command;

    public void setExitLocation(string location, int x, int y)
    {
        exitLocation = location;
        exitTile = new Point(x, y);
    }

    public void LogCommandErrorAndSkip(string[] args, string error)
    {
        Console.WriteLine($"[game] event command '{string.Join(" ", args)}' failed: {error}");
        CurrentCommand++;
    }

    public void exitEvent()
    {
        Game1.CurrentEvent = null;
        if (exitLocation != null) Host.Warp(exitLocation, exitTile.X, exitTile.Y);
    }

    internal void Update(GameTime time) => CheckForNextCommand(location, time);

    private void CheckForNextCommand(GameLocation location, GameTime time)
    {
        if (CurrentCommand >= eventCommands.Count)
        {
            exitEvent();
            return;
        }
        string text = eventCommands[CurrentCommand];
        var args = ArgUtility.SplitBySpaceQuoteAware(text);
        try
        {
            string name = aliases.GetValueOrDefault(args[0], args[0]);
            if (commands.TryGetValue(name, out var command))
                command(this, args, new EventContext { Location = location });
            else if (name.Equals("end", StringComparison.OrdinalIgnoreCase))
                exitEvent();
            else if (name.Equals("speak", StringComparison.OrdinalIgnoreCase))
            {
                var speaker = getActorByName(args[1]);
                speaker.CurrentDialogue.Push(TokenParser.ParseText(args[2]));
                Game1.drawDialogue(speaker);
                CurrentCommand++;
            }
            else
            {
                Console.WriteLine($"[game] {name}{text.TrimStart()[args[0].Length..]}");
                CurrentCommand++;
            }
        }
        catch (Exception e)
        {
            LogCommandErrorAndSkip(args, e.Message);
        }
    }
}

public class GameLocation
{
    internal static Dictionary<string, Func<GameLocation, string[], Farmer, Point, bool>> tileActions = new(StringComparer.OrdinalIgnoreCase);
    public static void RegisterTileAction(string key, Func<GameLocation, string[], Farmer, Point, bool> action) => tileActions[key] = action;

    public string Name;
    public Dictionary<Point, bool> interiorDoors = new();
    public List<TemporaryAnimatedSprite> TemporarySprites = new();
}

/// <summary>
/// The flipped, alphaFade and color arguments are ignored here; the game's sprite keeps and uses
/// them.
/// </summary>
public class TemporaryAnimatedSprite(string textureName, Rectangle sourceRect, Vector2 position, bool flipped, float alphaFade, Color color)
{
    public string TextureName = textureName;
    public Rectangle SourceRect = sourceRect;
    public Vector2 Position = position;
}

public static class ItemRegistry
{
    /// <summary>
    /// Any ID gives data here; the game gives its error item for an ID it cannot find.
    /// </summary>
    public static ParsedItemData GetDataOrErrorItem(string itemId) => new(itemId);
}

// Objects are 16x16 sprites in Maps/springobjects, 24 a row, at their numeric ID; any other ID shows sprite 0.
public class ParsedItemData(string itemId)
{
    public string TextureName => "Maps\\springobjects";

    public Rectangle GetSourceRect()
    {
        int index = int.TryParse(itemId, out var i) ? i : 0;
        return new Rectangle(index % 24 * 16, index / 24 * 16, 16, 16);
    }
}

public class Farmer
{
    public NetRef<Item> hat = new(), shirtItem = new(), pantsItem = new(), boots = new(), leftRing = new(), rightRing = new();
    public HashSet<string> mailReceived = new(), locationsVisited = new(), eventsSeen = new();
    public Inventory Items = new();
}

public class Item
{
    public string ItemId;
    public int Stack = 1;
}

public class Inventory : List<Item>
{
    public bool ContainsId(string itemId, int minimum) => this.Where(i => i.ItemId == itemId).Sum(i => i.Stack) >= minimum;
}

public class NPC
{
    public string Name;
    public Dictionary<string, string> Dialogue;
    public AnimatedSprite Sprite = new();
    public bool flip;
    public Stack<string> CurrentDialogue = new();

    /// <summary>
    /// Only logs; the game's Halt stops the character's movement.
    /// </summary>
    public void Halt() => Console.WriteLine($"[game] {Name} halts");
}

public class AnimatedSprite
{
    public int CurrentFrame;
}

public class DelayedAction
{
    private static List<(double at, Action action)> pending = new();

    public static void functionAfterDelay(Action func, int delay) => pending.Add((Game1.currentGameTime.TotalGameTime.TotalMilliseconds + delay, func));

    internal static void Update()
    {
        foreach (var p in pending.Where(p => p.at <= Game1.currentGameTime.TotalGameTime.TotalMilliseconds).ToList())
        {
            pending.Remove(p);
            p.action();
        }
    }
}

public static class ArgUtility
{
    public static string[] SplitBySpaceQuoteAware(string input) => Regex.Matches(input, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
    public static bool GetBool(string[] array, int index, bool defaultValue = false) => index < array.Length ? bool.Parse(array[index]) : defaultValue;
    /// <summary>
    /// A present but non-numeric value throws FormatException here; the game's ArgUtility returns
    /// the default for an invalid value as well as for a missing one.
    /// </summary>
    public static int GetInt(string[] array, int index, int defaultValue = 0) => index < array.Length ? int.Parse(array[index], CultureInfo.InvariantCulture) : defaultValue;
    public static float GetFloat(string[] array, int index, float defaultValue = 0) => index < array.Length ? float.Parse(array[index], CultureInfo.InvariantCulture) : defaultValue;
}

public static class Utility
{
    public static Vector2 PointToVector2(Point p) => new(p.X, p.Y);

    // Keeps the rectangle inside the screen.
    public static void makeSafe(ref Rectangle r)
    {
        r.X = Math.Clamp(r.X, 0, Math.Max(0, Game1.uiViewport.Width - r.Width));
        r.Y = Math.Clamp(r.Y, 0, Math.Max(0, Game1.uiViewport.Height - r.Height));
    }
}

public static class GameStateQuery
{
    private static Dictionary<string, GameStateQueryDelegate> queries = new(StringComparer.OrdinalIgnoreCase);

    public static void Register(string queryKey, GameStateQueryDelegate queryDelegate) => queries[queryKey] = queryDelegate;

    // Comma-separated queries must all pass; an unknown one fails.
    public static bool CheckConditions(string queryString) => queryString.Split(',').All(q =>
    {
        var query = ArgUtility.SplitBySpaceQuoteAware(q);
        return queries.TryGetValue(query[0], out var check) && check(query, new GameStateQueryContext { Player = Game1.player });
    });
}
