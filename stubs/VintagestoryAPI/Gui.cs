// Stand-in for the game's API (dialogs), written from the mods' calls. Nothing is drawn: a dialog records
// the elements it composed, and the client records which dialogs are open.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public partial interface IGuiAPI
    {
        GuiComposer CreateCompo(string dialogName, ElementBounds bounds);
        List<GuiDialog> OpenedGuis { get; }
    }

    public partial class GuiAPI : IGuiAPI
    {
        ICoreClientAPI capi;
        public GuiAPI(ICoreClientAPI capi) { this.capi = capi; }
        public List<GuiDialog> OpenedGuis { get; } = new List<GuiDialog>();
        /// <summary>
        /// Each call makes a fresh composer; the name and bounds are not kept.
        /// </summary>
        public GuiComposer CreateCompo(string dialogName, ElementBounds bounds) => new GuiComposer();
    }

    public partial class ElementBounds
    {
        public double fixedX, fixedY, fixedWidth, fixedHeight;
        public static ElementBounds Fill => new ElementBounds();
        public static ElementBounds Fixed(double x, double y, double width = 0, double height = 0) => new ElementBounds { fixedX = x, fixedY = y, fixedWidth = width, fixedHeight = height };
    }

    public static class ElementStdBounds
    {
        public static ElementBounds AutosizedMainDialog => new ElementBounds();
    }

    /// <summary>Records each element a dialog adds, as "kind: text", in order</summary>
    public partial class GuiComposer
    {
        public List<string> Elements = new List<string>();
        public Dictionary<string, string> DynamicTexts = new Dictionary<string, string>();

        GuiComposer Add(string element) { Elements.Add(element); return this; }
        public GuiComposer AddShadedDialogBG(ElementBounds bounds, bool withTitleBar = true) => this;
        public GuiComposer AddDialogTitleBar(string text, Action onClose = null) => Add("title: " + text);
        public GuiComposer BeginChildElements(ElementBounds bounds = null) => this;
        public GuiComposer EndChildElements() => this;
        public GuiComposer AddStaticText(string text, object font, ElementBounds bounds, string key = null) => Add("text: " + text);
        public GuiComposer AddItemSlotGrid(IInventory inventory, Action<object> sendPacket, int columns, int[] selectiveSlots, ElementBounds bounds, string key = null)
            => Add("slots: " + string.Join(",", selectiveSlots ?? new int[0]));
        public GuiComposer AddSlot(ItemSlot slot, ElementBounds bounds) => Add("slot: " + (slot.Itemstack?.Collectible.Code.ToString() ?? "empty"));
        public GuiComposer AddDynamicText(string text, object font, ElementBounds bounds, string key) { DynamicTexts[key] = text; return Add("dynamictext: " + key); }
        public void SetDynamicText(string key, string text) => DynamicTexts[key] = text;
        public GuiComposer Compose(bool focusFirstElement = true) => this;
    }

    public abstract partial class GuiDialog : IDisposable
    {
        protected ICoreClientAPI capi;
        protected bool opened;
        public event Action OnClosed;
        public GuiComposer SingleComposer;

        public GuiDialog(ICoreClientAPI capi) { this.capi = capi; }

        public abstract string ToggleKeyCombinationCode { get; }
        public virtual bool IsOpened() => opened;
        public virtual void OnGuiOpened() { }
        public virtual void OnGuiClosed() { }

        public virtual bool TryOpen()
        {
            if (opened) return false;
            opened = true;
            // Opening only records the dialog in OpenedGuis; nothing is drawn and no input focus
            // is taken.
            capi.Gui.OpenedGuis.Add(this);
            OnGuiOpened();
            return true;
        }

        public virtual bool TryClose()
        {
            if (!opened) return false;
            opened = false;
            capi.Gui.OpenedGuis.Remove(this);
            OnGuiClosed();
            OnClosed?.Invoke();
            return true;
        }

        /// <summary>
        /// Dispose does nothing, and does not close an open dialog.
        /// </summary>
        public virtual void Dispose() { }
    }
}
