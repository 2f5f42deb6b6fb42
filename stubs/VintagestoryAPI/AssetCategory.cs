// Stand-in for the game's API (asset categories, JSON reading, variants), written from the mods' calls.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Vintagestory.API.Common
{
    public partial class AssetCategory
    {
        public string Code;
        public AssetCategory(string code, bool AffectsGameplay, EnumAppSide SideType) { Code = code; }
    }

    public static partial class JsonUtil
    {
        public static T ToObject<T>(this JToken token, string domain) => token.ToObject<T>();
    }
}

namespace Vintagestory.API.Datastructures
{
    /// <summary>A dictionary that reads null for a missing key (a collectible's Variant)</summary>
    public partial class RelaxedReadOnlyDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public RelaxedReadOnlyDictionary() { }
        public RelaxedReadOnlyDictionary(IDictionary<TKey, TValue> d) : base(d) { }
        public new TValue this[TKey key] { get => TryGetValue(key, out var v) ? v : default; set => base[key] = value; }
    }
}
