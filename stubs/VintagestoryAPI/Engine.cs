// Stand-in for the game engine (Vintagestory.Common): class registry, assets and JSON patches, API objects
// and worlds of the two sides. Written from the mods' calls; no physics, rendering, GUI or sockets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    public partial class ClassRegistry : IClassRegistryAPI
    {
        public Dictionary<string, Type> BlockClasses = new(), BlockEntityClasses = new(), BlockBehaviorClasses = new(),
            ItemClasses = new(), EntityClasses = new(), EntityBehaviorClasses = new();
        /// <summary>What the mods registered: kind, name, type</summary>
        public List<(string Kind, string Name, Type Type)> Registered = new();

        public ClassRegistry()
        {
            // the game's own classes, under their type name and under it without the kind's prefix
            foreach (var t in typeof(ClassRegistry).Assembly.GetTypes().Where(t => t.IsPublic && !t.IsAbstract))
            {
                var dict = Kind(t);
                if (dict == null) continue;
                dict[t.Name] = t;
                foreach (var prefix in new[] { "BlockEntity", "BlockBehavior", "EntityBehavior", "Block", "Item", "Entity" })
                    if (t.Name.StartsWith(prefix) && t.Name.Length > prefix.Length) { dict.TryAdd(t.Name.Substring(prefix.Length), t); break; }
            }
        }

        Dictionary<string, Type> Kind(Type t) =>
            typeof(Block).IsAssignableFrom(t) ? BlockClasses : typeof(BlockEntity).IsAssignableFrom(t) ? BlockEntityClasses :
            typeof(BlockBehavior).IsAssignableFrom(t) ? BlockBehaviorClasses : typeof(Item).IsAssignableFrom(t) ? ItemClasses :
            typeof(Entity).IsAssignableFrom(t) ? EntityClasses : typeof(EntityBehavior).IsAssignableFrom(t) ? EntityBehaviorClasses : null;

        public void Register(string kind, Dictionary<string, Type> dict, string name, Type type)
        {
            dict[name] = type;
            Registered.Add((kind, name, type));
        }

        public Entity CreateEntity(EntityProperties entityType)
        {
            var entity = (Entity)Activator.CreateInstance(EntityClasses[entityType.Class ?? "Entity"]);
            entity.Properties = entityType;
            entity.Code = entityType.Code;
            return entity;
        }
    }

    /// <summary>Every JSON asset of every asset folder, by location; mods' JSON patches are applied to them</summary>
    public partial class AssetManager : IAssetManager
    {
        public SortedDictionary<AssetLocation, JToken> All = new(Comparer<AssetLocation>.Create((a, b) => string.CompareOrdinal(a.ToString(), b.ToString())));

        public AssetManager(IEnumerable<string> folders)
        {
            foreach (var folder in folders.Where(Directory.Exists))
                foreach (var domainDir in Directory.GetDirectories(folder))
                    foreach (var file in Directory.GetFiles(domainDir, "*.json", SearchOption.AllDirectories))
                        All[new AssetLocation(Path.GetFileName(domainDir), Path.GetRelativePath(domainDir, file).Replace('\\', '/').ToLowerInvariant())] = JToken.Parse(File.ReadAllText(file));
        }

        public Dictionary<AssetLocation, T> GetMany<T>(ILogger logger, string pathBegins, string domain = null)
        {
            var result = new Dictionary<AssetLocation, T>();
            foreach (var kv in All.Where(kv => kv.Key.Path.StartsWith(pathBegins) && (domain == null || kv.Key.Domain == domain)))
            {
                try { result[kv.Key] = kv.Value.ToObject<T>(); }
                catch (Exception e) { logger.Error("Failed loading asset {0}: {1}", kv.Key, e.Message); }
            }
            return result;
        }

        /// <summary>Applies every domain's patches/*.json (ops add, addmerge, replace, remove) to the assets they name</summary>
        public void ApplyPatches(ILogger logger)
        {
            foreach (var patchFile in All.Where(kv => kv.Key.Path.StartsWith("patches/")).ToList())
            {
                foreach (JObject patch in patchFile.Value is JArray arr ? arr : new JArray(patchFile.Value))
                {
                    if (patch["enabled"]?.Value<bool>() == false) continue;
                    var file = new AssetLocation(patch["file"].ToString());
                    if (!file.Path.EndsWith(".json")) file.Path += ".json";
                    if (!All.TryGetValue(file, out var target)) { logger.Warning("Patch in {0}: file {1} not found", patchFile.Key, file); continue; }
                    // Any op other than remove, replace and addmerge is carried out as add here.
                    // The game's patcher also knows addeach, move and copy, and reads a patch's
                    // side and dependsOn fields, which this stub never looks at.
                    try { All[file] = Apply(target, patch["op"].ToString(), patch["path"].ToString(), patch["value"]?.DeepClone()); }
                    catch (Exception e) { logger.Error("Patch in {0} on {1} failed: {2}", patchFile.Key, file, e.Message); }
                }
            }
        }

        static JToken Apply(JToken root, string op, string path, JToken value)
        {
            var parts = path.Split('/').Skip(1).Select(p => p.Replace("~1", "/").Replace("~0", "~")).ToArray();
            if (parts.Length == 0) return op == "remove" ? null : value;
            JToken parent = root;
            foreach (var p in parts.Take(parts.Length - 1)) parent = parent is JArray a ? a[int.Parse(p)] : parent[p];
            string last = parts[^1];
            if (parent is JArray array)
            {
                int i = last == "-" ? array.Count : int.Parse(last);
                if (op == "remove") array.RemoveAt(i);
                else if (op == "replace") array[i] = value;
                else if (i == array.Count) array.Add(value);
                else array.Insert(i, value);
            }
            else
            {
                var obj = (JObject)parent;
                if (op == "remove") obj.Remove(last);
                else if (op == "addmerge" && obj[last] is JContainer existing) existing.Merge(value, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Concat });
                else if (op == "replace" && obj[last] == null) throw new Exception("nothing to replace at " + path);
                else obj[last] = value;
            }
            return root;
        }

        /// <summary>The type JSON of every variant: codes from the variant groups, *ByType properties and {group} placeholders resolved</summary>
        public static IEnumerable<(AssetLocation Code, Dictionary<string, string> Variant, JObject Json)> Variants(AssetLocation file, JObject json)
        {
            var groups = (json["variantgroups"] as JArray)?.Select(g => (Code: g["code"].ToString(), States: g["states"].Select(s => s.ToString()).ToArray())).ToList() ?? new();
            IEnumerable<List<string>> combos = new[] { new List<string>() };
            // Every group's states are multiplied with every other's, so groups of 2 and 3 states
            // give 6 codes. The game also honours a group's combine mode and a type's skipVariants
            // and allowedVariants, which this stub ignores.
            foreach (var g in groups) combos = combos.SelectMany(c => g.States.Select(s => c.Append(s).ToList())).ToList();
            foreach (var combo in combos)
            {
                var code = new AssetLocation(file.Domain, string.Join("-", new[] { json["code"].ToString() }.Concat(combo)));
                var variant = groups.Select((g, i) => (g.Code, combo[i])).ToDictionary(x => x.Item1, x => x.Item2);
                yield return (code, variant, (JObject)Resolve(json.DeepClone(), code.Path, variant));
            }
        }

        static JToken Resolve(JToken token, string code, Dictionary<string, string> variant)
        {
            if (token is JObject obj)
            {
                foreach (var prop in obj.Properties().ToList())
                {
                    if (!prop.Name.EndsWith("ByType")) { prop.Value = Resolve(prop.Value, code, variant); continue; }
                    prop.Remove();
                    // Keys are matched only as * wildcards, case-sensitively, against the path
                    // with any domain dropped, and the first matching key in JSON order wins. The
                    // game also accepts keys starting with @ as regular expressions.
                    var match = ((JObject)prop.Value).Properties().FirstOrDefault(p => Regex.IsMatch(code, "^" + Regex.Escape(p.Name.Contains(':') ? p.Name.Split(':')[1] : p.Name).Replace("\\*", ".*") + "$"));
                    if (match != null) obj[prop.Name.Substring(0, prop.Name.Length - 6)] = Resolve(match.Value, code, variant);
                }
            }
            else if (token is JArray arr) for (int i = 0; i < arr.Count; i++) arr[i] = Resolve(arr[i], code, variant);
            else if (token.Type == JTokenType.String) return variant.Aggregate(token.ToString(), (s, kv) => s.Replace("{" + kv.Key + "}", kv.Value));
            return token;
        }
    }

    public partial class EventAPI : IEventAPI
    {
        class Listener { public Action<float> Handler; public int Interval; public long Next; }
        protected Game game;
        Dictionary<long, Listener> listeners = new();
        long nextId;
        public EventAPI(Game game) { this.game = game; }

        public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0)
        {
            listeners[++nextId] = new Listener { Handler = onGameTick, Interval = millisecondInterval, Next = game.ElapsedMilliseconds + millisecondInterval + initialDelayOffsetMs };
            return nextId;
        }
        public void UnregisterGameTickListener(long listenerId) => listeners.Remove(listenerId);

        internal void RunDueListeners()
        {
            foreach (var kv in listeners.ToList())
            {
                if (!listeners.ContainsKey(kv.Key) || kv.Value.Next > game.ElapsedMilliseconds) continue;
                kv.Value.Next += kv.Value.Interval;
                // The handler always gets the interval in seconds, e.g. 0.25 for a 250 ms
                // listener, whatever time has passed. The game passes the real time since the last
                // call.
                kv.Value.Handler(kv.Value.Interval / 1000f);
            }
        }
    }

    public partial class ServerEventAPI : EventAPI, IServerEventAPI
    {
        public ServerEventAPI(Game game) : base(game) { }
        public event BlockBreakDelegate BreakBlock;
        public event BlockPlacedDelegate DidPlaceBlock;
        internal void TriggerBreakBlock(IServerPlayer player, BlockSelection sel, ref float mult, ref EnumHandling handling) => BreakBlock?.Invoke(player, sel, ref mult, ref handling);
        internal void TriggerDidPlaceBlock(IServerPlayer player, int oldId, BlockSelection sel, ItemStack stack) => DidPlaceBlock?.Invoke(player, oldId, sel, stack);
    }

    public partial class ClientEventAPI : EventAPI, IClientEventAPI
    {
        public ClientEventAPI(Game game) : base(game) { }
        public event IsPlayerReadyDelegate IsPlayerReady;
        public List<(IRenderer Renderer, EnumRenderStage Stage)> Renderers = new();
        /// <summary>
        /// profilingName is ignored; only the renderer and its stage are kept.
        /// </summary>
        public void RegisterRenderer(IRenderer renderer, EnumRenderStage renderStage, string profilingName = null) => Renderers.Add((renderer, renderStage));
        public void UnregisterRenderer(IRenderer renderer, EnumRenderStage renderStage) => Renderers.Remove((renderer, renderStage));
        internal void TriggerIsPlayerReady() { var h = EnumHandling.PassThrough; IsPlayerReady?.Invoke(ref h); }
    }

    public partial class NetworkAPI { protected Game game; public NetworkAPI(Game game) { this.game = game; } }
    public partial class ServerNetworkAPI : NetworkAPI, IServerNetworkAPI
    {
        public ServerNetworkAPI(Game game) : base(game) { }
        IServerNetworkChannel IServerNetworkAPI.GetChannel(string name) => GetChannel(name);
    }
    public partial class ClientNetworkAPI : NetworkAPI, IClientNetworkAPI { public ClientNetworkAPI(Game game) : base(game) { } }

    public abstract partial class CoreAPIBase : ICoreAPI
    {
        public Game Game;
        public abstract EnumAppSide Side { get; }
        public GameWorld GameWorld;
        public ClassRegistry Registry = new ClassRegistry();
        public ModLoader Loader = new ModLoader();
        public Logger Log;

        public IWorldAccessor World => GameWorld;
        public abstract IEventAPI Event { get; }
        public abstract INetworkAPI Network { get; }
        public IModLoader ModLoader => Loader;
        public ILogger Logger => Log;
        public IAssetManager Assets => Game.Assets;
        public IClassRegistryAPI ClassRegistry => Registry;

        public void RegisterBlockClass(string className, Type blockType) => Registry.Register("block", Registry.BlockClasses, className, blockType);
        public void RegisterBlockEntityClass(string className, Type type) => Registry.Register("blockentity", Registry.BlockEntityClasses, className, type);
        public void RegisterBlockBehaviorClass(string className, Type type) => Registry.Register("blockbehavior", Registry.BlockBehaviorClasses, className, type);
        public void RegisterItemClass(string className, Type itemType) => Registry.Register("item", Registry.ItemClasses, className, itemType);
        public void RegisterEntity(string className, Type entity) => Registry.Register("entity", Registry.EntityClasses, className, entity);
        public void RegisterEntityBehaviorClass(string className, Type type) => Registry.Register("entitybehavior", Registry.EntityBehaviorClasses, className, type);

        string ConfigPath(string file) => Path.Combine(Game.DataPath, "ModConfig", file);
        public T LoadModConfig<T>(string jsonfilename) => File.Exists(ConfigPath(jsonfilename)) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(ConfigPath(jsonfilename))) : default;
        public void StoreModConfig<T>(T data, string filename)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath(filename)));
            File.WriteAllText(ConfigPath(filename), JsonConvert.SerializeObject(data, Formatting.Indented));
        }
    }

    public partial class ServerCoreAPI : CoreAPIBase, ICoreServerAPI
    {
        public ServerEventAPI ServerEvent;
        public ServerNetworkAPI ServerNetwork;
        public override EnumAppSide Side => EnumAppSide.Server;
        public override IEventAPI Event => ServerEvent;
        public override INetworkAPI Network => ServerNetwork;
        IServerWorldAccessor ICoreServerAPI.World => (IServerWorldAccessor)GameWorld;
        IServerEventAPI ICoreServerAPI.Event => ServerEvent;
        IServerNetworkAPI ICoreServerAPI.Network => ServerNetwork;
    }

    public partial class ClientCoreAPI : CoreAPIBase, ICoreClientAPI
    {
        public ClientEventAPI ClientEvent;
        public ClientNetworkAPI ClientNetwork;
        /// <summary>What the player would see: chat lines and in-game errors</summary>
        public List<string> ChatMessages = new(), IngameErrors = new();
        public override EnumAppSide Side => EnumAppSide.Client;
        public override IEventAPI Event => ClientEvent;
        public override INetworkAPI Network => ClientNetwork;
        IClientWorldAccessor ICoreClientAPI.World => (IClientWorldAccessor)GameWorld;
        IClientEventAPI ICoreClientAPI.Event => ClientEvent;
        IClientNetworkAPI ICoreClientAPI.Network => ClientNetwork;
        public InputAPI InputApi = new InputAPI();
        public RenderAPI RenderApi = new RenderAPI();
        public GuiAPI GuiApi;
        public IInputAPI Input => InputApi;
        public IRenderAPI Render => RenderApi;
        public IGuiAPI Gui => GuiApi;
        /// <summary>
        /// Chat lines and errors are only stored, errors as "code: text", and never shown on screen
        /// as the game's client does.
        /// </summary>
        public void ShowChatMessage(string message) => ChatMessages.Add(message);
        public void TriggerIngameError(object sender, string errorCode, string text) => IngameErrors.Add(errorCode + ": " + text);
    }

    public partial class InputAPI : IInputAPI { }
    public partial class RenderAPI : IRenderAPI { }

    public abstract partial class GameWorld : IWorldAccessor
    {
        public Game Game;
        public CoreAPIBase CoreApi;
        public BlockAccessor Accessor;
        public List<Block> BlockList = new();
        public List<Item> ItemList = new();
        public Dictionary<AssetLocation, EntityProperties> EntityTypes = new();
        /// <summary>What a player would hear and see: sound codes with their place, particles spawned</summary>
        public List<(string Sound, Vec3d Pos)> Sounds = new();
        public List<IParticlePropertiesProvider> Particles = new();

        protected GameWorld(Game game, CoreAPIBase api) { Game = game; CoreApi = api; Accessor = new BlockAccessor(this); }

        public EnumAppSide Side => CoreApi.Side;
        public ICoreAPI Api => CoreApi;
        public IBlockAccessor BlockAccessor => Accessor;
        public Random Rand => Game.Rand;
        public long ElapsedMilliseconds => Game.ElapsedMilliseconds;
        public ILogger Logger => CoreApi.Log;
        public int SeaLevel => Game.SeaLevel;
        public IList<Block> Blocks => BlockList;
        public IList<Item> Items => ItemList;

        public Block GetBlock(int blockId) => blockId >= 0 && blockId < BlockList.Count ? BlockList[blockId] : null;
        public Block GetBlock(AssetLocation code) => BlockList.FirstOrDefault(b => b.Code == code);
        public Item GetItem(int itemId) => ItemList.FirstOrDefault(i => i.Id == itemId);
        public Item GetItem(AssetLocation code) => ItemList.FirstOrDefault(i => i.Code == code);
        public Item[] SearchItems(AssetLocation wildcard) => ItemList.Where(i => i.WildCardMatch(wildcard)).ToArray();
        public Block[] SearchBlocks(AssetLocation wildcard) => BlockList.Where(b => b.WildCardMatch(wildcard)).ToArray();
        public EntityProperties GetEntityType(AssetLocation code) => EntityTypes.TryGetValue(code, out var t) ? t : null;

        public IPlayer PlayerByUid(string playerUid) => Game.Players.FirstOrDefault(p => p.PlayerUID == playerUid);
        public IPlayer[] AllPlayers => Game.Players.ToArray();
        public Entity GetEntityById(long entityId) => Game.Entities.TryGetValue(entityId, out var e) ? e : null;

        public void SpawnEntity(Entity entity) => Game.SpawnEntity(entity);
        public Entity SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null)
        {
            var entity = new EntityItem { Itemstack = itemstack, Code = new AssetLocation("game:item") };
            entity.ServerPos.SetPos(position);
            if (velocity != null) entity.ServerPos.Motion = velocity.Clone();
            Game.SpawnEntity(entity);
            return entity;
        }
        public Entity GetNearestEntity(Vec3d position, float horRange, float vertRange, ActionConsumable<Entity> matches = null) =>
            Game.Entities.Values.Where(e => e.Alive && Math.Abs(e.ServerPos.X - position.X) <= horRange && Math.Abs(e.ServerPos.Z - position.Z) <= horRange
                && Math.Abs(e.ServerPos.Y - position.Y) <= vertRange && (matches == null || matches(e))).OrderBy(e => e.ServerPos.DistanceTo(position)).FirstOrDefault();

        /// <summary>
        /// Pitch, range, volume and dualCallByPlayer are ignored. Only the sound code and place are
        /// recorded, and nothing is played, unlike the game.
        /// </summary>
        public void PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1)
            => Sounds.Add((location.ToString(), atEntity.ServerPos.XYZ));
        public void PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1)
            => Sounds.Add((location.ToString(), new Vec3d(posx, posy, posz)));
        /// <summary>
        /// Particles are only collected here, never simulated or drawn as on the game's client.
        /// </summary>
        public void SpawnParticles(IParticlePropertiesProvider particlePropertiesProvider, IPlayer dualCallByPlayer = null) => Particles.Add(particlePropertiesProvider);
    }

    public partial class ServerWorld : GameWorld, IServerWorldAccessor { public ServerWorld(Game game, CoreAPIBase api) : base(game, api) { } }
    public partial class ClientWorld : GameWorld, IClientWorldAccessor
    {
        public ClientWorld(Game game, CoreAPIBase api) : base(game, api) { }
        /// <summary>
        /// The first joined player stands for the local player, who is the client's own player in
        /// the game.
        /// </summary>
        public IClientPlayer Player => Game.Players.FirstOrDefault();
    }

    /// <summary>The blocks and block entities of one side's world</summary>
    public partial class BlockAccessor : IBlockAccessor
    {
        public GameWorld World;
        public Dictionary<BlockPos, int> BlockIds = new();
        public Dictionary<BlockPos, BlockEntity> BlockEntities = new();
        public BlockAccessor(GameWorld world) { World = world; }

        public Block GetBlock(BlockPos pos) => World.GetBlock(GetBlockId(pos));
        public Block GetBlock(AssetLocation code) => World.GetBlock(code);
        public int GetBlockId(BlockPos pos) => BlockIds.TryGetValue(pos, out var id) ? id : 0;
        public BlockEntity GetBlockEntity(BlockPos position) => BlockEntities.TryGetValue(position, out var be) ? be : null;

        public void SetBlock(int blockId, BlockPos pos) => SetBlock(blockId, pos, null);
        /// <summary>Writes the block, lets the old one go (OnBlockRemoved, its block entity removed), places the new one (its entity made); the client follows the server</summary>
        public void SetBlock(int blockId, BlockPos pos, ItemStack byItemstack)
        {
            pos = pos.Copy();
            var old = GetBlock(pos);
            if (blockId == 0) BlockIds.Remove(pos); else BlockIds[pos] = blockId;
            old.OnBlockRemoved(World, pos);
            World.GetBlock(blockId).OnBlockPlaced(World, pos, byItemstack);
            if (World.Side == EnumAppSide.Server) World.Game.ClientWorld?.Accessor.FollowServer(blockId, pos, GetBlockEntity(pos));
        }

        internal void FollowServer(int blockId, BlockPos pos, BlockEntity serverEntity)
        {
            if (blockId == 0) BlockIds.Remove(pos); else BlockIds[pos] = blockId;
            RemoveBlockEntity(pos);
            if (serverEntity == null) return;
            var be = Create(World.GetBlock(blockId).EntityClass, pos);
            be.Initialize(World.Api);
            World.Game.SyncBlockEntity(serverEntity);
        }

        BlockEntity Create(string classname, BlockPos pos)
        {
            var be = (BlockEntity)Activator.CreateInstance(World.CoreApi.Registry.BlockEntityClasses[classname]);
            be.Pos = pos.Copy();
            be.Block = GetBlock(pos);
            be.CreateBehaviors(be.Block, World);
            BlockEntities[be.Pos] = be;
            return be;
        }

        public void SpawnBlockEntity(string classname, BlockPos position, ItemStack byItemStack = null)
        {
            var be = Create(classname, position);
            be.Initialize(World.Api);
            be.OnBlockPlaced(byItemStack);
        }

        public void RemoveBlockEntity(BlockPos position)
        {
            if (BlockEntities.Remove(position, out var be)) be.OnBlockRemoved();
        }

        public void BreakBlock(BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1) => GetBlock(pos).OnBlockBroken(World, pos, byPlayer, dropQuantityMultiplier);
    }

    public partial class PlayerWorldData : IWorldPlayerData { public EnumGameMode CurrentGameMode { get; set; } }

    /// <summary>A joined player, the same object on both sides</summary>
    public partial class Player : IServerPlayer, IClientPlayer
    {
        public string PlayerUID { get; set; }
        public string PlayerName { get; set; }
        public int ClientId { get; set; }
        public EntityPlayer Entity { get; set; }
        public PlayerInventoryManager Inventory;
        public IPlayerInventoryManager InventoryManager => Inventory;
        public IWorldPlayerData WorldData { get; } = new PlayerWorldData();
        public EnumCameraMode CameraMode { get; set; }
        public float CameraYaw { get; set; }
    }
}
