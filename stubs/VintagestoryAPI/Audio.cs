// Stand-in for the game's API (loaded sounds), written from the mods' calls.
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public partial class SoundParams { public AssetLocation Location; public bool ShouldLoop, DisposeOnFinish; public Vec3f Position; public float Volume; }
    public partial interface ILoadedSound : IDisposable { void Start(); void Stop(); }
    public partial interface IClientWorldAccessor { ILoadedSound LoadSound(SoundParams param); }
}

namespace Vintagestory.Common
{
    /// <summary>Start plays it (into the world's Sounds) until Stop</summary>
    public partial class LoadedSound : ILoadedSound
    {
        public SoundParams Params;
        public GameWorld World;
        public bool IsPlaying;
        public void Start() { IsPlaying = true; World.PlaySoundAt(Params.Location, Params.Position.X, Params.Position.Y, Params.Position.Z); }
        public void Stop() => IsPlaying = false;
        /// <summary>
        /// Dispose does nothing in this stub, while in the game it frees the loaded sound.
        /// </summary>
        public void Dispose() { }
    }

    public partial class ClientWorld { public ILoadedSound LoadSound(SoundParams param) => new LoadedSound { Params = param, World = this }; }
}
