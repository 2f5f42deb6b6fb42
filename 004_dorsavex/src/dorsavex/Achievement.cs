/*
 * Describes one achievement by its mod ID, achievement ID, display item code and sort order, and
 * reads or writes whether an entity has earned it. The earned state is not kept on this object: it
 * is a bool per achievement ID inside the entity's watched "natachievements" tree. Display text
 * comes from language keys built from the mod ID and achievement ID. The icon slot is resolved on
 * the client from the item code, trying items before blocks.
 */
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Common;

namespace Achievements
{
	public class Achievement
	{
		private string achievementID;
		private string graphicItemCode;
		private string modID;
        private int order;
     
		public Achievement(string modID, string achievementID, string graphicItemCode, int order = 1000)
		{
			this.modID = modID;
			this.achievementID = achievementID;
			this.graphicItemCode = graphicItemCode;
            this.order = order;
		}

        /// <summary>
        /// Does nothing for a null entity or for one without the achievements behaviour; otherwise
        /// the behaviour handles the unlock.
        /// </summary>
        public void UnlockAchievement(Entity e)
        {
            if (e == null)
            {
                return;
            }
            EntityBehaviorAchievements eba = e.GetBehavior<EntityBehaviorAchievements>();
            if (eba == null)
            {
                return;
            }
            eba.UnlockAchievement(this);
        }

		internal void SetAchievementGot(Entity entity, bool got)
		{
			entity.WatchedAttributes.GetTreeAttribute("natachievements").SetBool(achievementID, got);
			// Marks the tree path dirty so that the changed watched attribute is flagged for
			// syncing.
			entity.WatchedAttributes.MarkPathDirty("natachievements");
		}

		public bool IsAchievementGot(Entity entity)
		{
			return entity.WatchedAttributes.GetTreeAttribute("natachievements").GetBool(achievementID);
		}

		public string GetAchievementID()
		{
			return achievementID;
		}

		internal DummySlot GetDummySlot(ICoreClientAPI capi)
		{
			DummySlot s = new DummySlot();
			// Falls back to an empty DummySlot when no item and no block matches the code; when
			// several match, the first is used.
			Item[] item = capi.World.SearchItems(new AssetLocation(GetItemGraphicCode()));
			if (item.Length > 0)
			{
				s = new DummySlot(new ItemStack(item[0]));
			}
			else
			{
				Block[] block = capi.World.SearchBlocks(new AssetLocation(GetItemGraphicCode()));
				if (block.Length > 0)
				{
					s = new DummySlot(new ItemStack(block[0]));
				}
			}
			return s;
		}

		private string GetItemGraphicCode()
		{
			return graphicItemCode;
		}

        public string GetReadableName()
        {
            return Lang.Get(modID + ":achievement-" + achievementID);
        }

        public string GetDescription(bool discovered) {
            // The undiscovered text is used only if its key has a translation; otherwise both
            // states use the plain key. For example, mod dorsavex with ID firstflint gives
            // dorsavex:achievement-firstflint-desc.
            if (!discovered && Lang.HasTranslation(modID + ":achievement-" + achievementID + "-desc-undiscovered"))
            {
                return Lang.Get(modID + ":achievement-" + achievementID + "-desc-undiscovered");
            }
            return Lang.Get(modID + ":achievement-" + achievementID + "-desc");
        }

		public string GetModID()
		{
			return modID;
		}

		public int GetSortOrder()
		{
			return order;
		}

		/// <summary>
		/// Returns the same instance so that registration can chain the order setter.
		/// </summary>
		public Achievement WithSortOrder(int order)
		{
			this.order = order;
			return this;
		}

	}
}
