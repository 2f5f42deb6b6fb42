// Stand-in for the game's API (block entity dialogs), written from the mods' calls.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public partial class GuiDialogGeneric : GuiDialog
    {
        public string DialogTitle;
        public ITreeAttribute Attributes;
        public GuiDialogGeneric(string dialogTitle, ICoreClientAPI capi) : base(capi) { DialogTitle = dialogTitle; }
        public override string ToggleKeyCombinationCode => null;
    }

    /// <summary>Opening opens the inventory on the client, closing closes it and sends 1001; slot click p sends p</summary>
    public partial class GuiDialogBlockEntity : GuiDialogGeneric
    {
        public InventoryBase Inventory;
        public BlockPos BlockEntityPosition;
        public GuiDialogBlockEntity(string dialogTitle, InventoryBase inventory, BlockPos blockEntityPos, ICoreClientAPI capi) : base(dialogTitle, capi)
            { Inventory = inventory; BlockEntityPosition = blockEntityPos; }
        protected void DoSendPacket(object p) => capi.Network.SendBlockEntityPacket(BlockEntityPosition, (int)p);
        public override void OnGuiOpened() => capi.World.Player.InventoryManager.OpenInventory(Inventory);
        public override void OnGuiClosed()
        {
            capi.Network.SendBlockEntityPacket(BlockEntityPosition, 1001);
            capi.World.Player.InventoryManager.CloseInventory(Inventory);
        }
    }
}
