// Stand-in for the game's world API (climate, fluids, particles, physics), written from the mods' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.ServerMods;

namespace Vintagestory.API.Common
{
    public delegate bool ActionConsumable<T1, T2>(T1 t1, T2 t2);
    public enum EnumParticleModel { Quad, Cube }
    public partial class ClimateCondition { public float Temperature, WorldgenRainfall; }

    public partial interface IBlockAccessor
    {
        ClimateCondition GetClimateAt(BlockPos pos);
        void SearchFluidBlocks(BlockPos minPos, BlockPos maxPos, ActionConsumable<Block, BlockPos> onBlock, Action<int, int, int> onChunkMissing = null);
    }

    public partial class SimpleParticleProperties : IParticlePropertiesProvider
    {
        public int Color;
        public Vec3d MinPos, AddPos;
        /// <summary>
        /// Only the color and the position range are kept; the game's class keeps every argument.
        /// </summary>
        public SimpleParticleProperties(float minQuantity, float maxQuantity, int color, Vec3d minPos, Vec3d maxPos, Vec3f minVelocity, Vec3f maxVelocity,
            float life, float gravity, float minSize, float maxSize, EnumParticleModel model) => (Color, MinPos, AddPos) = (color, minPos, maxPos - minPos);
    }
}

namespace Vintagestory.ServerMods
{
    /// <summary>The world's climate, the same everywhere; a run sets it</summary>
    public partial class WorldClimate { public float Temperature = 15, Rainfall = 0.5f; }
}

namespace Vintagestory.Common
{
    public partial class BlockAccessor
    {
        /// <summary>
        /// Every position gets the same two values here, while the game computes the climate for
        /// each position.
        /// </summary>
        public ClimateCondition GetClimateAt(BlockPos pos) => new ClimateCondition { Temperature = World.Game.Climate.Temperature, WorldgenRainfall = World.Game.Climate.Rainfall };

        /// <summary>
        /// onChunkMissing is never called in this stub; the game calls it for chunks in the range
        /// that are not loaded.
        /// </summary>
        public void SearchFluidBlocks(BlockPos minPos, BlockPos maxPos, ActionConsumable<Block, BlockPos> onBlock, Action<int, int, int> onChunkMissing = null)
        {
            bool In(int v, int a, int b) => (v - a) * (v - b) <= 0;
            foreach (var (p, id) in BlockIds.ToList())
                if (GetBlock(p).IsLiquid() && In(p.X, minPos.X, maxPos.X) && In(p.Y, minPos.Y, maxPos.Y) && In(p.Z, minPos.Z, maxPos.Z) && !onBlock(GetBlock(p), p.Copy())) return;
        }
    }

    public partial class Game
    {
        public WorldClimate Climate = new WorldClimate();

        /// <summary>Non-player entities move and fall; in a liquid they swim, and float up when light</summary>
        partial void PhysicsTick(Entity entity, float dt)
        {
            if (entity is EntityPlayer) return;
            var pos = entity.ServerPos;
            pos.Add(pos.Motion.X, pos.Motion.Y, pos.Motion.Z);
            if (entity.ApplyGravity) pos.Motion.Y -= 0.5 * dt;
            var bp = pos.AsBlockPos;
            entity.Swimming = ServerWorld.Accessor.GetBlock(bp).IsLiquid();
            if (!entity.Swimming || entity.MaterialDensity >= 1000) return;
            while (ServerWorld.Accessor.GetBlock(bp.UpCopy()).IsLiquid()) bp.Y++;
            pos.Y = Math.Max(pos.Y, bp.Y + 1 - entity.SwimmingOffsetY);
            pos.Motion.Set(0, 0, 0);
        }
    }
}

namespace Vintagestory.API.Util
{
    public static partial class ArrayExtensions { public static void Fill<T>(this T[] array, T value) => Array.Fill(array, value); }
    public static partial class DictExtensions { public static V Get<K, V>(this IDictionary<K, V> dict, K key, V defaultValue = default) => dict.TryGetValue(key, out var value) ? value : defaultValue; }
}
