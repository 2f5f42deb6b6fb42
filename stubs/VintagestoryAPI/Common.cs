// Stand-in for the game's API (Vintagestory.API.Common), written from the mods' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public enum EnumAppSide { Server = 1, Client = 2, Universal = 3 }
    public enum EnumHandling { PassThrough, Handled, PreventDefault, PreventSubsequent }
    public enum EnumHandHandling { NotHandled, Handled, PreventDefault, PreventDefaultAction, PreventDefaultAnimation }
    public enum EnumGameMode { Guest, Survival, Creative, Spectator }
    public enum EnumItemClass { Block, Item }
    public enum EnumBlockAccessFlags { None = 0, BuildOrBreak = 1, Use = 2 }
    public enum EnumItemUseCancelReason { ReleasedMouse, Death, Destroyed, MovedAway, ChangeSlot }

    public partial class AssetLocation : IEquatable<AssetLocation>
    {
        public string Domain;
        public string Path;

        public AssetLocation(string code)
        {
            int i = code.IndexOf(':');
            Domain = i > 0 ? code.Substring(0, i) : "game";
            Path = i > 0 ? code.Substring(i + 1) : code;
        }
        public AssetLocation(string domain, string path) { Domain = domain ?? "game"; Path = path; }

        public string FirstCodePart() => Path.Split('-')[0];
        public string SecondCodePart() { var p = Path.Split('-'); return p.Length > 1 ? p[1] : null; }
        public AssetLocation Clone() => new AssetLocation(Domain, Path);
        /// <summary>Whether this location matches a pattern with * wildcards, of the same domain</summary>
        public bool WildCardMatch(AssetLocation pattern)
        {
            if (pattern.Domain != Domain) return false;
            return Regex.IsMatch(Path, "^" + Regex.Escape(pattern.Path).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
        }

        public bool Equals(AssetLocation o) => o is not null && o.Domain == Domain && o.Path == Path;
        public override bool Equals(object o) => Equals(o as AssetLocation);
        public override int GetHashCode() => HashCode.Combine(Domain, Path);
        public override string ToString() => Domain + ":" + Path;
        public static bool operator ==(AssetLocation a, AssetLocation b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(AssetLocation a, AssetLocation b) => !(a == b);
        public static implicit operator AssetLocation(string code) => code == null ? null : new AssetLocation(code);
    }

    public partial interface ILogger
    {
        void Notification(string format, params object[] args);
        void Event(string format, params object[] args);
        void StoryEvent(string format, params object[] args);
        void Warning(string format, params object[] args);
        void Error(string format, params object[] args);
        void Debug(string format, params object[] args);
        void VerboseDebug(string format, params object[] args);
    }

    /// <summary>Keeps every line logged, so a run can read them</summary>
    public class Logger : ILogger
    {
        public List<string> Lines = new List<string>();
        public string Prefix;
        public Logger(string prefix) { Prefix = prefix; }
        void Log(string level, string format, object[] args) => Lines.Add("[" + Prefix + " " + level + "] " + (args.Length > 0 ? string.Format(format, args) : format));
        public void Notification(string format, params object[] args) => Log("Notification", format, args);
        public void Event(string format, params object[] args) => Log("Event", format, args);
        public void StoryEvent(string format, params object[] args) => Log("StoryEvent", format, args);
        public void Warning(string format, params object[] args) => Log("Warning", format, args);
        public void Error(string format, params object[] args) => Log("Error", format, args);
        public void Debug(string format, params object[] args) => Log("Debug", format, args);
        public void VerboseDebug(string format, params object[] args) => Log("VerboseDebug", format, args);
    }

    public abstract partial class ModSystem
    {
        public virtual bool ShouldLoad(EnumAppSide forSide) => true;
        public virtual double ExecuteOrder() => 0.1;
        public virtual void StartPre(ICoreAPI api) { }
        public virtual void Start(ICoreAPI api) { }
        public virtual void AssetsLoaded(ICoreAPI api) { }
        public virtual void StartServerSide(Vintagestory.API.Server.ICoreServerAPI api) { }
        public virtual void StartClientSide(Vintagestory.API.Client.ICoreClientAPI api) { }
        public virtual void Dispose() { }
    }

    public partial interface IModLoader
    {
        T GetModSystem<T>(bool withInheritance = true) where T : ModSystem;
        IEnumerable<ModSystem> Systems { get; }
    }

    public partial class ModLoader : IModLoader
    {
        public List<ModSystem> systems = new List<ModSystem>();
        public IEnumerable<ModSystem> Systems => systems;
        public T GetModSystem<T>(bool withInheritance = true) where T : ModSystem
            => (T)systems.FirstOrDefault(s => withInheritance ? s is T : s.GetType() == typeof(T));
    }

    public partial class BlockSelection
    {
        public BlockPos Position;
        public BlockFacing Face;
        public Block Block;
        public BlockSelection() { }
        public BlockSelection(BlockPos pos, BlockFacing face, Block block) { Position = pos; Face = face; Block = block; }
        public BlockSelection Clone() => new BlockSelection(Position?.Copy(), Face, Block);
    }

    public partial class EntitySelection
    {
        public Entity Entity;
        public Vec3d Position;
    }
}
