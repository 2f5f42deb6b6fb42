/*
 * Replaces farmland's drops outside creative mode with one matching soil block, dropped with a
 * chance that shrinks as nutrients deplete. Fertility is the lowest current-to-original nutrient
 * ratio.
 */
using System.Linq;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace FarmlandDropsSoil {
  public class FarmlandDropsSoilBehavior : BlockBehavior {
    public FarmlandDropsSoilBehavior(Block block) : base(block) { }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, ref float dropChanceMultiplier, ref EnumHandling handling) {
      if (byPlayer?.WorldData.CurrentGameMode == EnumGameMode.Creative || !(world.BlockAccessor.GetBlockEntity(pos) is BlockEntityFarmland blockEntityFarmland)) {
        return new ItemStack[0];
      }

      handling = EnumHandling.PreventDefault;

      // Pairs each current nutrient with its original value. For example, 40/80, 60/80 and 50/80
      // give ratios 0.5, 0.75 and 0.625, so the minimum is 0.5.
      float remainingFertility = blockEntityFarmland.Nutrients.Zip(
        blockEntityFarmland.OriginalFertility, 
        (current, original) => current / original
      ).Min();

      // At 0.95 or above, soil always drops. At 0.5, any roll above 0.5 drops nothing, so soil
      // drops about half the time.
      if (remainingFertility < 0.95 && world.Rand.NextDouble() > remainingFertility) {
        // Roll for no return otherwise
        return new ItemStack[0];
      }

      // The third dash-separated code part names the soil type.
      string soilType = block.FirstCodePart(2);
      Block soilBlock = world.GetBlock(new AssetLocation("game", "soil-" + soilType + "-none"));
      return new ItemStack[] {
        new ItemStack(soilBlock, 1)
      };
    }
  }
}
