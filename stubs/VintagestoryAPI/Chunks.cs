// Stand-in for the game's API (chunks), written from the mods' calls.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public partial interface IWorldChunk { void MarkModified(); }
    public partial interface IBlockAccessor { IWorldChunk GetChunkAtBlockPos(int posX, int posY, int posZ); }
}

namespace Vintagestory.Common
{
    /// <summary>The 32-block chunk at Key</summary>
    public partial record WorldChunk(BlockAccessor Accessor, Vec3i Key) : IWorldChunk { public void MarkModified() => Accessor.ModifiedChunks.Add(Key); }

    public partial class BlockAccessor
    {
        public HashSet<Vec3i> ModifiedChunks = new();
        public IWorldChunk GetChunkAtBlockPos(int posX, int posY, int posZ) => new WorldChunk(this, new Vec3i(posX >> 5, posY >> 5, posZ >> 5));
    }
}
