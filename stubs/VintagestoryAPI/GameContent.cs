// Stand-in for the game's own content classes (Vintagestory.GameContent), written from the mods' calls.
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Farmland: its nutrients (N, P, K) start at the original fertility of its soil</summary>
    public partial class BlockEntityFarmland : BlockEntity
    {
        public static readonly string[] Fertilities = { "verylow", "low", "medium", "compost", "high" };
        static readonly int[] FertilityValues = { 5, 25, 50, 65, 80 };

        protected float[] nutrients = new float[3];
        protected int[] originalFertility = new int[3];
        public float[] Nutrients => nutrients;
        public int[] OriginalFertility => originalFertility;

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            int fertility = FertilityValues[Math.Max(0, Array.IndexOf(Fertilities, Block.FirstCodePart(2)))];
            originalFertility = new[] { fertility, fertility, fertility };
            nutrients = originalFertility.Select(f => (float)f).ToArray();
            MarkDirty();
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            for (int i = 0; i < 3; i++) { tree.SetFloat("n" + i, nutrients[i]); tree.SetInt("of" + i, originalFertility[i]); }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            for (int i = 0; i < 3; i++) { nutrients[i] = tree.GetFloat("n" + i); originalFertility[i] = tree.GetInt("of" + i); }
        }
    }

    /// <summary>A block entity that holds an inventory, saved under "inventory"</summary>
    public abstract partial class BlockEntityContainer : BlockEntity
    {
        public abstract InventoryBase Inventory { get; }
        public abstract string InventoryClassName { get; }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            Inventory.LateInitialize(InventoryClassName + "-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);
            Inventory.Pos = Pos;
            Inventory.ResolveBlocksOrItems();
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            var invtree = new TreeAttribute();
            Inventory.ToTreeAttributes(invtree);
            tree["inventory"] = invtree;
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            Inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
        }
    }

    /// <summary>A container a player opens by using its block</summary>
    public abstract partial class BlockEntityOpenableContainer : BlockEntityContainer
    {
        public abstract bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel);
    }
}
