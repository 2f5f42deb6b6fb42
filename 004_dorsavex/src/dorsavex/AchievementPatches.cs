/*
 * Hooks game methods with Harmony so that knapping, clay forming, casting, smithing, baking,
 * eating, killing, repairing, crafting and inventory changes unlock achievements. The hard-coded
 * checks use the named static achievements from Achievements. The JSON checks fetch their lists by
 * criteria type through Achievements.GetCriteriaList and match each criteria string against the
 * relevant collectible or entity with WildCardMatch. Apart from a few null checks, each patch body
 * runs inside a try/catch with an empty handler, so a failing check does not interrupt the patched
 * game code. The two anvil patches pass the recipe from prefix to postfix through Harmony's
 * __state.
 */
using dorsavex.Achievements.JsonLoader;
using HarmonyLib;
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.Server;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Config;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.Common;
using Vintagestory.GameContent.Mechanics;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;
using Vintagestory.Common.Database;

namespace Achievements
{
    /// <summary>
    /// The patch category lets every patch in this class be applied or removed together under the
    /// nat-achievements name.
    /// </summary>
    [HarmonyPatch]
    [HarmonyPatchCategory("nat-achievements")]
    internal class AchievementsPatches
    {

        [HarmonyPostfix]
        [HarmonyPatch(typeof(BlockEntityKnappingSurface), "CheckIfFinished")]
        public static void CheckForKnappingFinishAchievement(BlockEntityKnappingSurface __instance, IPlayer byPlayer, int ___selectedRecipeId)
        {
            try
            {
                // Calls on the client return at once, so the unlock only runs on the server.
                if(__instance.Api.Side == EnumAppSide.Client)
                {
                    return;
                }
                // As a postfix this sees the state after the original ran. Completion means the
                // block at the surface position is now ID 0 and the selected recipe was reset to
                // -1.
                bool finished = __instance.Api.World.BlockAccessor.GetBlockId(__instance.Pos) == 0;
                if (finished && ___selectedRecipeId == -1)
                {
                    EntityBehaviorAchievements bea = byPlayer.Entity.GetBehavior<EntityBehaviorAchievements>();
                    if (bea == null) { return; }
                    bea.UnlockAchievement(Achievements.firstFlint);
                }
            } catch { }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(BlockEntityClayForm), "CheckIfFinished")]
        public static void CheckForClayformingFinishAchievement(BlockEntityClayForm __instance, IPlayer byPlayer, int ___selectedRecipeId)
        {
            try
            {
                if (__instance.Api.Side == EnumAppSide.Client)
                {
                    return;
                }
                // Unlike knapping, clay forming counts as finished from the reset recipe ID alone,
                // without looking at the block.
                if (___selectedRecipeId == -1)
                {
                    EntityBehaviorAchievements bea = byPlayer.Entity.GetBehavior<EntityBehaviorAchievements>();
                    if (bea == null) { return; }
                    bea.UnlockAchievement(Achievements.firstClay);
                }
            }
            catch { }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(BlockEntityIngotMold), "TryTakeIngot")]
        public static void CheckForTakeFromIngotMold(BlockEntityIngotMold __instance, IPlayer byPlayer, Vec3d hitPosition)
        {
            try
            {
                ItemStack slot = null;
                var bestslot = __instance.GetLeftContents();
                // Picks the half the player hit. The left half is taken when X < 0.5 or there is
                // only one mold, and the right half overrides it when X >= 0.5 and it holds
                // something. For example, X = 0.7 with two filled molds selects the right half.
                if (bestslot != null && (hitPosition.X < 0.5 || __instance.quantityMolds == 1)) slot = bestslot;
                bestslot = __instance.GetRightContents();
                if (bestslot != null && hitPosition.X >= 0.5) slot = bestslot;
                if (slot == null || slot.Item == null)
                {
                    return;
                }
                ResolveItemForCopperOrBronze(slot.Item, byPlayer);
            } 
            catch { }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(BlockEntityToolMold), "TryTakeContents")]
        public static void CheckForTakeFromToolMold(BlockEntityToolMold __instance, IPlayer byPlayer, int ___requiredUnits)
        {
            try
            {
                if(__instance.metalContent == null) { return; }
                // Only a cast that is full (fill level at least the required units) and hardened
                // counts, so taking from an unfinished mold unlocks nothing.
                if(__instance.fillLevel >= ___requiredUnits && __instance.IsHardened)
                {
                    ResolveItemForCopperOrBronze(__instance.metalContent.Item, byPlayer);
                }
            }
            catch { }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(BlockEntityAnvil), "CheckIfFinished")]
        public static void CheckAnvilFinishBefore(BlockEntityAnvil __instance, IPlayer byPlayer, ref SmithingRecipe __state)
        {
            try
            {
                
                // Saves the recipe before the original runs, because once the work is finished the
                // postfix sees SelectedRecipeId as -1 and can only learn the output from __state.
                __state = __instance.SelectedRecipe;
            }
            catch { }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(BlockEntityAnvil), "CheckIfFinished")]
        public static void CheckAnvilFinishAfter(BlockEntityAnvil __instance, IPlayer byPlayer, ref SmithingRecipe __state)
        {
            try
            {
                // A cleared recipe ID marks the work as finished. The saved recipe's output then
                // decides the result: ingot-iron unlocks firstIron, ingot-steel unlocks
                // firstSteel, and any other output unlocks nothing.
                bool isFinished = __instance.SelectedRecipeId == -1;
                if(isFinished && __state != null && __state.Output != null && __state.Output.ResolvedItemstack != null && __state.Output.ResolvedItemstack.Item != null)
                {
                    if (__state.Output.ResolvedItemstack.Item.Code.Path == "ingot-iron")
                    {
                        EntityBehaviorAchievements bea = byPlayer.Entity.GetBehavior<EntityBehaviorAchievements>();
                        if (bea != null)
                        {
                            bea.UnlockAchievement(Achievements.firstIron);
                        }
                    }
                    else if (__state.Output.ResolvedItemstack.Item.Code.Path == "ingot-steel")
                    {
                        EntityBehaviorAchievements bea = byPlayer.Entity.GetBehavior<EntityBehaviorAchievements>();
                        if (bea != null)
                        {
                            bea.UnlockAchievement(Achievements.firstSteel);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads the material variant, falling back to the metal variant when the first is null or
        /// empty, so that items coded either way resolve. Copper unlocks firstCopper; tinbronze,
        /// bismuthbronze or blackbronze unlocks firstBronze; anything else unlocks nothing.
        /// </summary>
        public static void ResolveItemForCopperOrBronze(Item i, IPlayer player)
        {
            var material = i.Variant["material"];
            if (material == "" || material == null)
            {
                material = i.Variant["metal"];
            }
            if(material == "" || material == null)
            {
                return;
            }

            if(material == "copper")
            {
                EntityBehaviorAchievements bea = player.Entity.GetBehavior<EntityBehaviorAchievements>();
                if (bea == null) { return; }
                bea.UnlockAchievement(Achievements.firstCopper);
                return;
            }
            if(material == "tinbronze" || material == "bismuthbronze" || material == "blackbronze")
            {
                EntityBehaviorAchievements bea = player.Entity.GetBehavior<EntityBehaviorAchievements>();
                if (bea == null) { return; }
                bea.UnlockAchievement(Achievements.firstBronze);
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(BlockEntityOven), "TryTake")]
        public static void BeforeTryTakeFromOven(BlockEntityOven __instance, IPlayer byPlayer, InventoryOven ___ovenInv)
        {
            try
            {
                // Scans from index bakeableCapacity down to 0 and looks only at the first
                // non-empty slot, returning after it whether or not that slot held perfect bread.
                // The top index is skipped when the fuel slot holds clay oven fuel.
                for (int i = __instance.bakeableCapacity; i >= 0; i--) // Go backwards, in case there's a fuel in the cooking slots as well
                {
                    if (i == __instance.bakeableCapacity && !__instance.FuelSlot.Empty)
                    {
                        if (__instance.FuelSlot.Itemstack.Collectible.Attributes?.IsTrue("isClayOvenFuel") == true) continue;
                    }

                    if (!___ovenInv[i].Empty)
                    {
                        // done in prefix as the stack could be actually modified somewhere in the vanilla code
                        if (___ovenInv[i].Itemstack != null && ___ovenInv[i].Itemstack.Item != null && ___ovenInv[i].Itemstack.Item.FirstCodePart() == "bread" && ___ovenInv[i].Itemstack.Item.Variant["state"] == "perfect")
                        {
                            EntityBehaviorAchievements bea = byPlayer.Entity.GetBehavior<EntityBehaviorAchievements>();
                            if (bea == null) { return; }
                            bea.UnlockAchievement(Achievements.makeBread);
                        }
                        return;
                    }
                }
            }
            catch { }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(CollectibleObject), "tryEatStop")]
        public static void BeforeFinishEating(CollectibleObject __instance, float secondsUsed, ItemSlot slot, EntityAgent byEntity)
        {
            try
            {
                FoodNutritionProperties foodProps = __instance.GetNutritionProperties(byEntity.World, slot.Itemstack, byEntity);
                // Requires a server world, a food with nutrition properties and at least 0.95
                // seconds of use; anything shorter is ignored.
                if (byEntity.World is not IServerWorldAccessor || foodProps == null || secondsUsed < 0.95f)
                {
                    return;
                }
                DoJsonEatCheck(__instance, secondsUsed, slot, byEntity);
            }
            catch { }
        }


        private static void DoJsonEatCheck(CollectibleObject __instance, float secondsUsed, ItemSlot slot, EntityAgent byEntity)
        {
            // Only player entities can earn the eat achievements.
            if(byEntity is not EntityPlayer)
            {
				return;
			}
            var jsonAchievements = Achievements.GetCriteriaList(AchievementJsonCriteria.EatAny);
			foreach (var achievement in jsonAchievements)
            {
                foreach (var targetData in achievement.criteriaData)
                {
                    // Each criteria string is read as a possibly wildcarded asset location.
                    // Matching any one string is enough, and an achievement with several matching
                    // strings gets the unlock call once per match.
                    AssetLocation al = new AssetLocation(targetData);
                    if (__instance.WildCardMatch(al))
                    {
                        AchievementsApi.UnlockAchievementForPlayer(achievement.id, byEntity as EntityPlayer);
                    }
                }
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(EntityAgent), "Die")]
        public static void OnEntityDeath(EntityAgent __instance, EnumDespawnReason reason, DamageSource damageSourceForDeath)
        {
            try
            {
                // Deaths are processed only on the server; both checks run there in turn.
                if(__instance.Api.Side != EnumAppSide.Server)
                {
                    return;
                }
                CheckForGoliathAch(__instance, reason, damageSourceForDeath);
                DoEntityKilledJSONAchievment(__instance, reason, damageSourceForDeath);
            } catch { }
        }

        private static void DoEntityKilledJSONAchievment(EntityAgent __instance, EnumDespawnReason reason, DamageSource damageSourceForDeath)
        {
            if(__instance == null || __instance.Code == null || __instance.Code.Path == null)
            {
                return;
            }
            // Only the Death despawn reason counts.
            if (reason != EnumDespawnReason.Death)
            {
                return;
            }
            if(damageSourceForDeath == null)
            {
                return;
            }
            EntityPlayer ep = null;
            // The cause entity is preferred, so a player behind a thrown or shot entity is
            // credited; a player who is the direct source is used only when the cause is not a
            // player.
            if(damageSourceForDeath.CauseEntity is EntityPlayer)
            {
                ep = damageSourceForDeath.CauseEntity as EntityPlayer;
            } else if(damageSourceForDeath.SourceEntity is EntityPlayer)
            {
                ep = damageSourceForDeath.SourceEntity as EntityPlayer;
            }

            if(ep == null)
            {
                return;
            }

			var jsonAchievements = Achievements.GetCriteriaList(AchievementJsonCriteria.KillAnyEntity);
			foreach (var achievement in jsonAchievements)
            {
                foreach (var targetData in achievement.criteriaData)
                {
                    AssetLocation al = new AssetLocation(targetData);
                    if(__instance.WildCardMatch(al))
                    {
                        AchievementsApi.UnlockAchievementForPlayer(achievement.id, ep);
                    }
                }
            }
        }

        private static void CheckForGoliathAch(EntityAgent __instance, EnumDespawnReason reason, DamageSource damageSourceForDeath)
        {

            if (__instance == null || __instance.Code == null || __instance.Code.Path == null)
            {
                return;
            }
            if (damageSourceForDeath == null || damageSourceForDeath.CauseEntity == null)
            {
                return;
            }
            // Applies to any entity whose first code part is bear.
            if (__instance.FirstCodePart() != "bear")
            {
                return;
            }
            // Needs both conditions: the direct source must be a thrown stone and the cause must
            // be a player, so a melee kill does not count.
            if (damageSourceForDeath.SourceEntity is EntityThrownStone && damageSourceForDeath.CauseEntity is EntityPlayer)
            {
                EntityBehaviorAchievements bea = damageSourceForDeath.CauseEntity.GetBehavior<EntityBehaviorAchievements>();
                if (bea != null)
                {
                    bea.UnlockAchievement(Achievements.killBearWithStone);
                }
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(BlockEntityStaticTranslocator), "DoRepair")]
        public static void OnRepairTranslocator(BlockEntityStaticTranslocator __instance, IPlayer byPlayer)
        {
            try
            {
                // As a postfix this reads FullyRepaired after the repair step; steps that leave it
                // false unlock nothing.
                if(__instance.FullyRepaired)
                {
                    EntityBehaviorAchievements bea = byPlayer.Entity.GetBehavior<EntityBehaviorAchievements>();
                    if (bea != null)
                    {
                        bea.UnlockAchievement(Achievements.repairTranslocator);
                    }
                }
            } catch { }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(PlayerInventoryManager), "TryGiveItemstack")]
        public static void OnItemGivenToPlayer(PlayerInventoryManager __instance, ItemStack itemstack, bool slotNotifyEffect)
        {
            try
            {
                // Each stack given to a player runs all three inventory checks with that stack as
                // the target.
                DoFlowerCheck(__instance, itemstack);
                DoHaveAnyInInventoryJsonChecks(__instance, itemstack);
                DoHaveAllInInventoryJsonChecks(__instance, itemstack);
            } catch { }
           
        }

        private static void DoFlowerCheck(PlayerInventoryManager __instance, ItemStack target)
        {
            // The client-side inventory manager is skipped, so the scan happens on the server.
            if(__instance is ClientPlayerInventoryManager)
            {
                return;
            }
            if (target == null || target.Block == null)
            {
                return;
            }
            // Only picking up a flower starts the inventory scan; other items skip it.
            if (target.Block.Code.FirstCodePart() != "flower")
            {
                return;
            }
            List<string> flowers = new List<string>();
            foreach (InventoryBase inv in __instance.Inventories.Values)
            {
                // Only the player's own non-creative inventories are searched.
                if (!(inv is InventoryBasePlayer))
                {
                    continue;
                }
                if (inv is InventoryPlayerCreative)
                {
                    continue;
                }
                foreach (ItemSlot invItem in inv)
                {
                    if (invItem.Itemstack == null || invItem.Itemstack.Block == null || invItem.Itemstack.Block.Code.FirstCodePart() != "flower")
                    {
                        continue;
                    }
                    // Flowers are counted by distinct second code part, so repeated stacks or
                    // colour variants of one kind count once. For example, flower-lupine-red-free
                    // and flower-lupine-blue-free both give lupine. Ten distinct kinds unlock the
                    // achievement.
                    if (!flowers.Contains(invItem.Itemstack.Block.Code.SecondCodePart()))
                    {
                        flowers.Add(invItem.Itemstack.Block.Code.SecondCodePart());
                    }
                }
            }
            if (flowers.Count >= 10)
            {
                EntityBehaviorAchievements bea = __instance.player.Entity.GetBehavior<EntityBehaviorAchievements>();
                if (bea != null)
                {
                    bea.UnlockAchievement(Achievements.flowerCollector);
                }
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ItemSlot), "OnItemSlotModified")]
        public static void OnItemTransferedByPlayer(ItemSlot __instance, ItemStack sinkStack)
        {
            try
            {
                // Runs on every slot change. Only slots in a player's own non-creative inventory
                // go on, and the slot's current stack is used as the target.
                if(__instance.Inventory == null)
                {
                    return;
                }
                if(__instance.Inventory is not InventoryBasePlayer)
                {
                    return;
                }
                InventoryBasePlayer inv = __instance.Inventory as InventoryBasePlayer;
                if (inv is InventoryPlayerCreative)
                {
                    return;
                }
                // Reuses the same three checks as the give-item hook, passing the slot owner's
                // inventory manager.
                DoFlowerCheck(inv.Player.InventoryManager as PlayerInventoryManager, __instance.Itemstack);
                DoHaveAnyInInventoryJsonChecks(inv.Player.InventoryManager as PlayerInventoryManager, __instance.Itemstack);
                DoHaveAllInInventoryJsonChecks(inv.Player.InventoryManager as PlayerInventoryManager, __instance.Itemstack);
            } catch { }
        }

        private static void DoHaveAnyInInventoryJsonChecks(PlayerInventoryManager __instance, ItemStack target)
        {
            if (__instance is ClientPlayerInventoryManager)
            {
                return;
            }
            // Players in creative mode cannot earn the inventory achievements.
            if (__instance.player.WorldData.CurrentGameMode == EnumGameMode.Creative)
            {
                return;
            }
            if (target == null || target.Collectible == null)
            {
                return;
            }
			var jsonAchievements = Achievements.GetCriteriaList(AchievementJsonCriteria.HaveAnyInInventory);
			foreach (var achievement in jsonAchievements)
            {
                foreach(var targetData in achievement.criteriaData)
                {
                    AssetLocation al = new AssetLocation(targetData);
                    if(target.Collectible.WildCardMatch(al))
                    {
                        AchievementsApi.UnlockAchievementForPlayer(achievement.id, __instance.player.Entity);
                    }
                }
            }
        }

		/// <summary>
		/// A target stack that matches any one criteria string starts a full inventory scan, which
		/// records every criteria string matched by some slot. The unlock needs every string to be
		/// recorded.
		/// </summary>
		private static void DoHaveAllInInventoryJsonChecks(PlayerInventoryManager __instance, ItemStack target)
		{
			if (__instance is ClientPlayerInventoryManager)
			{
				return;
			}
			if (__instance.player.WorldData.CurrentGameMode == EnumGameMode.Creative)
			{
				return;
			}
			if (target == null || target.Collectible == null)
			{
				return;
			}
			var jsonAchievements = Achievements.GetCriteriaList(AchievementJsonCriteria.HaveAllInInventory);
			foreach (var achievement in jsonAchievements)
			{
				foreach (var targetData in achievement.criteriaData)
				{
					AssetLocation al = new AssetLocation(targetData);
					if (target.Collectible.WildCardMatch(al))
					{
                        // unlock if the player has all items
                        Dictionary<string, bool> itemsInInventory = new();
                        foreach(InventoryBase inv in __instance.Inventories.Values)
                        {
							if (inv is not InventoryBasePlayer)
							{
								continue;
							}
							if (inv is InventoryPlayerCreative)
							{
								continue;
							}

							foreach(ItemSlot invItem in inv)
                            {
                                if(invItem.Itemstack != null && invItem.Itemstack.Collectible != null)
                                {
                                    foreach(var data in achievement.criteriaData)
                                    {
                                        if (invItem.Itemstack.Collectible.WildCardMatch(data))
                                        {
                                            itemsInInventory[data] = true;
                                        }
                                    }
                                }
                            }
                        }
                        // For example, criteria {a, b, c} with slots matching only a and c gives 2
                        // keys against a length of 3, so nothing unlocks until b is also held.
                        if(itemsInInventory.Count == achievement.criteriaData.Length)
                        {
							AchievementsApi.UnlockAchievementForPlayer(achievement.id, __instance.player.Entity);
						}
					}
				}
			}
		}

		[HarmonyPostfix]
        [HarmonyPatch(typeof(GridRecipe), "ConsumeInput")]
        public static void OnGridRecipeCompleted(GridRecipe __instance, IPlayer byPlayer, bool __result)
        {
            // These checks sit outside the try. The patch needs a resolved output collectible, a
            // player and a successful consume, that is __result true.
            if(__instance == null || __instance.Output == null || __instance.Output.ResolvedItemstack == null || __instance.Output.ResolvedItemstack.Collectible == null)
			{
                return;
			}
            if(byPlayer == null)
            {
                return;
            }
            if(!__result)
            {
                return;
            }
            try
            {
                DoCreateFromGridRecipeAchievementChecks(__instance, byPlayer, __result);
            }
            catch { }
        }

		private static void DoCreateFromGridRecipeAchievementChecks(GridRecipe __instance, IPlayer byPlayer, bool __result)
		{
			// The achievement is granted to the crafting player when the recipe output matches any
			// criteria string.
			var jsonAchievements = Achievements.GetCriteriaList(AchievementJsonCriteria.CreateAnyFromGridRecipe);
			foreach (var achievement in jsonAchievements)
			{
				foreach (var targetData in achievement.criteriaData)
				{
					AssetLocation al = new AssetLocation(targetData);
					if (__instance.Output.ResolvedItemstack.Collectible.WildCardMatch(al))
					{
						AchievementsApi.UnlockAchievementForPlayer(achievement.id, byPlayer.Entity);
					}
				}
			}
		}


	}
}
