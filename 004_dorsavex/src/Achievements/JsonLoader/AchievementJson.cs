/*
 * Holds one achievement as read from a JSON asset: its ID, graphic code, criteria type, criteria
 * data and list order, plus the mod domain the loader sets afterwards. ValidateAchievement can
 * switch the entry off when its criteria data is unusable.
 */
using Vintagestory.API.Common;

namespace dorsavex.Achievements.JsonLoader
{
  public class AchievementJson
  {
    /// <summary>
    /// Starts false, so an entry is active only if its JSON sets it to true.
    /// </summary>
    public bool enabled = false;
    public string id;
    public string graphicCode;
    public AchievementJsonCriteria criteriaType;
    public string[] criteriaData;
    /// <summary>
    /// Sort position for entries whose JSON gives none.
    /// </summary>
    public int orderInList = 1000;

    /// <summary>
    /// Set by the loader from the domain of the asset the entry came from, not read from JSON.
    /// </summary>
    private string modID;
    public void SetModDomain(string modID)
    {
      this.modID = modID;
    }
    public string GetModDomain()
    {
      return modID;
    }
    /// <summary>
    /// Validation only ever clears enabled and never sets it. A null criteriaData disables every
    /// type. An empty array disables only the seven types checked below, so an empty array under
    /// any other type stays enabled.
    /// </summary>
    public void ValidateAchievement()
    {
      if (criteriaData == null)
      {
        enabled = false;
        return;
      }
      if (criteriaType == AchievementJsonCriteria.ManualUnlocking && criteriaData.Length < 1)
      {
        enabled = false;
        return;
      }
      if (criteriaType == AchievementJsonCriteria.HaveAnyInInventory && criteriaData.Length < 1)
      {
        enabled = false;
        return;
      }
      if (criteriaType == AchievementJsonCriteria.HaveAllInInventory && criteriaData.Length < 1)
      {
        enabled = false;
        return;
      }

      if (criteriaType == AchievementJsonCriteria.KillAnyEntity && criteriaData.Length < 1)
      {
        enabled = false;
        return;
      }
      if (criteriaType == AchievementJsonCriteria.EatAny && criteriaData.Length < 1)
      {
        enabled = false;
        return;
      }
      if (criteriaType == AchievementJsonCriteria.DestroyAnyBlock && criteriaData.Length < 1)
      {
        enabled = false;
        return;
      }
      if (criteriaType == AchievementJsonCriteria.PlaceAnyBlock && criteriaData.Length < 1)
      {
        enabled = false;
        return;
      }
    }
  }
}
