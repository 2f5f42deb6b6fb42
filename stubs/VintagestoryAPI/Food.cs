// Stand-in for the game's API (food), written from the mods' calls.
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common
{
    public partial class FoodNutritionProperties { public float Satiety; }

    public abstract partial class CollectibleObject
    {
        public FoodNutritionProperties NutritionProps;
        partial void LoadMore(JObject json) => NutritionProps = json["nutritionProps"]?.ToObject<FoodNutritionProperties>();
        public virtual FoodNutritionProperties GetNutritionProperties(IWorldAccessor world, ItemStack itemstack, Entity forEntity) => NutritionProps;
        public virtual void tryEatStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity)
        {
            // Takes one item after 0.95 s; unlike the game, no satiety reaches the eater.
            if (GetNutritionProperties(byEntity.World, slot.Itemstack, byEntity) == null || secondsUsed < 0.95f) return;
            slot.TakeOut(1);
            slot.MarkDirty();
        }
    }
}
