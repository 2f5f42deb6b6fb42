// The short host program: loads the mods into the game's stand-in, starts both sides, joins one player,
// ticks a little and prints what each mod registered.
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.Common;

// Both sides start before the player joins, and ticking lets the registered tick listeners run
// before the report.
var game = new Game().Start();
game.JoinPlayer("player", EnumGameMode.Survival);
game.Tick(20);

// For each mod assembly, its mod systems and registered classes are listed, each matched by the
// assembly its type comes from.
foreach (var assembly in game.ModAssemblies)
{
    Console.WriteLine("Mod " + assembly.GetName().Name);
    foreach (var system in game.Server.Loader.Systems.Where(s => s.GetType().Assembly == assembly))
        Console.WriteLine("  mod system  " + system.GetType().FullName);
    foreach (var (kind, name, type) in game.Server.Registry.Registered.Where(r => r.Type.Assembly == assembly))
        Console.WriteLine("  " + kind + " class  " + name);
}
// Blocks and items outside the game domain are listed by code path, grouped per domain.
foreach (var group in game.ServerWorld.Blocks.Cast<CollectibleObject>().Concat(game.ServerWorld.Items).Where(c => c.Code.Domain != "game").GroupBy(c => c.Code.Domain))
    Console.WriteLine("Domain " + group.Key + ": " + string.Join(", ", group.Select(c => c.Code.Path)));
// Blocks that carry any behavior from an assembly other than the one defining Game are grouped by
// their full list of behavior names.
foreach (var group in game.ServerWorld.Blocks.Where(b => b.BlockBehaviors.Any(bh => bh.GetType().Assembly != typeof(Game).Assembly))
    .GroupBy(b => string.Join(", ", b.BlockBehaviors.Select(bh => bh.GetType().Name))))
    Console.WriteLine("Patched with " + group.Key + ": " + string.Join(", ", group.Select(b => b.Code)));
// Only log lines containing Error or Warning are printed, server lines first.
foreach (var line in game.Server.Log.Lines.Concat(game.Client.Log.Lines).Where(l => l.Contains("Error") || l.Contains("Warning")))
    Console.WriteLine(line);
