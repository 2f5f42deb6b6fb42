/*
 * Maps a grid of fields and rows laid out from a facing block to world positions, and checks that
 * every one of them is air.
 */
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace SharedLibrary
{
    /// <summary>Seen from the front (the facing side): fields left to right, rows front to back</summary>
    public static class BlockPosCalculator
    {
        public static bool GetBlocksAvailableHorizontal(int fields, int rows, BlockFacing facing, BlockPos pos, IWorldAccessor world)
        {
            // Indexes run row by row: with 3 fields, i = 5 is field 2 of row 1.
            return Enumerable.Range(0, fields * rows).All(i => world.BlockAccessor.GetBlockId(GetLeftToRightPositionHorizontal(i % fields, i / fields, facing, pos)) == 0);
        }

        public static BlockPos GetLeftToRightPositionHorizontal(int leftToRight, int frontToBack, BlockFacing facing, BlockPos pos)
        {
            // For facing north (index 0), right is HORIZONTALS[3], which is west, and back is
            // south. So field 2 of row 1 lands at pos + (-2, 0, 1).
            Vec3i right = BlockFacing.HORIZONTALS[(facing.Index + 3) % 4].Normali, back = facing.Opposite.Normali;
            return pos.AddCopy(right.X * leftToRight + back.X * frontToBack, 0, right.Z * leftToRight + back.Z * frontToBack);
        }
    }
}
