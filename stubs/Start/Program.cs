// Stand-in of the mod loader's start: loads the mod from the content folder given as the first argument.
StardewModdingAPI.Host.Run(args[0], new StardewCGEvents.ModEntry());
