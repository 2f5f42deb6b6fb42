// Stand-in for the game's API (Vintagestory.API.Config), written from the mods' calls.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.API.Config
{
    /// <summary>Translations from every domain's lang/en.json, keyed "domain:key"</summary>
    public static class Lang
    {
        static Dictionary<string, string> entries = new Dictionary<string, string>();

        public static void Load(Vintagestory.Common.AssetManager assets)
        {
            entries.Clear();
            // Only lang/en.json files are read here, whereas the game loads the file of the
            // language the player has chosen.
            foreach (var kv in assets.All.Where(kv => kv.Key.Path == "lang/en.json"))
                foreach (var p in ((JObject)kv.Value).Properties())
                    entries[p.Name.Contains(':') ? p.Name : kv.Key.Domain + ":" + p.Name] = p.Value.ToString();
        }

        static string Key(string key) => key.Contains(':') ? key : "game:" + key;
        public static bool HasTranslation(string key) => entries.ContainsKey(Key(key));
        public static string Get(string key, params object[] args)
        {
            string text = entries.TryGetValue(Key(key), out var t) ? t : key;
            return args.Length > 0 ? string.Format(text, args) : text;
        }
    }
}
