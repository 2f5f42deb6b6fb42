// Stand-in for the game's crafting and work surfaces, written from the mods' calls (patched methods are virtual).
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public partial class JsonItemStack { public ItemStack ResolvedItemstack; }

    public partial class GridRecipe
    {
        public JsonItemStack Output;
        public virtual bool ConsumeInput(IPlayer byPlayer, ItemSlot[] inputSlots, int gridWidth)
        {
            // Takes one item from every filled slot, whatever the recipe asks for, where the game
            // takes each ingredient's own quantity.
            foreach (var slot in inputSlots) if (!slot.Empty) { slot.TakeOut(1); slot.MarkDirty(); }
            return true;
        }
    }
}

namespace Vintagestory.GameContent
{
    /// <summary>Knapping and clay forming: each use works one voxel of the chosen recipe; with none left the work is done</summary>
    public abstract partial class BlockEntityVoxelWork : BlockEntity
    {
        int selectedRecipeId = -1;
        public int VoxelsLeft;
        public void SetSelectedRecipeId(int id, int voxels) { selectedRecipeId = id; VoxelsLeft = voxels; }
        public void OnUseOver(IPlayer byPlayer) { VoxelsLeft--; CheckIfFinished(byPlayer); }
        public virtual void CheckIfFinished(IPlayer byPlayer)
        {
            if (selectedRecipeId < 0 || VoxelsLeft > 0) return;
            // Sets air (block id 0) and clears the recipe but gives no output item, which the
            // game's knapping and clay forming do hand out.
            Api.World.BlockAccessor.SetBlock(0, Pos);
            selectedRecipeId = -1;
        }
    }
    public partial class BlockEntityKnappingSurface : BlockEntityVoxelWork { public override void CheckIfFinished(IPlayer byPlayer) => base.CheckIfFinished(byPlayer); }
    public partial class BlockEntityClayForm : BlockEntityVoxelWork { public override void CheckIfFinished(IPlayer byPlayer) => base.CheckIfFinished(byPlayer); }

    public partial class SmithingRecipe { public int RecipeId; public JsonItemStack Output; }

    public partial class BlockEntityAnvil : BlockEntity
    {
        public SmithingRecipe SelectedRecipe;
        public int SelectedRecipeId => SelectedRecipe?.RecipeId ?? -1;
        public int VoxelsLeft;
        public virtual void CheckIfFinished(IPlayer byPlayer)
        {
            if (SelectedRecipe == null || VoxelsLeft > 0) return;
            byPlayer.InventoryManager.TryGiveItemstack(SelectedRecipe.Output.ResolvedItemstack.Clone());
            SelectedRecipe = null;
        }
    }

    public partial class BlockEntityIngotMold : BlockEntity
    {
        public ItemStack contentsLeft, contentsRight;
        public int quantityMolds = 1;
        public ItemStack GetLeftContents() => contentsLeft;
        public ItemStack GetRightContents() => contentsRight;
        public virtual bool TryTakeIngot(IPlayer byPlayer, Vec3d hitPosition)
        {
            bool left = hitPosition.X < 0.5 || quantityMolds == 1;
            if ((left ? contentsLeft : contentsRight) is not ItemStack stack || !byPlayer.InventoryManager.TryGiveItemstack(stack)) return false;
            if (left) contentsLeft = null; else contentsRight = null;
            return true;
        }
    }

    public partial class BlockEntityToolMold : BlockEntity
    {
        public ItemStack metalContent;
        public int fillLevel;
        public bool IsHardened;
        int requiredUnits = 100;
        public virtual bool TryTakeContents(IPlayer byPlayer)
        {
            // requiredUnits is fixed at 100 here rather than read from the mold's block
            // attributes.
            if (metalContent == null || fillLevel < requiredUnits || !IsHardened) return false;
            byPlayer.InventoryManager.TryGiveItemstack(metalContent);
            (metalContent, fillLevel) = (null, 0);
            return true;
        }
    }

    public partial class InventoryOven : InventoryGeneric { public InventoryOven(int slots, string id, ICoreAPI api) : base(slots, id, api) { } }

    public partial class BlockEntityOven : BlockEntity
    {
        public int bakeableCapacity = 4;
        InventoryOven ovenInv = new InventoryOven(5, "oven", null);
        public ItemSlot FuelSlot => ovenInv[bakeableCapacity];
        public virtual bool TryTake(IPlayer byPlayer)
        {
            for (int i = bakeableCapacity - 1; i >= 0; i--)
                if (!ovenInv[i].Empty) return byPlayer.InventoryManager.TryGiveItemstack(ovenInv[i].TakeOut(1));
            return false;
        }
    }

    public partial class BlockEntityStaticTranslocator : BlockEntity
    {
        public int repairState;
        public bool FullyRepaired => repairState >= 4;
        /// <summary>
        /// Each call adds one stage, up to 4, with no repair item needed or used.
        /// </summary>
        public virtual bool DoRepair(IPlayer byPlayer) => !FullyRepaired && ++repairState > 0;
    }

    public partial class EntityThrownStone : Entity { }
}
