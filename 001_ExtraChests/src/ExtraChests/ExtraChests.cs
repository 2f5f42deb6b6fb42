/*
 * Defines a held item that, used while sneaking on a chest the player may build on, swaps that
 * chest for an extrachests chest or labeled chest and carries its contents over. The mod system
 * registers the item class when the mod starts. On interaction the item checks the block's code
 * prefix and the tier listed in its requiredTier attribute. The client only reports a wrong tier
 * and blocks the default action. The server removes the old block, places the new one, and copies
 * orientation, reinforcement, label and items into the new block entity.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common.CommandAbbr;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Config;
using Vintagestory.API.Client;
using HarmonyLib;
using Vintagestory.GameContent;
using System.Diagnostics;

namespace ExtraChests
{
    public class ExtraChests : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            // Binds the name "ChestUpgrade" to this class so item assets declaring that class get
            // the interaction below.
            api.RegisterItemClass("ChestUpgrade", typeof(ChestUpgrade));
        }
    }
    public class ChestUpgrade : Item
    {
        public bool IsBlockValidChest(Block b)
        {
            // Prefix matching accepts every variant of a listed family, whatever suffix follows
            // the family name.
            string code = b.Code.ToString();
            Debug.WriteLine(b.Code.ToString());
            if (code.StartsWith("game:chest") ||
                code.StartsWith("game:labeledchest") ||
                code.StartsWith("extrachests:chest") ||
                code.StartsWith("extrachests:labeledchest") ||
                code.StartsWith("woodchests:wchest") ||
                code.StartsWith("woodchests:wlabeledchest")
                ) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Applies the same prefix rule as IsBlockValidChest, limited to the three labeled chest
        /// families.
        /// </summary>
        public bool IsBlockLabeledChest(Block b)
        {
            string code = b.Code.ToString();
            if (code.StartsWith("game:labeledchest") ||
                code.StartsWith("extrachests:labeledchest") ||
                code.StartsWith("woodchests:wlabeledchest")
                )
            {
                return true;
            }
            return false;
        }
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            IPlayer player = byEntity.World.PlayerByUid((byEntity as EntityPlayer).PlayerUID);
            // These guards return without touching handling, so the default interaction still
            // runs: no player, not sneaking, nothing targeted, or no build/break access under land
            // claims.
            if (player == null) { return; }
            if (byEntity.Controls.Sneak == false) { return; }
            if (blockSel == null) { return; }
            if (byEntity.World.Claims.TryAccess(player, blockSel.Position, EnumBlockAccessFlags.BuildOrBreak) == false) { return; }
            Block block = api.World.BlockAccessor.GetBlock(blockSel.Position);

            if (IsBlockValidChest(block) == false)
            {
                return;
            }
            BlockEntityGenericTypedContainer chestEntity = api.World.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityGenericTypedContainer;
            if (chestEntity == null) { return; }

            // The required tier is looked up by this item's last code part, so each upgrade
            // variant can demand a different chest type, matched by substring against the chest's
            // type.
            string requiredTier = Attributes["requiredTier"][LastCodePart(0)].ToString();
            if (!chestEntity.type.Contains(requiredTier))
            {
                // Chests whose first code part is wchest or wlabeledchest pass a "normal"
                // requirement even when their type string lacks it.
                if(requiredTier == "normal" && (chestEntity.Block.FirstCodePart(0) == "wchest" || chestEntity.Block.FirstCodePart(0) == "wlabeledchest")){ }
                else
                {
                    ICoreClientAPI clientApi = api as ICoreClientAPI;
                    if (clientApi != null) { 
                        clientApi.TriggerIngameError(this, "wrongchesttier", "Incorrect chest tier for this upgrade.");
                        handling = EnumHandHandling.PreventDefault;
                    }
                    return;
                }
            }
            // Past the tier check the client only suppresses default handling; the swap itself
            // runs on the server.
            if (api.Side == EnumAppSide.Client) { handling = EnumHandHandling.PreventDefault; return; }

            // Nothing is replaced while any player has the inventory open.
            if (chestEntity.Inventory.openedByPlayerGUIds.Count > 0) { return; }

            BlockEntityLabeledChest labeledChestEntity = chestEntity as BlockEntityLabeledChest;
            Block newChest;

            int color = 0;
            string text = "";
            if (labeledChestEntity != null)
            {
                newChest = api.World.GetBlock(new AssetLocation("extrachests:labeledchest-east"));
                
                // Label colour and text are read by reflection from fields of those names before
                // the old block entity goes away.
                color = Traverse.Create(labeledChestEntity).Field("color").GetValue<int>();
                text = Traverse.Create(labeledChestEntity).Field("text").GetValue<string>();
                
            }
            else
            {
                newChest = api.World.GetBlock(new AssetLocation("extrachests:chest-east"));
                
            }

            if (newChest != null)
            {
                // Creative players keep the upgrade; everyone else spends one.
                if (byEntity is EntityPlayer && player.WorldData.CurrentGameMode == EnumGameMode.Creative){ }
                else { 
                    slot.TakeOut(1);
                    slot.MarkDirty();
                }

                // Angle, column count, reinforcement and the inventory reference are all captured
                // now, because the old block entity is replaced by the next SetBlock calls.
                float chestEntityMeshAng = chestEntity.MeshAngle;
                int chestEntityQColumns = chestEntity.quantityColumns;

                ModSystemBlockReinforcement modSys = api.ModLoader.GetModSystem<ModSystemBlockReinforcement>(true);
                BlockReinforcement reinforcement = null;
                if (modSys != null)
                {
                    reinforcement = modSys.GetReinforcment(blockSel.Position);
                }

                InventoryBase chestEntityInv = chestEntity.Inventory;
                chestEntityInv.ResolveBlocksOrItems();

                // Block id 0 clears the position first, then the new chest is placed with a stack
                // whose "type" attribute is this item's last code part, which sets the new chest's
                // type.
                api.World.BlockAccessor.SetBlock(0, blockSel.Position);
                ItemStack typeDefineStack = new ItemStack(this, 1);
                typeDefineStack.Attributes.SetString("type", LastCodePart(0));
                api.World.BlockAccessor.SetBlock(newChest.Id, blockSel.Position, typeDefineStack);
                BlockEntityGenericTypedContainer newEntity = api.World.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityGenericTypedContainer;

                if (newEntity != null)
                {
                    newEntity.MeshAngle = chestEntityMeshAng;

                    if (reinforcement != null)
                    {
                        if (reinforcement.Strength > 0)
                            modSys.StrengthenBlock(blockSel.Position, player, reinforcement.Strength);
                        if (reinforcement.Locked)
                            modSys.TryLock(blockSel.Position, player, reinforcement.LockedByItemCode);
                    }

                    BlockEntityLabeledChest labeledEntity = newEntity as BlockEntityLabeledChest;
                    // The label is restored only if the old chest had non-empty text.
                    if (labeledEntity != null && text != "")
                    {
                        Traverse.Create(labeledEntity).Field("color").SetValue(color);
                        Traverse.Create(labeledEntity).Field("text").SetValue(text);
                    }

                    int newi = 0;
                    int nVIndex = 0;
                    // The old rows are laid out inside the wider new rows. With 4 old and 6 new
                    // columns, extraCol is 2; old slots 0 to 3 land in new slots 0 to 3, new slots
                    // 4 and 5 are skipped, and old slot 4 lands in new slot 6.
                    int extraCol = newEntity.quantityColumns - chestEntityQColumns;
                    int colSize = newEntity.quantityColumns;
                    bool stopped = false;
                    if (extraCol > 0)
                    {
                        for (int i = 0; i < chestEntityInv.Count; i++)
                        {
                            newi++;
                            if (extraCol > 0) {
                                // newi is the 1-based position within the new row. In the trailing
                                // extra columns the new slot is skipped and i is stepped back, so
                                // the same old slot is tried at the next position. When newi
                                // reaches colSize it resets to 0 to start the next row.
                                if (newi > colSize - extraCol) {
                                    if (!(newi < colSize))
                                        newi = 0;
                                    nVIndex += 1;
                                    i -= 1;
                                    continue;
                                }
                            }
                            // Running past the end of the new inventory sets stopped and falls
                            // through to the straight copy below.
                            if (nVIndex > newEntity.Inventory.Count - 1)
                            {
                                stopped = true;
                                break;
                            }
                            if (chestEntityInv[i].Itemstack != null)
                            {
                                newEntity.Inventory[nVIndex].Itemstack = chestEntityInv[i].Itemstack.Clone();
                            }
                            nVIndex += 1;
                        }
                    }
                    // With no extra columns, or after overflow, items are copied index for index
                    // from slot 0. The non-short-circuit | evaluates both operands, and either one
                    // being true triggers the copy.
                    if (!(extraCol > 0) | stopped)
                    {
                        nVIndex = 0;
                        for (int i = 0; i < chestEntityInv.Count; i++)
                        {
                            if (chestEntityInv[i].Itemstack != null)
                            {
                                newEntity.Inventory[nVIndex].Itemstack = chestEntityInv[i].Itemstack.Clone();
                            }
                            nVIndex += 1;
                        }
                    }
                    // Marking dirty pushes the restored angle, label and contents to clients
                    // before the reinforce sound plays within a range of 16.
                    newEntity.MarkDirty();
                    api.World.PlaySoundAt(new AssetLocation("game:sounds/tool/reinforce"), byEntity, null, true, 16, 1f);
                }
            }


        }
    }
}
