/*
 * Static entry points that other code can call to register an achievement and to unlock or check
 * one for a player, passing each call on to the Achievements class by ID.
 */
using dorsavex.Achievements;
using Vintagestory.API.Common;

namespace Achievements
{
  public class AchievementsApi
  {
    public static void RegisterAchievement(string modId, string achievementId, string achievementGraphicCode)
    {
      Achievements.RegisterAchievement(modId, achievementId, achievementGraphicCode);
    }
    public static void UnlockAchievementForPlayer(string achievementId, EntityPlayer player)
    {
      // The achievement is looked up by ID and unlocked on it, so the ID must already be
      // registered.
      Achievements.GetAchievementFromID(achievementId).UnlockAchievement(player);
    }
    public static bool IsAchievementUnlockedForPlayer(string achievementId, EntityPlayer player)
    {
      return Achievements.GetAchievementFromID(achievementId).IsAchievementGot(player);
    }
  }
}
