/*
 * Places, removes and routes interactions for a workbench that spans two blocks, a left part and a
 * right part. TryPlaceBlock checks that two horizontal positions along the player's facing are
 * free, then sets both variants at once. OnBlockRemoved also clears the partner position. The left
 * part acts as the main block: interaction start, step and stop on the right part are re-issued
 * against the position one step to its left. The facing is read back from the last part of the
 * block code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using workbenchexpansion.src.blockentity;
using SharedLibrary;

namespace workbenchexpansion.src.block
{
    internal class WorkbenchExtended : Vintagestory.API.Common.Block
    {
        /// <summary>
        /// Footprint passed to the availability check: two positions along the facing, in one row.
        /// </summary>
        private int Fields = 2;
        private int Rows = 1;

        /// <summary>
        /// Looks up the left-part variant of this block with its other variants unchanged.
        /// Comparing codes against it tells whether this instance is the main part.
        /// </summary>
        protected virtual Block MainBlock()
        {
            return api.World.BlockAccessor.GetBlock(CodeWithVariant("part","left"));
        }

        public bool IsLeftPart()
        {
            return this.Variant["part"] == "left";
        }

        public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(world, blockPos, byItemStack);
        }

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            IBlockAccessor blockAccessor = world.BlockAccessor;

            // Placement is allowed only on the top face of a block. A missing selection or any
            // other face rejects it.
            if (blockSel == null || blockSel.Position == null || blockSel.Face != BlockFacing.UP)
            {
                return false;
            }

            // The first suggested horizontal orientation decides which way the bench extends from
            // the clicked position.
            BlockFacing horizontally = SuggestedHVOrientation(byPlayer, blockSel)[0];

            if (!SharedLibrary.BlockPosCalculator.GetBlocksAvailableHorizontal(Fields, Rows, horizontally, blockSel.Position,world))
            {                
                return false;
            }

            AssetLocation leftPart = CodeWithVariants(
                new Dictionary<string, string> { { "part", "left" }, { "horizontalorientation", horizontally.Code } }
                );
            AssetLocation rightPart = CodeWithVariants(
                new Dictionary<string, string> { { "part", "right" }, { "horizontalorientation", horizontally.Code } }
                );

            // The right part goes one step to the right of the clicked position, measured relative
            // to the chosen facing.
            BlockPos rightPos = SharedLibrary.BlockPosCalculator.GetLeftToRightPositionHorizontal(1, 0, horizontally, blockSel.Position);

            Block left = blockAccessor.GetBlock(leftPart);
            Block right = blockAccessor.GetBlock(rightPart);
            // Both parts are written directly with SetBlock, so the right part skips its own
            // TryPlaceBlock.
            blockAccessor.SetBlock(left.BlockId, blockSel.Position);
            blockAccessor.SetBlock(right.BlockId, rightPos);

            return true;
        }

        public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
        {
            base.OnBlockRemoved(world, pos);
            Block currentBlock = world.BlockAccessor.GetBlock(pos);
            // The partner lies one step right of a left part (+1) and one step left of a right
            // part (-1), relative to the facing from the last code part.
            BlockFacing horizontally = BlockFacing.FromCode(base.LastCodePart(0));
            int offsetDirection = IsLeftPart() ? 1 : -1;
            BlockPos adjacentPos = SharedLibrary.BlockPosCalculator.GetLeftToRightPositionHorizontal(offsetDirection, 0, horizontally, pos);
            Block adjacentBlock = world.BlockAccessor.GetBlock(adjacentPos);

            // The partner is cleared only if it is still a workbench part, so removing the second
            // half does not wipe an unrelated block at that spot.
            if (adjacentBlock is WorkbenchExtended)
            {
                world.BlockAccessor.SetBlock(0, adjacentPos);
            }

            // This position is read after base removal and is cleared only if a workbench part is
            // still there.
            if (currentBlock is WorkbenchExtended) {
                world.BlockAccessor.SetBlock(0, pos);
            }
        }

        public override bool OnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason)
        {            
            return base.OnBlockInteractCancel(secondsUsed, world, byPlayer, blockSel, cancelReason);

        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            
            // The left part handles the interaction on its own block entity. The right part
            // forwards it to the position one step to its left.
            if (this.Code.ToString() == this.MainBlock().Code.ToString()) {
                BeWorkbenchExtended blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BeWorkbenchExtended;
                // Holding interact counts as crafting only while a copy recipe is ready and this
                // player has the bench inventory open. Otherwise default handling applies.
                if (blockEntity != null && blockEntity.copyChiseledBlock && blockEntity.Inventory.openedByPlayerGUIds.Contains(byPlayer.PlayerUID))
                {
                    blockEntity.SetPlayerCrafting(byPlayer, true);
                    return true;
                }
            } else {
                BlockFacing horizontally = BlockFacing.FromCode(base.LastCodePart(0));
                BlockSelection blockSelClone = blockSel.Clone();
                blockSelClone.Position = SharedLibrary.BlockPosCalculator.GetLeftToRightPositionHorizontal(-1, 0, horizontally, blockSel.Position);
                return MainBlock().OnBlockInteractStart(world, byPlayer, blockSelClone);
            }
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (this.Code.ToString() == this.MainBlock().Code.ToString())
            {
                BeWorkbenchExtended blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BeWorkbenchExtended;

                if (blockEntity != null && blockEntity.Inventory.openedByPlayerGUIds.Contains(byPlayer.PlayerUID))
                {
                    blockEntity.SetPlayerCrafting(byPlayer, true);
                    // Each step refreshes the player's timestamp. Returning the copy flag keeps
                    // the hold going only while a copy can be made.
                    return blockEntity.copyChiseledBlock;
                }
            } else {
                BlockFacing horizontally = BlockFacing.FromCode(base.LastCodePart(0));
                BlockSelection blockSelClone = blockSel.Clone();
                blockSelClone.Position = SharedLibrary.BlockPosCalculator.GetLeftToRightPositionHorizontal(-1, 0, horizontally, blockSel.Position);
                return MainBlock().OnBlockInteractStep(secondsUsed, world, byPlayer, blockSelClone);
            }

            return false;
        }

        public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (this.Code.ToString() == MainBlock().Code.ToString())
            {
                BeWorkbenchExtended blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BeWorkbenchExtended;

                if (blockEntity != null)
                {
                    // Releasing interact drops the player from the crafting set, which pauses
                    // progress once no one is left.
                    blockEntity.SetPlayerCrafting(byPlayer, false);
                }
            } else {
                BlockFacing horizontally = BlockFacing.FromCode(base.LastCodePart(0));
                BlockSelection blockSelClone = blockSel.Clone();
                blockSelClone.Position = SharedLibrary.BlockPosCalculator.GetLeftToRightPositionHorizontal(-1, 0, horizontally, blockSel.Position);
                MainBlock().OnBlockInteractStop(secondsUsed, world, byPlayer, blockSelClone);
            }
        }
    }
}
