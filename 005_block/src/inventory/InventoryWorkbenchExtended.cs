/*
 * Seven-slot inventory for copying a chiseled block. It reads the material codes stored on the
 * block in slot 0 and counts how many of each one copy needs. It checks that slots 2-5 hold
 * enough, then takes those materials out and wears the chisel in slot 1. The requirements are
 * rebuilt by HasCopyMaterials and GetOutputText, so ConsumeMaterialsCopyChiselBlock uses whatever
 * those calls computed last.
 */
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace workbenchexpansion.src.inventory
{
    /// <summary>Slot 0 the chiseled block, 1 the chisel, 2-5 its materials, 6 the output</summary>
    public class InventoryWorkbenchExtended : InventoryGeneric
    {
        public BlockPos pos;
        private Dictionary<string, int> requirements = new();

        public InventoryWorkbenchExtended(string inventoryID, ICoreAPI api) : base(7, inventoryID, api)
        {
        }

        public bool HasChiseledBlockOnInputZero => this[0].Itemstack?.Collectible.FirstCodePart() == "chiseledblock";

        public bool HasChiselToolOnInputOne => this[1].Itemstack?.Collectible.FirstCodePart() == "chisel";

        /// <summary>
        /// Materials match by full code, domain included, and only in slots 2 to 5.
        /// </summary>
        private IEnumerable<ItemSlot> Materials(string code) => Slots.Skip(2).Take(4).Where(s => s.Itemstack?.Collectible.Code.ToString() == code);

        /// <summary>One block of each material the chiseled block names, per copy</summary>
        public void UpdateChisselCopyRequirements()
        {
            string[] codes = (this[0].Itemstack?.Attributes["materials"] as StringArrayAttribute)?.value ?? new string[0];
            // A code listed twice counts twice: materials [a, b, a] need 2 of a and 1 of b per
            // copy.
            requirements = codes.GroupBy(c => c).ToDictionary(g => g.Key, g => g.Count());
        }

        public bool HasCopyMaterials()
        {
            UpdateChisselCopyRequirements();
            // A block that lists no materials can never be copied.
            return requirements.Count > 0 && requirements.All(r => Materials(r.Key).Sum(s => s.StackSize) >= r.Value);
        }

        public void FillOutput(ItemStack stack, BlockPos pos)
        {
            // If the output slot is occupied, the new stack drops as an item entity above pos
            // instead of replacing what is there.
            if (!this[6].Empty)
            {
                Api.World.SpawnItemEntity(stack, pos.ToVec3d().Add(0.5, 1, 0.5));
                return;
            }
            this[6].Itemstack = stack;
            this[6].MarkDirty();
        }

        public void ConsumeMaterialsCopyChiselBlock(int quantity, int chiselWear, IPlayer player)
        {
            foreach (var requirement in requirements)
            {
                int left = requirement.Value * quantity;
                // Slots are drained in order until the need is met: needing 5 from stacks of 3 and
                // 4 takes 3, then 2, and leaves the later slots untouched.
                foreach (ItemSlot slot in Materials(requirement.Key).TakeWhile(s => left > 0))
                {
                    left -= slot.TakeOut(left).StackSize;
                    slot.MarkDirty();
                }
            }
            this[1].Itemstack.Collectible.DamageItem(Api.World, player?.Entity, this[1], chiselWear);
        }

        /// <summary>Old saves kept the chisel in slot 0, the chiseled block in 1</summary>
        public void migrateOldSlots()
        {
            if (this[0].Itemstack?.Collectible.FirstCodePart() == "chisel")
            {
                (this[0].Itemstack, this[1].Itemstack) = (this[1].Itemstack, this[0].Itemstack);
            }
        }

        public string GetOutputText()
        {
            UpdateChisselCopyRequirements();
            // Gives an empty string without a chiseled block, a prompt when the chisel is missing,
            // and otherwise the needs per copy, as in "Needs 2x" followed by a material code.
            return !HasChiseledBlockOnInputZero ? "" : !HasChiselToolOnInputOne ? "Needs a chisel"
                : "Needs " + string.Join(", ", requirements.Select(r => r.Value + "x " + r.Key));
        }
    }
}
