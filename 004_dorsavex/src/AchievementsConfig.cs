/*
 * Player-editable mod settings for the journal hotkey and chat broadcasts.
 */
using Vintagestory.API.Client;

namespace Achievements
{
  internal class AchievementsConfig
  {
    /// <summary>
    /// Stored as a plain int and cast back to GlKeys where it is used.
    /// </summary>
    public int AchievementsJournalMenuKey = (int)GlKeys.L;
    public bool SendAchievementGotMessageToAllPlayers = true;
  }
}
