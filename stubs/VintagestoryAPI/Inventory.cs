// Stand-in for the game's API (slots and inventories), written from the mods' calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public partial class ItemSlot
    {
        public ItemStack Itemstack;
        protected InventoryBase inventory;
        public InventoryBase Inventory => inventory;
        public ItemSlot(InventoryBase inventory) { this.inventory = inventory; }

        public bool Empty => Itemstack == null;
        public int StackSize => Itemstack?.StackSize ?? 0;

        public virtual ItemStack TakeOut(int quantity)
        {
            if (Itemstack == null) return null;
            if (quantity >= Itemstack.StackSize) { var all = Itemstack; Itemstack = null; return all; }
            var part = Itemstack.Clone();
            part.StackSize = quantity;
            Itemstack.StackSize -= quantity;
            return part;
        }

        /// <summary>Moves up to quantity items into the sink slot, as a player's click does</summary>
        public virtual int TryPutInto(IWorldAccessor world, ItemSlot sinkSlot, int quantity = 1)
        {
            if (Itemstack == null) return 0;
            // Stacks merge here whenever their collectible codes match, with attributes not
            // compared, and nothing caps the sink at its maximum stack size, unlike the game,
            // which checks both.
            if (sinkSlot.Itemstack != null && (sinkSlot.Itemstack.Collectible.Code != Itemstack.Collectible.Code)) return 0;
            int moved = Math.Min(quantity, Itemstack.StackSize);
            if (sinkSlot.Itemstack == null) { sinkSlot.Itemstack = TakeOut(moved); }
            else { sinkSlot.Itemstack.StackSize += moved; TakeOut(moved); }
            OnItemSlotModified(null);
            sinkSlot.OnItemSlotModified(sinkSlot.Itemstack);
            return moved;
        }

        public virtual void MarkDirty() => OnItemSlotModified(null);

        public virtual void OnItemSlotModified(ItemStack sinkStack)
        {
            inventory?.DidModifyItemSlot(this, sinkStack);
        }
    }

    /// <summary>A slot of no inventory, to show a stack</summary>
    public partial class DummySlot : ItemSlot
    {
        public DummySlot() : base(null) { }
        public DummySlot(ItemStack stack) : base(null) { Itemstack = stack; }
    }

    public partial interface IInventory : IEnumerable<ItemSlot>
    {
        string InventoryID { get; }
        int Count { get; }
        ItemSlot this[int slotId] { get; set; }
    }

    public abstract partial class InventoryBase : IInventory
    {
        public ICoreAPI Api;
        public string InventoryID { get; set; }
        public BlockPos Pos;
        public HashSet<string> openedByPlayerGUIds = new HashSet<string>();
        public event Action<int> SlotModified;

        public InventoryBase(string inventoryID, ICoreAPI api) { InventoryID = inventoryID; Api = api; }

        public abstract int Count { get; }
        public abstract ItemSlot this[int slotId] { get; set; }
        public ItemSlot[] Slots => Enumerable.Range(0, Count).Select(i => this[i]).ToArray();

        public virtual void LateInitialize(string inventoryID, ICoreAPI api)
        {
            InventoryID = inventoryID;
            Api = api;
            AfterBlocksLoaded(api.World);
        }

        /// <summary>Points every stack at this side's collectibles</summary>
        public virtual void ResolveBlocksOrItems()
        {
            if (Api == null) return;
            foreach (var slot in this) slot.Itemstack?.ResolveBlockOrItem(Api.World);
        }
        public virtual void AfterBlocksLoaded(IWorldAccessor world)
        {
            foreach (var slot in this) slot.Itemstack?.ResolveBlockOrItem(world);
        }

        public int GetSlotId(ItemSlot slot) { for (int i = 0; i < Count; i++) if (this[i] == slot) return i; return -1; }

        public virtual void DidModifyItemSlot(ItemSlot slot, ItemStack extractedStack = null) => OnItemSlotModified(slot);
        public virtual void OnItemSlotModified(ItemSlot slot) => SlotModified?.Invoke(GetSlotId(slot));

        /// <summary>
        /// Gives null, where the game returns the packet that tells the other side the inventory
        /// was opened; Close does the same.
        /// </summary>
        public virtual object Open(IPlayer player) { openedByPlayerGUIds.Add(player.PlayerUID); return null; }
        public virtual object Close(IPlayer player) { openedByPlayerGUIds.Remove(player.PlayerUID); return null; }

        public virtual void FromTreeAttributes(ITreeAttribute tree)
        {
            if (tree == null) return;
            var slots = tree.GetTreeAttribute("slots");
            for (int i = 0; i < Count; i++)
            {
                var stack = slots?.GetItemstack("" + i)?.Clone();
                if (stack != null && Api != null) stack.ResolveBlockOrItem(Api.World);
                this[i].Itemstack = stack;
            }
        }
        public virtual void ToTreeAttributes(ITreeAttribute tree)
        {
            tree.SetInt("qslots", Count);
            var slots = tree.GetOrAddTreeAttribute("slots");
            for (int i = 0; i < Count; i++) if (this[i].Itemstack != null) slots.SetItemstack("" + i, this[i].Itemstack);
        }

        public IEnumerator<ItemSlot> GetEnumerator() { for (int i = 0; i < Count; i++) yield return this[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An inventory of plain slots</summary>
    public partial class InventoryGeneric : InventoryBase
    {
        protected ItemSlot[] slots;
        public InventoryGeneric(int quantitySlots, string invId, ICoreAPI api) : base(invId, api)
        {
            slots = Enumerable.Range(0, quantitySlots).Select(_ => NewSlot()).ToArray();
        }
        protected virtual ItemSlot NewSlot() => new ItemSlot(this);
        public override int Count => slots.Length;
        public override ItemSlot this[int slotId] { get => slots[slotId]; set => slots[slotId] = value; }
    }

    /// <summary>An inventory that belongs to a player</summary>
    public partial class InventoryBasePlayer : InventoryGeneric
    {
        public string PlayerUID;
        public IPlayer Player => Api?.World.PlayerByUid(PlayerUID);
        public InventoryBasePlayer(int quantitySlots, string invId, string playerUID, ICoreAPI api) : base(quantitySlots, invId + "-" + playerUID, api) { PlayerUID = playerUID; }
    }

    public partial class InventoryPlayerCreative : InventoryBasePlayer
    {
        public InventoryPlayerCreative(string playerUID, ICoreAPI api) : base(0, "creative", playerUID, api) { }
    }

    public partial interface IPlayerInventoryManager
    {
        ItemSlot ActiveHotbarSlot { get; }
        ItemSlot OffhandHotbarSlot { get; }
        int ActiveHotbarSlotNumber { get; set; }
        bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false);
        object OpenInventory(IInventory inventory);
        object CloseInventory(IInventory inventory);
    }

    public partial interface IWorldPlayerData
    {
        EnumGameMode CurrentGameMode { get; set; }
    }

    public partial interface IPlayer
    {
        string PlayerUID { get; }
        string PlayerName { get; }
        int ClientId { get; }
        EntityPlayer Entity { get; }
        IPlayerInventoryManager InventoryManager { get; }
        IWorldPlayerData WorldData { get; }
    }
}

namespace Vintagestory.Common
{
    /// <summary>The player's inventories: hotbar (last slot is the off hand), backpack and creative</summary>
    public partial class PlayerInventoryManager : IPlayerInventoryManager
    {
        public IPlayer player;
        public Dictionary<string, InventoryBase> Inventories = new Dictionary<string, InventoryBase>();
        public int ActiveHotbarSlotNumber { get; set; }

        public PlayerInventoryManager(IPlayer player, ICoreAPI api)
        {
            this.player = player;
            Inventories["hotbar"] = new InventoryBasePlayer(11, "hotbar", player.PlayerUID, api);
            Inventories["backpack"] = new InventoryBasePlayer(16, "backpack", player.PlayerUID, api);
            Inventories["creative"] = new InventoryPlayerCreative(player.PlayerUID, api);
        }

        public ItemSlot ActiveHotbarSlot => Inventories["hotbar"][ActiveHotbarSlotNumber];
        public ItemSlot OffhandHotbarSlot => Inventories["hotbar"][10];

        /// <summary>Puts the stack into the first slots that take it (hotbar, then backpack)</summary>
        public virtual bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false)
        {
            if (itemstack == null || itemstack.StackSize == 0) return false;
            foreach (var inv in new[] { Inventories["hotbar"], Inventories["backpack"] })
            {
                foreach (var slot in inv)
                {
                    if (slot == OffhandHotbarSlot) continue;
                    // An empty slot takes the whole stack here, even past the collectible's
                    // maximum stack size, which the game does not allow.
                    if (slot.Itemstack == null) { slot.Itemstack = itemstack.Clone(); itemstack.StackSize = 0; }
                    else if (slot.Itemstack.Collectible.Code == itemstack.Collectible.Code && slot.Itemstack.StackSize < slot.Itemstack.Collectible.MaxStackSize)
                    {
                        int moved = Math.Min(itemstack.StackSize, slot.Itemstack.Collectible.MaxStackSize - slot.Itemstack.StackSize);
                        slot.Itemstack.StackSize += moved;
                        itemstack.StackSize -= moved;
                    }
                    else continue;
                    slot.MarkDirty();
                    if (itemstack.StackSize == 0) return true;
                }
            }
            return false;
        }

        public virtual object OpenInventory(IInventory inventory)
        {
            return (inventory as InventoryBase)?.Open(player);
        }
        public virtual object CloseInventory(IInventory inventory)
        {
            return (inventory as InventoryBase)?.Close(player);
        }
    }
}
