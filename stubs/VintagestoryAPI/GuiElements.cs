// Stand-in for the game's API (fonts, passive slots of dialogs), written from the mods' calls.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public partial class CairoFont { public static CairoFont WhiteSmallText() => new CairoFont(); }

    public partial class GuiComposer
    {
        public GuiComposer AddPassiveItemSlot(ElementBounds bounds, IInventory inventory, ItemSlot slot) => AddSlot(slot, bounds);
    }
}
