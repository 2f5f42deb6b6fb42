// Stand-in for the game's chests (Vintagestory.GameContent), written from the mods' calls.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A chest of a type (the placing stack's "type", else the block's defaultType), its inventory sized by the block's attributes for that type</summary>
    public partial class BlockEntityGenericTypedContainer : BlockEntityOpenableContainer
    {
        InventoryGeneric inventory;
        public string type;
        public int quantityColumns;
        public float MeshAngle;
        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "chest";

        public override void Initialize(ICoreAPI api)
        {
            type ??= Block.Attributes["defaultType"].AsString("normal");
            InitInventory();
            base.Initialize(api);
        }

        void InitInventory()
        {
            quantityColumns = Block.Attributes["quantityColumns"][type].AsInt(4);
            inventory = new InventoryGeneric(Block.Attributes["quantitySlots"][type].AsInt(16), inventory?.InventoryID, Api) { Pos = Pos };
        }

        void SetType(string newType)
        {
            if (newType == null || newType == type) return;
            type = newType;
            InitInventory();
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            SetType(byItemStack?.Attributes.GetString("type"));
        }

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // This stub only opens the inventory on the server and shows nothing on the client,
            // where the game's chest opens its inventory dialog.
            if (Api.Side == EnumAppSide.Server) byPlayer.InventoryManager.OpenInventory(inventory);
            return true;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetString("type", type);
            tree.SetFloat("meshAngle", MeshAngle);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            SetType(tree.GetString("type"));
            MeshAngle = tree.GetFloat("meshAngle");
            base.FromTreeAttributes(tree, worldForResolving);
        }
    }

    /// <summary>A typed chest with a label: its text and colour</summary>
    public partial class BlockEntityLabeledChest : BlockEntityGenericTypedContainer
    {
        int color;
        string text = "";

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt("color", color);
            tree.SetString("text", text);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            color = tree.GetInt("color");
            text = tree.GetString("text", "");
        }
    }
}
