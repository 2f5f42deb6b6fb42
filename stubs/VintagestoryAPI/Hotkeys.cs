// Stand-in for the game's API (hotkeys), written from the mods' calls.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public enum GlKeys { A = 83, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }
    public enum HotkeyType { CharacterControls, GUIOrOtherControls }
    public partial class KeyCombination { public int KeyCode; }

    public partial interface IInputAPI
    {
        void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type = HotkeyType.CharacterControls);
        void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler);
    }
}

namespace Vintagestory.Common
{
    public partial class InputAPI
    {
        public Dictionary<string, (GlKeys Key, ActionConsumable<KeyCombination> Handler)> HotKeys = new();
        /// <summary>
        /// This stub drops the name and type, which the game keeps to list the hotkey in its
        /// controls settings.
        /// </summary>
        public void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type) => HotKeys[hotkeyCode] = (key, null);
        public void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler) => HotKeys[hotkeyCode] = (HotKeys[hotkeyCode].Key, handler);

        /// <summary>The player presses a key</summary>
        public void PressKey(GlKeys key)
        {
            foreach (var hk in HotKeys.Values.ToList())
                if (hk.Key == key && hk.Handler?.Invoke(new KeyCombination { KeyCode = (int)key }) == true) return;
        }
    }
}
