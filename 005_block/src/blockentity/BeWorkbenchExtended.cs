/*
 * Runs a crafting loop that copies a chiseled block while at least one player holds interact on
 * the bench. Crafting players are kept as a map from UID to last-seen time. SetPlayerCrafting
 * refreshes an entry, and entries are pruned after about one second without a refresh. On the
 * server, progress advances every 100 ms only while that map is non-empty and FindMatchingRecipe
 * has enabled the copy. Any slot change rechecks the recipe and restarts progress. Progress, flags
 * and crafting players (as client ids) sync through tree attributes, while packets 1000 and 1001
 * open and close the client dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using workbenchexpansion.src.Gui;
using workbenchexpansion.src.inventory;
using workbenchexpansion.src.block;

namespace workbenchexpansion.src.blockentity
{
    internal class BeWorkbenchExtended : BlockEntityOpenableContainer
    {
        /// <summary>
        /// Seconds of progress toward MaxCraftingTime. It is reset to zero after each craft and on
        /// every slot change.
        /// </summary>
        public float inputCraftTime = 0f;
        /// <summary>
        /// Progress value seen on the previous 500 ms tick, used to detect that progress moved.
        /// </summary>
        public float prevInputCraftTime;

        private float craftSpeed = 1f;
        private Dictionary<string, long> craftingPlayers = new Dictionary<string, long>();

        /// <summary>
        /// Set by FindMatchingRecipe on the server. The client receives it through tree attributes.
        /// </summary>
        public bool copyChiseledBlock;
        protected InventoryWorkbenchExtended inventory;
        public Block OwnBlock { get; private set; }

        public bool IsLeftPart()
        {
            return this.OwnBlock.Variant["part"] == "left";
        }

        /// <summary>
        /// Effective speed is the recipe speed while anyone is crafting and zero otherwise, which
        /// halts progress in Every100ms.
        /// </summary>
        public float CraftSpeed => playersGrinding.Count > 0 ? craftSpeed : 0;

        public virtual string DialogTitle => Lang.Get(WorkbenchExpansionMod.MOD_ID + ":dialog-extended-workbench-title");

        protected ILoadedSound ambientSound;
        protected GuiDialogBlockEntityWorkbenchExtended clientDialog;


        /// <summary>
        /// Maps each player UID to the world time, in milliseconds, of that player's latest
        /// crafting refresh.
        /// </summary>
        private Dictionary<string, long> playersGrinding = new Dictionary<string, long>();


        public BeWorkbenchExtended() : base()
        {
            // The inventory is created here so FromTreeAttributes can fill it while Api may still
            // be null. Its position and id are set in Initialize.
            inventory = new InventoryWorkbenchExtended(null, null);
            inventory.SlotModified += OnSlotModified;
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            OwnBlock = api.World.BlockAccessor.GetBlock(Pos);
            inventory.pos = Pos;

            // The inventory id includes the block position, so each bench gets its own id.
            inventory.LateInitialize("extended-workbench-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);

            // A saved chiseled input needs its copy requirements rebuilt after load. Only the
            // server decides whether the recipe is active.
            if (inventory.HasChiseledBlockOnInputZero)
            {
                inventory.UpdateChisselCopyRequirements();

                if (api.Side == EnumAppSide.Server)
                {
                    FindMatchingRecipe();
                }
            }

            // The 100 ms tick advances crafting, and the 500 ms tick syncs progress and prunes
            // idle players.
            RegisterGameTickListener(Every100ms, 100);
            RegisterGameTickListener(Every500ms, 500);


            if (ambientSound == null && api.Side == EnumAppSide.Client)
            {
                // A looping sound centred on the block is loaded once per client instance and is
                // started only while copying.
                ambientSound = ((IClientWorldAccessor)api.World).LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("workbenchexpansion:sounds/chiselsound.ogg"),
                    ShouldLoop = true,
                    Position = Pos.ToVec3f().Add(0.5f, 0.25f, 0.5f),
                    DisposeOnFinish = false,
                    Volume = 0.75f
                });
            }
        }

        public void SetPlayerCrafting(IPlayer player, bool playerCrafting)
        {
            if (playerCrafting)
            {
                // Each call overwrites the timestamp, so repeated step callbacks keep the player
                // from being pruned.
                playersGrinding[player.PlayerUID] = Api.World.ElapsedMilliseconds;
            } else
            {
                playersGrinding.Remove(player.PlayerUID);
            }
            UpdateCraftingState();
        }

        private void UpdateCraftingState()
        {
            if (Api?.World == null) return;
            bool playerCrafting = playersGrinding.Count > 0;

            // Acts only on transitions between idle and crafting. prevCraftState holds the last
            // observed state.
            if (playerCrafting != prevCraftState)
            {
                // Sound plays only when someone is crafting and a copy is possible. Any other
                // transition stops it.
                if (playerCrafting && copyChiseledBlock)
                {
                    ambientSound?.Start();
                }
                else
                {
                    ambientSound?.Stop();
                }

                if (Api.Side == EnumAppSide.Server)
                {
                    // The server marks itself dirty so clients receive the new crafting player
                    // list.
                    MarkDirty();
                }
            }

            prevCraftState = playerCrafting;            
        }
        private bool prevCraftState;
        
       

        private void Every500ms(float dt)
        {

            // Syncs only if crafting is running or progress moved since the last tick, and only
            // when some slot holds an item with grinding properties.
            if (Api.Side == EnumAppSide.Server && (CraftSpeed > 0 || prevInputCraftTime != inputCraftTime))
            {
                foreach (var slot in inventory.Slots)
                {
                    if (slot.Itemstack?.Collectible.GrindingProps != null)
                    {
                        MarkDirty();
                        break;
                    }
                }
            }

            prevInputCraftTime = inputCraftTime;

            
            // Drops a player whose last refresh is more than 1000 ms old. The break ends
            // enumeration right after the removal because the dictionary cannot change while it is
            // being iterated, so at most one player is pruned per tick.
            foreach (var val in playersGrinding)
            {
                var now = Api.World.ElapsedMilliseconds;
                if (now - val.Value > 1000)
                {
                    playersGrinding.Remove(val.Key);
                    break;
                }

            }
        }


        private void Every100ms(float dt)
        {

            // Progress advances on the server only. Clients get inputCraftTime through tree
            // attributes.
            if (Api.Side == EnumAppSide.Client) return;
            float speed = CraftSpeed;
            

            if (copyChiseledBlock && speed > 0)
            {
                // Example: speed 1 and dt 0.1 add 0.1 per tick, so about 40 ticks (4 seconds)
                // reach the MaxCraftingTime of 4.
                inputCraftTime+= dt * speed;

                if (inputCraftTime >= MaxCraftingTime()) {
                    CraftRecipe();
                    ResetCraftTime();
                }
                MarkDirty();
            }
            
        }

        private void CraftCopyChiseledBlock()
        {
            // One copy of the input-zero stack goes to the output. Materials are charged to the
            // first crafting player, and that map is non-empty here because crafting runs only
            // while speed is above zero.
            ItemStack stack = inventory[0].Itemstack.Clone();
            stack.StackSize = 1;
            inventory.FillOutput(stack, Pos);
            inventory.ConsumeMaterialsCopyChiselBlock(1, 20, Api.World.PlayerByUid(playersGrinding.Keys.First()));
        }


        private void CraftRecipe()
        {
            if (copyChiseledBlock)
            {
                CraftCopyChiseledBlock();
            }

            Api?.World?.Logger.VerboseDebug("Crafting finished");

        }

        public override void CreateBehaviors(Block block, IWorldAccessor worldForResolve)
        {
            base.CreateBehaviors(block, worldForResolve);

        }

        private void ResetCraftTime()
        {
            inputCraftTime = 0f;
        }


        private void OnSlotModified(int slotId)
        {
            // The client refreshes the open dialog's progress, and the server rechecks the recipe
            // for the new contents.
            if (Api is ICoreClientAPI)
            {
                clientDialog?.Update(inputCraftTime, MaxCraftingTime());
            }
            else
            {
                if (Api is ICoreServerAPI)
                {
                    FindMatchingRecipe();
                }
            }

            if (slotId == 0 && inventory.HasChiseledBlockOnInputZero)
            {
                inventory.UpdateChisselCopyRequirements();
            }

            // Any slot change restarts progress from zero.
            ResetCraftTime();
            MarkDirty();
        }

        private void FindMatchingRecipe()
        {
            // The copy starts disabled. It is enabled only when input zero holds a chiseled block,
            // input one holds a chisel tool and copy materials are present.
            copyChiseledBlock = false;
            craftSpeed = 0f;

            if (inventory.HasChiseledBlockOnInputZero && inventory.HasChiselToolOnInputOne && inventory.HasCopyMaterials())
            {
                copyChiseledBlock = true;
                craftSpeed = 1f;
            }
        }




        public override InventoryBase Inventory => inventory;

        public override string InventoryClassName => "extended-workbench";

        public virtual float MaxCraftingTime()
        {
            // Seconds of effective crafting needed for each copy.
            return 4f;
        }

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {

            // The right part redirects to the block entity one step to its left, relative to the
            // facing read from the last code part.
            if (Api.World is IServerWorldAccessor && !IsLeftPart())
            {
                BlockFacing horizontally = BlockFacing.FromCode(Api.World.BlockAccessor.GetBlock(blockSel.Position).LastCodePart(0));
                BlockSelection blockSelClone = blockSel.Clone();
                blockSelClone.Position = SharedLibrary.BlockPosCalculator.GetLeftToRightPositionHorizontal(-1, 0, horizontally, blockSel.Position);
                BeWorkbenchExtended blockEntity = Api.World.BlockAccessor.GetBlockEntity(blockSelClone.Position) as BeWorkbenchExtended;
                return blockEntity.OnPlayerRightClick(byPlayer, blockSelClone);
            }

            if (Api.World is IServerWorldAccessor)
            {
                ((ICoreServerAPI)Api).Network.SendBlockEntityPacket((IServerPlayer)byPlayer, Pos.X, Pos.Y, Pos.Z, 1000, null);
                byPlayer.InventoryManager.OpenInventory(inventory);
                MarkDirty();
            }
            return true;
        }

        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            if (packetid == 1000)
            {
                
                // A new dialog opens only if none is open. Closing it clears the field so a later
                // packet can open another.
                if (clientDialog == null || !clientDialog.IsOpened())
                {
                    SyncedTreeAttribute treeAttr = new SyncedTreeAttribute();

                    clientDialog = new GuiDialogBlockEntityWorkbenchExtended(DialogTitle, base.Inventory, Pos, treeAttr, Api as ICoreClientAPI);
                    clientDialog.TryOpen();
                    clientDialog.OnClosed += () => clientDialog = null;
                    clientDialog.Update(inputCraftTime, MaxCraftingTime());
                }                
            }

            // Packet 1001 closes the bench inventory on the client.
            if (packetid == 1001)
            {
                IClientWorldAccessor clientWorld = (IClientWorldAccessor)Api.World;
                clientWorld.Player.InventoryManager.CloseInventory(base.Inventory);
            }
        }

        public override void OnReceivedClientPacket(IPlayer player, int packetid, byte[] data)
        {            
            // Ids below 1000 are inventory packets. The chunk is marked modified so the inventory
            // change is saved.
            if (packetid < 1000)
            {
                Inventory.InvNetworkUtil.HandleClientPacket(player, packetid, data);
                Api.World.BlockAccessor.GetChunkAtBlockPos(Pos.X, Pos.Y, Pos.Z).MarkModified();                
                return;
            }
            // Packet 1001 from a client closes that player's inventory on the server.
            if (packetid == 1001 && player.InventoryManager != null)
            {
                player.InventoryManager.CloseInventory(base.Inventory);
            }
        }

        private void SetDialogValues(ITreeAttribute dialogTree)
        {
            dialogTree.SetString("outputText", inventory.GetOutputText());
            dialogTree.SetInt("isChisselCopy", inventory.HasChiseledBlockOnInputZero ? 1 : 0);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);


            Inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            inventory.migrateOldSlots();
            this.inputCraftTime = tree.GetFloat("inputCraftTime");

            // Resolving loaded stacks against the world needs Api, so this step waits until the
            // entity is initialized.
            if (Api != null)
            {
                Inventory.AfterBlocksLoaded(Api.World);
            }

            // Flags and the crafting player list are applied only on the client. The server keeps
            // its own values.
            if (Api?.Side == EnumAppSide.Client)
            {
                craftSpeed = tree.GetFloat("craftSpeed");



                copyChiseledBlock = tree.GetBool("copyChiseledBlock");

                if (clientDialog != null)
                {
                    SetDialogValues(clientDialog.Attributes);
                    clientDialog.Update(inputCraftTime, MaxCraftingTime());
                }

                // Reconciles local players with the server's client ids. Example: local {A id 1, B
                // id 2} and server [2, 3] removes A, keeps B, and adds the player with id 3 at the
                // current time.
                List<int> clientIds = new List<int>((tree["clientIdsGrinding"] as IntArrayAttribute).value);
                string[] keys = playersGrinding.Keys.ToArray();
                foreach (string key in keys)
                {

                    IPlayer player = Api.World.PlayerByUid(key);
                    if (player == null || !clientIds.Contains(player.ClientId))
                    {
                        playersGrinding.Remove(key);
                    }
                    else
                    {
                        clientIds.Remove(player.ClientId);
                    }
                }

                for (int i = 0; i < clientIds.Count; i++)
                {
                    IPlayer player = worldForResolving.AllPlayers.FirstOrDefault(p => p.ClientId == clientIds[i]);
                    if (player != null) playersGrinding.Add(player.PlayerUID, worldForResolving.ElapsedMilliseconds);
                }

                UpdateCraftingState();
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            ITreeAttribute invtree = new TreeAttribute();
            Inventory.ToTreeAttributes(invtree);
            tree["inventory"] = invtree;
            tree.SetFloat("inputCraftTime", inputCraftTime);

            // Only the server writes the recipe flags, since it alone computes them.
            if (Api.Side == EnumAppSide.Server)
            {
                tree.SetFloat("craftSpeed", 1);
                tree.SetBool("copyChiseledBlock", this.copyChiseledBlock);
            }

            // Crafting players are sent as client ids. Players that can no longer be found are
            // skipped.
            List<int> clientIds = new List<int>();
            foreach (KeyValuePair<string, long> val in playersGrinding)
            {
                IPlayer player = Api.World.PlayerByUid(val.Key);
                if (player == null) continue;
                clientIds.Add(player.ClientId);
            }
            tree["clientIdsGrinding"] = new IntArrayAttribute(clientIds.ToArray());
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();            
            // The sound and dialog exist only on the client, and both are released when the block
            // is removed.
            if (ambientSound != null)
            {
                ambientSound.Stop();
                ambientSound.Dispose();
            }

            if (clientDialog != null) 
            {
                clientDialog.TryClose();
                clientDialog?.Dispose();
                clientDialog = null;
            }
            
        }

        public override void OnBlockBroken(IPlayer byPlayer)
        {
            base.OnBlockBroken(byPlayer);
        }
    }
}
