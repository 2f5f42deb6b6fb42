/*
 * Ties the achievement system into the game's lifecycle. StartPre sets up the registry and Start
 * loads config, applies the Harmony patches and registers the entity behaviour. Once assets have
 * loaded, JSON achievements are read and handed to the Achievements class. On the server, block
 * place and break events unlock achievements whose patterns match the block. On the client, a
 * hotkey toggles the journal dialog and a chat hint names that key. The static config is set in
 * Start and read by the client handlers.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using dorsavex.Achievements;
using dorsavex.Achievements.JsonLoader;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

namespace Achievements
{
  public class AchievementsModSystem : ModSystem
  {
    internal static AchievementsConfig config;
    /// <summary>
    /// Names the asset folder that LoadJsonAchievements reads with GetMany.
    /// </summary>
    public static AssetCategory achievements = new AssetCategory("achievements", true, EnumAppSide.Universal);

    internal static ILogger logger;

    Harmony patcher;
    ICoreClientAPI capi;
    AchievementsJournal achievementsJournal;
    public override void StartPre(ICoreAPI api)
    {
      logger = api.Logger;
      Achievements.SetupAchievements();
    }
    public override void Start(ICoreAPI api)
    {
      TryLoadConfig(api);
      patcher = new Harmony("fentavel");
      patcher.PatchCategory("nat-achievements");
      api.RegisterEntityBehaviorClass("fentavel", typeof(EntityBehaviorAchievements));
    }
    public override void AssetsLoaded(ICoreAPI api)
    {
      LoadJsonAchievements(api);
    }
    public override void StartClientSide(ICoreClientAPI api)
    {
      capi = api;
      capi.Input.RegisterHotKey("ach-journal", Lang.Get("dorsavex:ach-journal"), (GlKeys)config.AchievementsJournalMenuKey, HotkeyType.GUIOrOtherControls);
      capi.Input.SetHotKeyHandler("ach-journal", OnAchievementsJournalHotkey);
      capi.Event.IsPlayerReady += Event_IsPlayerReady;
    }
    public override void StartServerSide(ICoreServerAPI api)
    {
      base.StartServerSide(api);
      api.Event.BreakBlock += Event_BreakBlock;
      api.Event.DidPlaceBlock += Event_DidPlaceBlock;
    }
    /// <summary>
    /// Each pattern of each PlaceAnyBlock achievement is wildcard-matched against the placed
    /// stack's collectible, and any match unlocks that achievement. An exception ends all remaining
    /// checks for this placement without any log entry.
    /// </summary>
    private void Event_DidPlaceBlock(IServerPlayer byPlayer, int oldblockId, BlockSelection blockSel, ItemStack withItemStack)
    {
      try
      {
        foreach (AchievementJson x in Achievements.GetCriteriaList(AchievementJsonCriteria.PlaceAnyBlock))
        {
          foreach (string y in x.criteriaData)
          {
            if (withItemStack.Collectible.WildCardMatch(new AssetLocation(y)))
            {
              AchievementsApi.UnlockAchievementForPlayer(x.id, byPlayer.Entity);
            }
          }
        }
      }
      catch
      {

      }
    }
    /// <summary>
    /// Works like the placement handler, but matches the broken block against DestroyAnyBlock
    /// patterns.
    /// </summary>
    private void Event_BreakBlock(IServerPlayer byPlayer, BlockSelection blockSel, ref float dropQuantityMultiplier, ref EnumHandling handling)
    {
      try
      {
        foreach (AchievementJson x in Achievements.GetCriteriaList(AchievementJsonCriteria.DestroyAnyBlock))
        {
          foreach (string y in x.criteriaData)
          {
            if (blockSel.Block.WildCardMatch(new AssetLocation(y)))
            {
              AchievementsApi.UnlockAchievementForPlayer(x.id, byPlayer.Entity);
            }
          }
        }
      }
      catch
      {

      }
    }
    /// <summary>
    /// An asset may hold one achievement object or an array of them. The counter i doubles as the
    /// index of the entry just added, because it rises only after Add succeeds. For example, one
    /// object followed by a three-item array whose middle item fails gives indices 0, 1 and 2, and
    /// i ends at 3.
    /// </summary>
    public void LoadJsonAchievements(ICoreAPI api)
    {
      var files = api.Assets.GetMany<JToken>(api.Logger, "achievements");
      int i = 0;
      List<AchievementJson> jsonAchievements = new();

      foreach (var entry in files)
      {
        if (entry.Value is JObject)
        {
          try
          {
            jsonAchievements.Add(entry.Value.ToObject<AchievementJson>(entry.Key.Domain));
            jsonAchievements[i].SetModDomain(entry.Key.Domain);
            i++;
          }
          catch
          {
            api.World.Logger.Error("Failed to load an achievement inside " + entry.Key + "!");
          }
        }
        if (entry.Value is JArray)
        {
          foreach (JToken token in (entry.Value as JArray))
          {
            try
            {
              jsonAchievements.Add(token.ToObject<AchievementJson>(entry.Key.Domain));
              jsonAchievements[i].SetModDomain(entry.Key.Domain);
              i++;
            }
            catch
            {
              api.World.Logger.Error("Failed to load an achievement inside " + entry.Key + "!");
            }
          }
        }
      }
      Achievements.SetupLoadedJsonAchievements(api, jsonAchievements);
      // The first number counts achievements that parsed, not the entries in the files.
      api.World.Logger.Event("{0} achievements loaded from {1} files", i, files.Count);

      api.World.Logger.StoryEvent(Lang.Get("Great tasks..."));
    }
    private bool Event_IsPlayerReady(ref EnumHandling handling)
    {
      // The key name shown comes from the config value cast back to GlKeys.
      capi.ShowChatMessage(Lang.Get("dorsavex:show-ach-journal", ((GlKeys)config.AchievementsJournalMenuKey).ToString()));
      return true;
    }
    /// <summary>
    /// Pressing the key toggles the journal: if one is open it is closed and forgotten, otherwise a
    /// new one is opened.
    /// </summary>
    private bool OnAchievementsJournalHotkey(KeyCombination comb)
    {

      if (achievementsJournal != null)
      {
        achievementsJournal.TryClose();
        achievementsJournal = null;
        return true;
      }

      achievementsJournal = new AchievementsJournal(capi);
      achievementsJournal.TryOpen();
      // Clears the field when the dialog closes some other way, so the next key press opens it
      // again.
      achievementsJournal.OnClosed += delegate
      {
        achievementsJournal = null;
      };

      return true;
    }
    void TryLoadConfig(ICoreAPI api)
    {
      try
      {
        config = api.LoadModConfig<AchievementsConfig>("achievementsconfig.json");
        // A null result means no file exists yet, so defaults are written to disk.
        if (config == null)
        {
          config = new AchievementsConfig();
          api.StoreModConfig(config, "achievementsconfig.json");
        }
      }
      catch
      {
        // A file that fails to parse is left on disk, and only this session falls back to
        // defaults.
        api.Logger.Error("[Achievements] Could not load Survival Expanded config. Loading default settings instead.");
        config = new AchievementsConfig();
      }
    }
    public override void Dispose()
    {
      base.Dispose();
      // Removes only the patches made under this Harmony instance's ID.
      patcher.UnpatchAll(patcher.Id);
    }
  }
}
