// Stand-in for the game's block reinforcement (Vintagestory.GameContent), written from the mods' calls.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    public partial class BlockReinforcement
    {
        public int Strength;
        public bool Locked;
        public string LockedByItemCode;
        public string PlayerUID;
        /// <summary>The block reinforced: a block set in its place is not reinforced</summary>
        public int BlockId;
    }

    /// <summary>Reinforcements and locks of blocks, by position</summary>
    public partial class ModSystemBlockReinforcement : ModSystem
    {
        ICoreAPI api;
        Dictionary<BlockPos, BlockReinforcement> reinforcements = new();

        public override void Start(ICoreAPI api) { this.api = api; }

        public BlockReinforcement GetReinforcment(BlockPos pos) =>
            reinforcements.TryGetValue(pos, out var r) && r.BlockId == api.World.BlockAccessor.GetBlockId(pos) ? r : null;

        public bool StrengthenBlock(BlockPos pos, IPlayer byPlayer, int strength)
        {
            if (GetReinforcment(pos) != null) return false;
            reinforcements[pos.Copy()] = new BlockReinforcement { Strength = strength, PlayerUID = byPlayer.PlayerUID, BlockId = api.World.BlockAccessor.GetBlockId(pos) };
            return true;
        }

        public bool TryLock(BlockPos pos, IPlayer byPlayer, string itemCode)
        {
            var r = GetReinforcment(pos);
            if (r == null || r.Locked || r.PlayerUID != byPlayer.PlayerUID) return false;
            r.Locked = true;
            r.LockedByItemCode = itemCode;
            return true;
        }
    }
}
