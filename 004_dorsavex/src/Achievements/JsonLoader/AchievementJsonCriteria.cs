/*
 * Declares the eight criteria values that an achievement loaded from JSON can name; the enum
 * carries no behaviour of its own.
 */
namespace dorsavex.Achievements.JsonLoader
{
  public enum AchievementJsonCriteria
  {
    ManualUnlocking,
    PlaceAnyBlock,
    DestroyAnyBlock,
    EatAny,
    KillAnyEntity,
    HaveAnyInInventory,
    HaveAllInInventory,
    CreateAnyFromGridRecipe
  }
}
