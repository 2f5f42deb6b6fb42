/*
 * Entity behavior that sets up the achievement tree in the entity's watched attributes and unlocks
 * achievements on the server. Each unlock is announced to everybody or to the player alone, as the
 * mod config says.
 */
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace Achievements
{
	public class EntityBehaviorAchievements : EntityBehavior
	{
		public EntityBehaviorAchievements(Entity entity) : base(entity)
		{
		}

		public override void Initialize(EntityProperties properties, JsonObject attributes)
		{
			entity.WatchedAttributes.GetOrAddTreeAttribute("natachievements");
		}

		public override string PropertyName()
		{
			return "fentavel";
		}

		public void UnlockAchievement(Achievement achievement)
		{
			// Null input, the client side and achievements already held are skipped. This also
			// ends the completionist call after it unlocks, when the check below passes again.
			if (achievement == null || entity.Api is not ICoreServerAPI sapi || achievement.IsAchievementGot(entity))
			{
				return;
			}
			achievement.SetAchievementGot(entity, true);
			IServerPlayer player = (entity as EntityPlayer).Player as IServerPlayer;
			string message = Lang.Get("dorsavex:ach-got", player.PlayerName, achievement.GetReadableName());
			if (AchievementsModSystem.config.SendAchievementGotMessageToAllPlayers)
			{
				sapi.BroadcastMessageToAllGroups(message, EnumChatType.Notification);
			}
			else
			{
				player.SendMessage(GlobalConstants.GeneralChatGroup, message, EnumChatType.Notification);
			}
			// Completionist is left out of the check so that it does not wait on itself. It
			// unlocks once every other achievement is held.
			if (Achievements.GetAllAchievements().All(a => a == Achievements.completionist || a.IsAchievementGot(entity)))
			{
				UnlockAchievement(Achievements.completionist);
			}
		}
	}
}
