/*
 * Workbench dialog with a row of seven slots, an output text and a progress percentage. Update
 * copies the synced outputText into the dialog and shows craftTime as a percentage of maxTime.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace workbenchexpansion.src.Gui
{
    public class GuiDialogBlockEntityWorkbenchExtended : GuiDialogBlockEntity
    {
        public GuiDialogBlockEntityWorkbenchExtended(string dialogTitle, InventoryBase inventory, BlockPos pos, SyncedTreeAttribute tree, ICoreClientAPI capi) : base(dialogTitle, inventory, pos, capi)
        {
            Attributes = tree;
            // The composer key includes the block position, so dialogs for different workbenches
            // use different keys.
            SingleComposer = capi.Gui.CreateCompo("workbenchextended" + pos, ElementStdBounds.AutosizedMainDialog)
                .AddShadedDialogBG(ElementBounds.Fill)
                .AddDialogTitleBar(DialogTitle, () => TryClose())
                .AddItemSlotGrid(Inventory, DoSendPacket, 7, null, ElementBounds.Fixed(0, 30, 400, 50), "slots")
                .AddDynamicText("", null, ElementBounds.Fixed(0, 90, 400, 40), "outputText")
                .AddDynamicText("", null, ElementBounds.Fixed(0, 140, 400, 20), "progress")
                .Compose();
        }

        public void Update(float craftTime, float maxTime)
        {
            SingleComposer.SetDynamicText("outputText", Attributes.GetString("outputText", ""));
            // The cast truncates the percentage: 3 of 4 seconds shows 75%, and 2.9 of 4 (72.5)
            // shows 72%.
            SingleComposer.SetDynamicText("progress", (int)(100 * craftTime / maxTime) + "%");
        }
    }
}
