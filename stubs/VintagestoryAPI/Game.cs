// Stand-in for the game itself: loads the mods and assets into a server side and a client side in one
// process (as single player does), joins players, ticks, and carries out a player's actions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    public partial class Game
    {
        public ServerCoreAPI Server;
        public ClientCoreAPI Client;
        public ServerWorld ServerWorld => (ServerWorld)Server.GameWorld;
        public ClientWorld ClientWorld => (ClientWorld)Client?.GameWorld;
        public AssetManager Assets;
        public List<Assembly> ModAssemblies;
        public Dictionary<long, Entity> Entities = new();
        public List<Player> Players = new();
        public long ElapsedMilliseconds;
        public Random Rand = new Random();
        public int SeaLevel = 110;
        /// <summary>
        /// Each Game gets its own fresh data folder under the temp path.
        /// </summary>
        public string DataPath = Path.Combine(Path.GetTempPath(), "vsstandin-" + Guid.NewGuid().ToString("N"));
        long nextEntityId;

        /// <summary>Finds the mod assemblies (those beside this one that reference the game's API) and the asset folders</summary>
        public Game(params string[] extraAssetFolders)
        {
            string dir = AppContext.BaseDirectory;
            var api = typeof(Game).Assembly.GetName().Name;
            ModAssemblies = Directory.GetFiles(dir, "*.dll")
                .Where(f => AssemblyName.GetAssemblyName(f) is var n && n.Name != api && SafeRefs(f).Contains(api))
                .Select(f => Assembly.Load(AssemblyName.GetAssemblyName(f)))
                .Where(a => a.GetTypes().Any(t => typeof(ModSystem).IsAssignableFrom(t))).OrderBy(a => a.GetName().Name).ToList();
            Assets = new AssetManager(new[] { Path.Combine(dir, "assets") }.Concat(extraAssetFolders));
        }

        static string[] SafeRefs(string file)
        {
            try { return Assembly.Load(AssemblyName.GetAssemblyName(file)).GetReferencedAssemblies().Select(r => r.Name).ToArray(); }
            catch { return new string[0]; }
        }

        /// <summary>Starts the server side, then the client side, in the game's order</summary>
        public Game Start()
        {
            Server = new ServerCoreAPI { Game = this, Log = new Logger("Server") };
            Server.ServerEvent = new ServerEventAPI(this);
            Server.ServerNetwork = new ServerNetworkAPI(this);
            Server.GameWorld = new ServerWorld(this, Server);
            Assets.ApplyPatches(Server.Log);
            Lang.Load(Assets);
            StartSide(Server);
            Client = new ClientCoreAPI { Game = this, Log = new Logger("Client") };
            Client.ClientEvent = new ClientEventAPI(this);
            Client.ClientNetwork = new ClientNetworkAPI(this);
            Client.GuiApi = new GuiAPI(Client);
            Client.GameWorld = new ClientWorld(this, Client);
            StartSide(Client);
            return this;
        }

        void StartSide(CoreAPIBase api)
        {
            var types = new[] { typeof(Game).Assembly }.Concat(ModAssemblies).SelectMany(a => a.GetTypes())
                .Where(t => typeof(ModSystem).IsAssignableFrom(t) && !t.IsAbstract);
            foreach (var t in types)
            {
                var system = (ModSystem)Activator.CreateInstance(t);
                if (system.ShouldLoad(api.Side)) api.Loader.systems.Add(system);
            }
            api.Loader.systems = api.Loader.systems.OrderBy(s => s.ExecuteOrder()).ToList();
            foreach (var s in api.Loader.systems) s.StartPre(api);
            foreach (var s in api.Loader.systems) s.Start(api);
            LoadTypes(api);
            // AssetsFinalize is never called here.
            foreach (var s in api.Loader.systems) s.AssetsLoaded(api);
            foreach (var s in api.Loader.systems)
            {
                if (api is ServerCoreAPI sapi) s.StartServerSide(sapi);
                else s.StartClientSide((ClientCoreAPI)api);
            }
            foreach (var b in api.GameWorld.BlockList) b.OnLoaded(api);
            foreach (var i in api.GameWorld.ItemList) i.OnLoaded(api);
        }

        /// <summary>Makes the blocks, items and entity types of this side from blocktypes/, itemtypes/ and entities/</summary>
        void LoadTypes(CoreAPIBase api)
        {
            var world = api.GameWorld;
            var reg = api.Registry;
            // Air gets block id 0 and each later block the next id in load order; items are
            // numbered from 1, with no id mapping kept between runs.
            world.BlockList.Add(new Block { Code = new AssetLocation("game:air"), MatterState = "gas" });
            foreach (var kv in Assets.All)
            {
                // An asset whose "enabled" is false is skipped, as are files outside blocktypes,
                // itemtypes and entities.
                if (kv.Value is not JObject json || json["enabled"]?.Value<bool>() == false) continue;
                string folder = kv.Key.Path.Split('/')[0];
                if (folder != "blocktypes" && folder != "itemtypes" && folder != "entities") continue;
                foreach (var (code, variant, vjson) in AssetManager.Variants(kv.Key, json))
                {
                    if (folder == "entities")
                    {
                        world.EntityTypes[code] = new EntityProperties
                        {
                            Code = code, Class = vjson["class"]?.ToString(), Variant = variant, Attributes = new JsonObject(vjson["attributes"]),
                            Behaviors = (vjson["behaviors"] as JArray)?.Select(b => new JsonObject(b)).ToList() ?? new()
                        };
                        continue;
                    }
                    var dict = folder == "blocktypes" ? reg.BlockClasses : reg.ItemClasses;
                    var obj = (CollectibleObject)Activator.CreateInstance(dict[vjson["class"]?.ToString() ?? (folder == "blocktypes" ? "Block" : "Item")]);
                    obj.Code = code;
                    obj.Class = vjson["class"]?.ToString();
                    obj.Variant = new(variant);
                    obj.LoadFromJson(vjson);
                    if (obj is Block block)
                    {
                        block.BlockId = world.BlockList.Count;
                        block.EntityClass = vjson["entityClass"]?.ToString();
                        block.MatterState = vjson["matterState"]?.ToString() ?? "solid";
                        block.BlockBehaviors = (vjson["behaviors"] as JArray ?? new JArray()).Select(b =>
                        {
                            var behavior = (BlockBehavior)Activator.CreateInstance(reg.BlockBehaviorClasses[b["name"].ToString()], block);
                            behavior.Initialize(new JsonObject(b["properties"]));
                            return behavior;
                        }).ToArray();
                        world.BlockList.Add(block);
                    }
                    else
                    {
                        obj.Id = world.ItemList.Count + 1;
                        world.ItemList.Add((Item)obj);
                    }
                }
            }
        }

        /// <summary>A player joins: their entity is spawned from game:player, their inventories made; the client is told when ready</summary>
        public Player JoinPlayer(string name, EnumGameMode mode = EnumGameMode.Survival, Vec3d pos = null)
        {
            var player = new Player { PlayerUID = name + "-uid", PlayerName = name, ClientId = Players.Count + 1 };
            player.WorldData.CurrentGameMode = mode;
            Players.Add(player);
            player.Entity = (EntityPlayer)Server.Registry.CreateEntity(ServerWorld.GetEntityType(new AssetLocation("game:player")));
            player.Entity.PlayerUID = player.PlayerUID;
            player.Entity.ServerPos.SetPos(pos ?? new Vec3d(0, SeaLevel, 0));
            player.Inventory = new PlayerInventoryManager(player, Server);
            SpawnEntity(player.Entity);
            // The client's player-ready event fires at once, for every joining player, as there is
            // one client.
            Client.ClientEvent.TriggerIsPlayerReady();
            return player;
        }

        public void SpawnEntity(Entity entity)
        {
            entity.EntityId = ++nextEntityId;
            entity.Pos.SetFrom(entity.ServerPos);
            entity.Initialize(entity.Properties, Server, 0);
            Entities[entity.EntityId] = entity;
        }

        internal void DespawnEntity(Entity entity)
        {
            if (entity is not EntityPlayer) Entities.Remove(entity.EntityId);
        }

        /// <summary>Hands a server block entity's state to its copy on the client</summary>
        public void SyncBlockEntity(BlockEntity serverEntity)
        {
            if (ClientWorld?.Accessor.GetBlockEntity(serverEntity.Pos) is not BlockEntity clientEntity) return;
            var tree = new TreeAttribute();
            serverEntity.ToTreeAttributes(tree);
            // Only this call copies server block entity state to the client; nothing syncs on its
            // own.
            clientEntity.FromTreeAttributes((ITreeAttribute)tree.Clone(), ClientWorld);
        }

        partial void PhysicsTick(Entity entity, float dt);

        /// <summary>Each tick (50 ms): tick listeners of both sides, entities, then the client's renderers</summary>
        public void Tick(int ticks = 1)
        {
            for (int i = 0; i < ticks; i++)
            {
                // Time moves only here, in fixed 50 ms steps, with server and client ticked in
                // lockstep on one thread.
                ElapsedMilliseconds += 50;
                Server.ServerEvent.RunDueListeners();
                Client.ClientEvent.RunDueListeners();
                foreach (var e in Entities.Values.ToList())
                {
                    if (!Entities.ContainsKey(e.EntityId)) continue;
                    PhysicsTick(e, 0.05f);
                    e.OnGameTick(0.05f);
                    // Pos always ends a tick equal to ServerPos.
                    e.Pos.SetFrom(e.ServerPos);
                }
                foreach (var (renderer, stage) in Client.ClientEvent.Renderers.ToList()) renderer.OnRenderFrame(0.05f, stage);
            }
        }

        /// <summary>The player places the block in their active hotbar slot at blockSel.Position (Face is the face clicked)</summary>
        public bool PlaceBlock(IPlayer player, BlockSelection blockSel)
        {
            var slot = player.InventoryManager.ActiveHotbarSlot;
            var block = ServerWorld.GetBlock(slot.Itemstack.Id);
            int oldId = ServerWorld.Accessor.GetBlockId(blockSel.Position);
            string failure = null;
            if (!block.TryPlaceBlock(ServerWorld, player, slot.Itemstack, blockSel, ref failure)) return false;
            Server.ServerEvent.TriggerDidPlaceBlock((IServerPlayer)player, oldId, blockSel, slot.Itemstack);
            if (player.WorldData.CurrentGameMode != EnumGameMode.Creative) { slot.TakeOut(1); slot.MarkDirty(); }
            return true;
        }

        /// <summary>The player breaks the block: the BreakBlock event first, then the block's own breaking and drops</summary>
        public void BreakBlock(IPlayer player, BlockPos pos)
        {
            float mult = 1;
            var handling = EnumHandling.PassThrough;
            // The selection always reports the UP face.
            Server.ServerEvent.TriggerBreakBlock((IServerPlayer)player, new BlockSelection(pos, BlockFacing.UP, ServerWorld.Accessor.GetBlock(pos)), ref mult, ref handling);
            if (handling != EnumHandling.PreventDefault) ServerWorld.Accessor.BreakBlock(pos, player, mult);
        }

        /// <summary>The player uses the block (right click), on the client then the server, held for the given seconds</summary>
        public void InteractBlock(IPlayer player, BlockSelection blockSel, float holdSeconds = 0)
        {
            var worlds = new GameWorld[] { ClientWorld, ServerWorld };
            foreach (var w in worlds) w.Accessor.GetBlock(blockSel.Position).OnBlockInteractStart(w, player, blockSel.Clone());
            float used = 0;
            while (used < holdSeconds)
            {
                Tick();
                used += 0.05f;
                bool go = true;
                // Both sides step together, and the hold ends for both as soon as either returns
                // false.
                foreach (var w in worlds) go &= w.Accessor.GetBlock(blockSel.Position).OnBlockInteractStep(used, w, player, blockSel.Clone());
                if (!go) break;
            }
            foreach (var w in worlds) w.Accessor.GetBlock(blockSel.Position).OnBlockInteractStop(used, w, player, blockSel.Clone());
        }

        /// <summary>The player uses the item in their active slot, on the client (on a copy of the slot, as the server's state wins) then on the server</summary>
        public EnumHandHandling UseItem(IPlayer player, BlockSelection blockSel = null, EntitySelection entitySel = null, float holdSeconds = 0)
        {
            var slot = player.InventoryManager.ActiveHotbarSlot;
            if (slot.Itemstack == null) return EnumHandHandling.NotHandled;
            var handling = EnumHandHandling.NotHandled;
            var clientSlot = new DummySlot(slot.Itemstack.Clone());
            Collectible(ClientWorld, slot.Itemstack).OnHeldInteractStart(clientSlot, player.Entity, blockSel, entitySel, true, ref handling);
            var serverHandling = EnumHandHandling.NotHandled;
            var collectible = Collectible(ServerWorld, slot.Itemstack);
            collectible.OnHeldInteractStart(slot, player.Entity, blockSel, entitySel, true, ref serverHandling);
            float used = 0;
            while (used < holdSeconds)
            {
                Tick();
                used += 0.05f;
                // Only the server side steps and stops; the client ran only the start, on a copy.
                if (!collectible.OnHeldInteractStep(used, slot, player.Entity, blockSel, entitySel)) break;
            }
            if (holdSeconds > 0) collectible.OnHeldInteractStop(used, slot, player.Entity, blockSel, entitySel);
            // The client's handling is returned, not the server's.
            return handling;
        }

        static CollectibleObject Collectible(GameWorld world, ItemStack stack) => stack.Class == EnumItemClass.Block ? world.GetBlock(stack.Id) : world.GetItem(stack.Id);

        /// <summary>A stack of the block or item with that code, made on the server</summary>
        public ItemStack Stack(string code, int size = 1) => new ItemStack((CollectibleObject)ServerWorld.GetItem(new AssetLocation(code)) ?? ServerWorld.GetBlock(new AssetLocation(code)), size);
    }
}
