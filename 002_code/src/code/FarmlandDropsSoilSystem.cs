/*
 * Registers the behavior class under its own type name at startup, so blocks can reference it by
 * that name.
 */
using Vintagestory.API;
using Vintagestory.API.Common;

namespace FarmlandDropsSoil {
  public class FarmlandDropsSoilSystem : ModSystem {
    public override void Start(ICoreAPI api) {
      api.RegisterBlockBehaviorClass(nameof(FarmlandDropsSoilBehavior), typeof(FarmlandDropsSoilBehavior));
    }
  }

}
