/*
 * Keeps the static registry of achievements: the built-in ones as named fields, the full list
 * sorted by mod ID and then sort order, the JSON achievements grouped by criteria type, and the
 * mod IDs seen. SetupAchievements clears all of this and registers the built-ins, so JSON
 * achievements must be loaded afterwards with SetupLoadedJsonAchievements or they are wiped. The
 * patches read the named fields and GetCriteriaList, and lookups by ID search the sorted list.
 */
using System.Collections.Generic;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using System.Linq;
using Vintagestory.API.Client;
using dorsavex.Achievements.JsonLoader;

namespace Achievements
{
	public class Achievements
	{
		internal static Achievement firstFlint;
		internal static Achievement firstClay;
		internal static Achievement firstCopper;
		internal static Achievement firstBronze;
		internal static Achievement firstIron;
		internal static Achievement firstSteel;
		internal static Achievement makeBread;
		internal static Achievement killBearWithStone;
		internal static Achievement repairTranslocator;
		internal static Achievement flowerCollector;
		internal static Achievement completionist;

		private static List<Achievement> allAchievements = new List<Achievement>();

		/// <summary>
		/// Maps each criteria type to the JSON achievements that use it, so each patch reads only
		/// the type it handles.
		/// </summary>
		private static Dictionary<AchievementJsonCriteria, List<AchievementJson>> jsonAchievements = new Dictionary<AchievementJsonCriteria, List<AchievementJson>>();

		/// <summary>
		/// Mod IDs in order of first registration, without duplicates.
		/// </summary>
		private static List<string> modCategories = new List<string>();

		/// <summary>
		/// Registers an achievement. 
		/// </summary>
		public static Achievement RegisterAchievement(string modId, string achievementId, string achievementGraphicItemCode)
		{
			// IDs are unique across all mods. A duplicate is logged and gets a new Achievement
			// that is never added to the list, so setting its order changes nothing registered and
			// its mod ID is not added to the categories.
			if(GetAchievementFromID(achievementId) != null)
			{
				AchievementsModSystem.logger.Warning("[DorsaVex] More than one achievement detected with the ID of " + achievementId + "! Will only register first.");
				return new Achievement(modId, achievementId, achievementGraphicItemCode, 1000);
			}
			Achievement a = new Achievement(modId, achievementId, achievementGraphicItemCode, 1000);
			allAchievements.Add(a);
			if(!modCategories.Contains(modId))
			{
				modCategories.Add(modId);
			}
			return a;
		}

		internal static List<string> GetModCategories()
		{
			return modCategories;
		}

		internal static void SetupLoadedJsonAchievements(ICoreAPI api, List<AchievementJson> achIn)
		{
			foreach(var ach in achIn)
			{
                if(!ach.enabled)
                {
                    continue;
                }

                // Validation may switch enabled off, hence the second check; such entries are
                // logged and are neither grouped nor registered.
                ach.ValidateAchievement();
                if (!ach.enabled)
                {
                    api.Logger.Error("Error! Achievement with ID " + ach.id + " in mod " + ach.GetModDomain() + " failed validation. Have you got the correct number of criteria?");
                    continue;
                }

				if(!jsonAchievements.ContainsKey(ach.criteriaType))
				{
					jsonAchievements[ach.criteriaType] = new List<AchievementJson>();
				}
				jsonAchievements[ach.criteriaType].Add(ach);
				// A JSON entry whose ID is already registered still joins its criteria list, while
				// the registry keeps the first achievement with that ID.
				RegisterAchievement(ach.GetModDomain(), ach.id, ach.graphicCode).WithSortOrder(ach.orderInList);
			}
			SortAchievementList();
		}

		internal static List<AchievementJson> GetCriteriaList(AchievementJsonCriteria criteria)
		{
			if(jsonAchievements.ContainsKey(criteria))
			{
				// Returns the stored list itself, so a caller's changes affect later lookups; an
				// unknown criteria type gives a new empty list.
				return jsonAchievements[criteria];
			}
			return new List<AchievementJson>();
		}

		internal static void SetupAchievements()
		{
			allAchievements = new List<Achievement>();
			jsonAchievements.Clear(); modCategories.Clear();
			firstFlint = RegisterAchievement("dorsavex", "firstflint", "flint").WithSortOrder(0);
			firstClay = RegisterAchievement("dorsavex", "firstclay", "clay-fire").WithSortOrder(1);
			firstCopper = RegisterAchievement("dorsavex", "firstcopper", "ingot-copper").WithSortOrder(2);
			firstBronze = RegisterAchievement("dorsavex", "firstbronze", "ingot-tinbronze").WithSortOrder(3);
			firstIron = RegisterAchievement("dorsavex", "firstiron", "ingot-iron").WithSortOrder(5);
			firstSteel = RegisterAchievement("dorsavex", "firststeel", "ingot-steel").WithSortOrder(6);
			makeBread = RegisterAchievement("dorsavex", "makebread", "bread-cassava-perfect").WithSortOrder(7);
			killBearWithStone = RegisterAchievement("dorsavex", "goliath", "sling").WithSortOrder(8);
			repairTranslocator = RegisterAchievement("dorsavex", "repairtranslocator", "gear-temporal").WithSortOrder(9);
			flowerCollector = RegisterAchievement("dorsavex", "flowercollector", "flower-lupine-red-free").WithSortOrder(10);
			// int.MaxValue keeps completionist last among the dorsavex entries after sorting;
			// order 4 is not used.
			completionist = RegisterAchievement("dorsavex", "completionist", "painting-seraph-north").WithSortOrder(int.MaxValue);
			SortAchievementList();
        }

		internal static void SortAchievementList()
		{
			// Builds a new list, so any list obtained earlier from GetAllAchievements keeps its
			// old order.
			allAchievements = allAchievements.OrderBy(x => x.GetModID()).ThenBy(x => x.GetSortOrder()).ToList();
		}

		internal static List<Achievement> GetAllAchievements()
		{
			return allAchievements;
		}

		public static Achievement GetAchievementFromID(string id)
		{
			// Linear search that returns the first match or null; the first match is also the only
			// one, since registration refuses duplicate IDs.
			foreach(var achievement in GetAllAchievements())
			{
				if(achievement.GetAchievementID() == id)
				{
					return achievement;
				}
			}
			return null;
		}

	}
}
