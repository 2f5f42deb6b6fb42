// Stand-in for the game's API (blocks, items, stacks, block entities), written from the mods' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public abstract partial class CollectibleObject
    {
        public int Id;
        public AssetLocation Code;
        public string Class;
        public JsonObject Attributes = new JsonObject(null);
        public RelaxedReadOnlyDictionary<string, string> Variant = new();
        public int MaxStackSize = 64;
        public int Durability;
        protected ICoreAPI api;

        public abstract EnumItemClass ItemClass { get; }

        public string FirstCodePart(int posFromLeft = 0) { var p = Code.Path.Split('-'); return posFromLeft < p.Length ? p[posFromLeft] : null; }
        public string LastCodePart(int posFromRight = 0) { var p = Code.Path.Split('-'); return posFromRight < p.Length ? p[p.Length - 1 - posFromRight] : null; }
        public bool WildCardMatch(AssetLocation wildCard) => Code != null && Code.WildCardMatch(wildCard);
        public bool WildCardMatch(string wildCard) => WildCardMatch(new AssetLocation(wildCard));

        /// <summary>This code with the value of one variant group swapped</summary>
        public AssetLocation CodeWithVariant(string type, string value) => CodeWithVariants(new Dictionary<string, string> { { type, value } });
        public AssetLocation CodeWithVariants(Dictionary<string, string> valuesByType)
        {
            var parts = Code.Path.Split('-');
            int first = parts.Length - Variant.Count;
            int i = 0;
            foreach (var kv in Variant)
            {
                if (valuesByType.TryGetValue(kv.Key, out var v)) parts[first + i] = v;
                i++;
            }
            return new AssetLocation(Code.Domain, string.Join("-", parts));
        }

        public virtual void OnLoaded(ICoreAPI api) { this.api = api; }
        public virtual void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) { }
        public virtual bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
            => GetNutritionProperties(byEntity.World, slot.Itemstack, byEntity) != null && secondsUsed < 1;
        // holding use on food eats it
        public virtual void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel) => tryEatStop(secondsUsed, slot, byEntity);
        public virtual int GetMaxDurability(ItemStack stack) => Durability;

        /// <summary>Hook for the parts of the stand-in that read more of the type's JSON</summary>
        partial void LoadMore(JObject json);
        internal void LoadFromJson(JObject json)
        {
            if (json["attributes"] != null) Attributes = new JsonObject(json["attributes"]);
            MaxStackSize = json["maxstacksize"]?.Value<int>() ?? MaxStackSize;
            Durability = json["durability"]?.Value<int>() ?? 0;
            LoadMore(json);
        }
    }

    public partial class Item : CollectibleObject
    {
        public override EnumItemClass ItemClass => EnumItemClass.Item;
    }

    public partial class Block : CollectibleObject
    {
        public int BlockId { get => Id; set => Id = value; }
        public string EntityClass;
        public string MatterState = "solid";
        public BlockBehavior[] BlockBehaviors = new BlockBehavior[0];
        public override EnumItemClass ItemClass => EnumItemClass.Block;
        public bool IsLiquid() => MatterState == "liquid";

        public virtual ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            bool preventDefault = false;
            var drops = new List<ItemStack>();
            foreach (var behavior in BlockBehaviors)
            {
                var handled = EnumHandling.PassThrough;
                var stacks = behavior.GetDrops(world, pos, byPlayer, ref dropQuantityMultiplier, ref handled);
                if (stacks != null) drops.AddRange(stacks);
                if (handled == EnumHandling.PreventSubsequent) return stacks;
                if (handled == EnumHandling.PreventDefault) preventDefault = true;
            }
            if (preventDefault) return drops.ToArray();
            // Unless a behavior prevents the default, this stub always drops one of the block
            // itself and ignores dropQuantityMultiplier, while the game drops what the block type
            // lists, scaled by that multiplier.
            return new[] { new ItemStack(this, 1) };
        }

        public virtual void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            if (world.Side == EnumAppSide.Server && byPlayer?.WorldData.CurrentGameMode != EnumGameMode.Creative)
            {
                foreach (var stack in GetDrops(world, pos, byPlayer, dropQuantityMultiplier) ?? new ItemStack[0])
                    world.SpawnItemEntity(stack, pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }
            world.BlockAccessor.GetBlockEntity(pos)?.OnBlockBroken(byPlayer);
            world.BlockAccessor.SetBlock(0, pos);
        }

        public virtual void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
        {
            if (EntityClass != null) world.BlockAccessor.SpawnBlockEntity(EntityClass, blockPos, byItemStack);
        }

        public virtual void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
        {
            world.BlockAccessor.RemoveBlockEntity(pos);
        }

        public virtual bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            // Only air counts as free here, while the game also places over a block that is
            // replaceable.
            if (world.BlockAccessor.GetBlock(blockSel.Position).Id != 0) { failureCode = "notreplaceable"; return false; }
            world.BlockAccessor.SetBlock(BlockId, blockSel.Position, itemstack);
            return true;
        }

        /// <summary>The horizontal face toward the player, as the block's front</summary>
        public static BlockFacing[] SuggestedHVOrientation(IPlayer byPlayer, BlockSelection blockSel)
        {
            var pos = byPlayer.Entity.Pos;
            double dx = pos.X - (blockSel.Position.X + 0.5), dz = pos.Z - (blockSel.Position.Z + 0.5);
            var face = Math.Abs(dx) > Math.Abs(dz) ? (dx > 0 ? BlockFacing.EAST : BlockFacing.WEST) : (dz > 0 ? BlockFacing.SOUTH : BlockFacing.NORTH);
            return new[] { face, pos.Y > blockSel.Position.Y ? BlockFacing.UP : BlockFacing.DOWN };
        }

        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is Vintagestory.GameContent.BlockEntityOpenableContainer be)
                return be.OnPlayerRightClick(byPlayer, blockSel);
            return false;
        }
        public virtual bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) => false;
        public virtual void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) { }
        public virtual bool OnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason) => true;
    }

    public abstract partial class BlockBehavior
    {
        public Block block;
        public JsonObject properties;
        public BlockBehavior(Block block) { this.block = block; }
        public virtual void Initialize(JsonObject properties) { this.properties = properties; }
        public virtual ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, ref float dropChanceMultiplier, ref EnumHandling handling) => null;
    }

    public partial class ItemStack
    {
        public CollectibleObject Collectible;
        public int StackSize;
        public ITreeAttribute Attributes = new TreeAttribute();

        public ItemStack() { }
        public ItemStack(CollectibleObject collectible, int stackSize = 1) { Collectible = collectible; StackSize = stackSize; }

        public Item Item => Collectible as Item;
        public Block Block => Collectible as Block;
        public EnumItemClass Class => Collectible.ItemClass;
        public int Id => Collectible.Id;

        public ItemStack Clone() => new ItemStack(Collectible, StackSize) { Attributes = (ITreeAttribute)Attributes.Clone() };
        /// <summary>Points this stack at the collectible of the same id in the given world (each side has its own)</summary>
        public bool ResolveBlockOrItem(IWorldAccessor world)
        {
            var c = Class == EnumItemClass.Block ? (CollectibleObject)world.GetBlock(Id) : world.GetItem(Id);
            if (c == null) return false;
            Collectible = c;
            return true;
        }
        public override string ToString() => StackSize + "x " + Collectible?.Code;
    }

    public partial class BlockEntity
    {
        public ICoreAPI Api;
        public BlockPos Pos;
        public Block Block;
        List<long> tickListeners = new List<long>();

        public virtual void Initialize(ICoreAPI api) { Api = api; }
        public virtual void CreateBehaviors(Block block, IWorldAccessor worldForResolve) { }
        public virtual void OnBlockPlaced(ItemStack byItemStack = null) { }
        public virtual void OnBlockRemoved() { foreach (var id in tickListeners) Api.Event.UnregisterGameTickListener(id); }
        public virtual void OnBlockBroken(IPlayer byPlayer = null) { }
        public virtual void OnReceivedClientPacket(IPlayer fromPlayer, int packetid, byte[] data) { }
        public virtual void OnReceivedServerPacket(int packetid, byte[] data) { }

        public virtual long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0)
        {
            long id = Api.Event.RegisterGameTickListener(onGameTick, millisecondInterval, initialDelayOffsetMs);
            tickListeners.Add(id);
            return id;
        }

        public virtual void ToTreeAttributes(ITreeAttribute tree)
        {
            tree.SetInt("posx", Pos.X); tree.SetInt("posy", Pos.Y); tree.SetInt("posz", Pos.Z);
            tree.SetString("blockCode", Block?.Code.ToString());
        }
        public virtual void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve) { }

        /// <summary>On the server, hands this entity's state to its copy on the client</summary>
        public virtual void MarkDirty(bool redrawOnClient = false, IPlayer skipPlayer = null)
        {
            // redrawOnClient and skipPlayer are ignored in this stub, while in the game skipPlayer
            // is left out of the update.
            if (Api?.Side != EnumAppSide.Server) return;
            (Api.World as Vintagestory.Common.GameWorld)?.Game.SyncBlockEntity(this);
        }
    }
}
