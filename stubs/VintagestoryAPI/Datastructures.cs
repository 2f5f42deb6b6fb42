// Stand-in for the game's API (Vintagestory.API.Datastructures), written from the mods' calls.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.API.Datastructures
{
    public partial interface IAttribute { object GetValue(); IAttribute Clone(); }

    /// <summary>A single value: number, string, bool or item stack</summary>
    public class ScalarAttribute : IAttribute
    {
        public object value;
        public ScalarAttribute(object value) { this.value = value; }
        public object GetValue() => value;
        public IAttribute Clone() => new ScalarAttribute(value is ItemStack s ? s.Clone() : value);
    }

    public class IntArrayAttribute : IAttribute
    {
        public int[] value;
        public IntArrayAttribute(int[] value) { this.value = value; }
        public object GetValue() => value;
        public IAttribute Clone() => new IntArrayAttribute((int[])value.Clone());
    }

    public partial interface ITreeAttribute : IAttribute, IEnumerable<KeyValuePair<string, IAttribute>>
    {
        IAttribute this[string key] { get; set; }
        bool HasAttribute(string key);
        void RemoveAttribute(string key);
        void SetString(string key, string value);
        void SetInt(string key, int value);
        void SetFloat(string key, float value);
        void SetBool(string key, bool value);
        void SetItemstack(string key, ItemStack value);
        string GetString(string key, string defaultValue = null);
        int GetInt(string key, int defaultValue = 0);
        float GetFloat(string key, float defaultValue = 0);
        bool GetBool(string key, bool defaultValue = false);
        ItemStack GetItemstack(string key);
        ITreeAttribute GetTreeAttribute(string key);
        ITreeAttribute GetOrAddTreeAttribute(string key);
    }

    public partial class TreeAttribute : ITreeAttribute
    {
        protected Dictionary<string, IAttribute> attributes = new Dictionary<string, IAttribute>();

        public IAttribute this[string key]
        {
            get => attributes.TryGetValue(key, out var a) ? a : null;
            set => attributes[key] = value;
        }
        public bool HasAttribute(string key) => attributes.ContainsKey(key);
        public void RemoveAttribute(string key) => attributes.Remove(key);
        public object GetValue() => this;
        public IAttribute Clone()
        {
            var t = (TreeAttribute)Activator.CreateInstance(GetType());
            foreach (var kv in attributes) t.attributes[kv.Key] = kv.Value.Clone();
            return t;
        }

        void Set(string key, object value) => attributes[key] = new ScalarAttribute(value);
        /// <summary>
        /// Any stored scalar is converted to T, so GetInt on a stored float or numeric string still
        /// gives a number. The game's TreeAttribute returns the default when the stored attribute
        /// is of another type and converts only in its GetAs methods.
        /// </summary>
        T Get<T>(string key, T def) => attributes.TryGetValue(key, out var a) && a is ScalarAttribute s && s.value != null ? (T)Convert.ChangeType(s.value, typeof(T)) : def;

        public void SetString(string key, string value) => Set(key, value);
        public void SetInt(string key, int value) => Set(key, value);
        public void SetFloat(string key, float value) => Set(key, value);
        public void SetBool(string key, bool value) => Set(key, value);
        public void SetItemstack(string key, ItemStack value) => Set(key, value?.Clone());
        public string GetString(string key, string defaultValue = null) => Get(key, defaultValue);
        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public bool GetBool(string key, bool defaultValue = false) => Get(key, defaultValue);
        public ItemStack GetItemstack(string key) => (this[key] as ScalarAttribute)?.value as ItemStack;
        public ITreeAttribute GetTreeAttribute(string key) => this[key] as ITreeAttribute;
        public ITreeAttribute GetOrAddTreeAttribute(string key)
        {
            if (GetTreeAttribute(key) is ITreeAttribute t) return t;
            var n = new TreeAttribute();
            attributes[key] = n;
            return n;
        }

        public IEnumerator<KeyValuePair<string, IAttribute>> GetEnumerator() => attributes.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A tree whose changes are marked dirty, to be sent to clients</summary>
    public partial class SyncedTreeAttribute : TreeAttribute
    {
        public HashSet<string> DirtyPaths = new HashSet<string>();
        public void MarkPathDirty(string path) => DirtyPaths.Add(path);
    }

    /// <summary>Read-only view on a piece of the asset JSON</summary>
    public partial class JsonObject
    {
        public JToken Token { get; }
        public JsonObject(JToken token) { Token = token; }

        public JsonObject this[string key] => new JsonObject((Token as JObject)?[key]);
        public bool Exists => Token != null && Token.Type != JTokenType.Null;
        public string AsString(string defaultValue = null) => Exists ? Token.ToString() : defaultValue;
        public int AsInt(int defaultValue = 0) => Exists ? Token.Value<int>() : defaultValue;
        public double AsDouble(double defaultValue = 0) => Exists ? Token.Value<double>() : defaultValue;
        public bool AsBool(bool defaultValue = false) => Exists ? Token.Value<bool>() : defaultValue;
        public bool IsTrue(string key) => this[key].AsBool(false);
        public override string ToString() => Token?.ToString();
    }
}
