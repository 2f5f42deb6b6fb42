/*
 * Holds the mod's on/off switches, all true by default, with one shared static instance in Loaded.
 */
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

public class ModConfig
{
    // Config Settings
    public bool flotsamEnabled {get; set; } = true;
    public bool fishingEntities { get; set; } = true;
    public bool anomalies { get; set; } = true;
    public static ModConfig Loaded { get; set; } = new ModConfig();
}
