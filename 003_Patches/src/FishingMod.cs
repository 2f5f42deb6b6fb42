/*
 * Registers the fishing item, crate and entity classes, loads the mod config and the loot pools,
 * and keeps Hooks, the map from a player's entity id to the entity id of that player's fishing
 * hook. ItemFishingPole writes the map on the server. Every 250 ms the server drops entries whose
 * hook is gone or dead and broadcasts the whole map. On each message the client replaces the
 * contents of its own map, which FishingLineRenderer is handed.
 */
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

public class FishingMod : ModSystem
{
    public LootPool normalCrate, copperCrate, tungstenCrate, saltWaterPool, boilingWaterPool, lavaPool, regularWaterPool;

    // Player entity id -> id of the hook it cast, sent from the server to the client
    public Dictionary<long, long> Hooks = new Dictionary<long, long>();

    IServerNetworkChannel serverChannel;

    public override void Start(ICoreAPI api)
    {
        ModConfig.Loaded = api.LoadModConfig<ModConfig>("fishing.json") ?? new ModConfig();
        // Storing the loaded or default config writes fishing.json back, so a first run leaves a
        // file with defaults.
        api.StoreModConfig(ModConfig.Loaded, "fishing.json");

        api.RegisterItemClass("ItemFishingPole", typeof(ItemFishingPole));
        api.RegisterItemClass("ItemLootCrate", typeof(ItemLootCrate));
        api.RegisterEntity("EntityFishingHook", typeof(EntityFishingHook));
        api.RegisterEntity("EntityLeviathanHead", typeof(EntityLeviathanHead));

        Dictionary<string, LootPool> pools = api.Assets.GetMany<Dictionary<string, LootPool>>(api.Logger, "config/lootpools.json", "fishing").Values.First();
        // Each public LootPool field is filled from the entry of lootpools.json with the field's
        // own name, so a name missing from the file throws KeyNotFoundException.
        foreach (var field in GetType().GetFields().Where(f => f.FieldType == typeof(LootPool)))
        {
            field.SetValue(this, pools[field.Name]);
        }
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        serverChannel = api.Network.RegisterChannel("fishingchannel").RegisterMessageType<SyncHooksMessage>();
        api.Event.RegisterGameTickListener(dt => SyncHooks(api.World), 250);
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        api.Network.RegisterChannel("fishingchannel").RegisterMessageType<SyncHooksMessage>().SetMessageHandler<SyncHooksMessage>(OnSyncHooks);
        api.Event.RegisterRenderer(new FishingLineRenderer(api, Hooks), EnumRenderStage.Opaque, "fishingline");
    }

    void SyncHooks(IWorldAccessor world)
    {
        // ToList takes the stale keys first, because removing from the dictionary while
        // enumerating its keys would throw.
        foreach (long playerId in Hooks.Keys.Where(id => world.GetEntityById(Hooks[id])?.Alive != true).ToList())
        {
            Hooks.Remove(playerId);
        }
        serverChannel.BroadcastPacket(new SyncHooksMessage { idMessage = Hooks });
    }

    void OnSyncHooks(SyncHooksMessage message)
    {
        Hooks.Clear();
        // A message whose map is null leaves the client with no hooks.
        foreach (KeyValuePair<long, long> pair in message.idMessage ?? new Dictionary<long, long>())
        {
            Hooks.Add(pair.Key, pair.Value);
        }
    }
}
