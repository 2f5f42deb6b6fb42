// Stand-in for the game's API (the API objects, worlds, events), written from the mods' calls.
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.API.Common
{
    public delegate bool ActionConsumable<T>(T t);
    public delegate void BlockBreakDelegate(IServerPlayer byPlayer, BlockSelection blockSel, ref float dropQuantityMultiplier, ref EnumHandling handling);
    public delegate void BlockPlacedDelegate(IServerPlayer byPlayer, int oldblockId, BlockSelection blockSel, ItemStack withItemStack);

    public partial interface ICoreAPI
    {
        EnumAppSide Side { get; }
        IWorldAccessor World { get; }
        IEventAPI Event { get; }
        INetworkAPI Network { get; }
        IModLoader ModLoader { get; }
        ILogger Logger { get; }
        IAssetManager Assets { get; }
        IClassRegistryAPI ClassRegistry { get; }
        void RegisterBlockClass(string className, Type blockType);
        void RegisterBlockEntityClass(string className, Type blockentityType);
        void RegisterBlockBehaviorClass(string className, Type blockBehaviorType);
        void RegisterItemClass(string className, Type itemType);
        void RegisterEntity(string className, Type entity);
        void RegisterEntityBehaviorClass(string className, Type entityBehavior);
        T LoadModConfig<T>(string jsonfilename);
        void StoreModConfig<T>(T jsonSerializeableData, string filename);
    }

    public partial interface IClassRegistryAPI
    {
        Entity CreateEntity(EntityProperties entityType);
    }

    public partial interface INetworkAPI { }

    public partial interface IEventAPI
    {
        long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0);
        void UnregisterGameTickListener(long listenerId);
    }

    public partial interface IWorldAccessor
    {
        EnumAppSide Side { get; }
        ICoreAPI Api { get; }
        IBlockAccessor BlockAccessor { get; }
        Random Rand { get; }
        long ElapsedMilliseconds { get; }
        ILogger Logger { get; }
        int SeaLevel { get; }
        IList<Block> Blocks { get; }
        IList<Item> Items { get; }
        Block GetBlock(int blockId);
        Block GetBlock(AssetLocation blockCode);
        Item GetItem(int itemId);
        Item GetItem(AssetLocation itemCode);
        Item[] SearchItems(AssetLocation wildcard);
        Block[] SearchBlocks(AssetLocation wildcard);
        EntityProperties GetEntityType(AssetLocation entityCode);
        IPlayer PlayerByUid(string playerUid);
        IPlayer[] AllPlayers { get; }
        Entity GetEntityById(long entityId);
        void SpawnEntity(Entity entity);
        Entity SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null);
        Entity GetNearestEntity(Vec3d position, float horRange, float vertRange, ActionConsumable<Entity> matches = null);
        void PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1);
        void PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1);
        void SpawnParticles(IParticlePropertiesProvider particlePropertiesProvider, IPlayer dualCallByPlayer = null);
    }

    public partial interface IBlockAccessor
    {
        Block GetBlock(BlockPos pos);
        Block GetBlock(AssetLocation code);
        int GetBlockId(BlockPos pos);
        BlockEntity GetBlockEntity(BlockPos position);
        void SetBlock(int blockId, BlockPos pos);
        void SetBlock(int blockId, BlockPos pos, ItemStack byItemstack);
        void SpawnBlockEntity(string classname, BlockPos position, ItemStack byItemStack = null);
        void RemoveBlockEntity(BlockPos position);
        void BreakBlock(BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1);
    }

    public partial interface IAssetManager
    {
        Dictionary<AssetLocation, T> GetMany<T>(ILogger logger, string pathBegins, string domain = null);
    }
    public interface IParticlePropertiesProvider { }
}


namespace Vintagestory.API.Server
{
    using Vintagestory.API.Common;
    public partial interface IServerPlayer : IPlayer { }
    public partial interface IServerWorldAccessor : IWorldAccessor { }
    public partial interface IServerNetworkAPI : INetworkAPI { }

    public partial interface IServerEventAPI : IEventAPI
    {
        event BlockBreakDelegate BreakBlock;
        event BlockPlacedDelegate DidPlaceBlock;
    }

    public partial interface ICoreServerAPI : ICoreAPI
    {
        new IServerWorldAccessor World { get; }
        new IServerEventAPI Event { get; }
        new IServerNetworkAPI Network { get; }
    }
}

namespace Vintagestory.API.Client
{
    using Vintagestory.API.Common;
    public enum EnumRenderStage { Before, Opaque, OIT, AfterOIT, ShadowFar, ShadowNear, AfterPostProcessing, AfterBlit, Ortho, AfterFinalComposition, Done }
    public enum EnumCameraMode { FirstPerson, Overhead, ThirdPerson }
    public delegate bool IsPlayerReadyDelegate(ref EnumHandling handling);

    public interface IRenderer : IDisposable
    {
        double RenderOrder { get; }
        int RenderRange { get; }
        void OnRenderFrame(float deltaTime, EnumRenderStage stage);
    }

    public partial interface IClientPlayer : IPlayer
    {
        EnumCameraMode CameraMode { get; }
        float CameraYaw { get; }
    }

    public partial interface IClientWorldAccessor : IWorldAccessor
    {
        IClientPlayer Player { get; }
    }

    public partial interface IClientNetworkAPI : INetworkAPI { }
    public partial interface IInputAPI { }
    public partial interface IRenderAPI { }

    public partial interface IClientEventAPI : IEventAPI
    {
        event IsPlayerReadyDelegate IsPlayerReady;
        void RegisterRenderer(IRenderer renderer, EnumRenderStage renderStage, string profilingName = null);
        void UnregisterRenderer(IRenderer renderer, EnumRenderStage renderStage);
    }

    public partial interface ICoreClientAPI : ICoreAPI
    {
        new IClientWorldAccessor World { get; }
        new IClientEventAPI Event { get; }
        new IClientNetworkAPI Network { get; }
        IInputAPI Input { get; }
        IRenderAPI Render { get; }
        IGuiAPI Gui { get; }
        void ShowChatMessage(string message);
        void TriggerIngameError(object sender, string errorCode, string text);
    }
}
