/*
 * Opening a loot crate item consumes one crate. On the server it also drops three random rewards
 * at the opener's position, drawn from one of FishingMod's crate tables.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using System.Linq;

public class ItemLootCrate : Item
{
    FishingMod mod;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        mod = api.ModLoader.GetModSystem<FishingMod>();
    }

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        // PreventDefault stops the game's normal held-item interaction for the crate.
        handling = EnumHandHandling.PreventDefault;

        if (api.Side == EnumAppSide.Server)
        {
            string cratecode = slot.Itemstack.Collectible.Code.ToString();

            for (int i = 0; i < 3; ++i)
            {
                LootObject reward = null;

                // The tier comes from substrings of the crate's item code, checked in the order
                // normal, copper, tungsten.
                if (cratecode.Contains("normal"))
                {
                    reward = mod.normalCrate.SelectRandomItem();
                }
                else if (cratecode.Contains("copper"))
                {
                    reward = mod.copperCrate.SelectRandomItem();
                }
                else if (cratecode.Contains("tungsten"))
                {
                    reward = mod.tungstenCrate.SelectRandomItem();
                }


                AssetLocation code = new AssetLocation(reward.Name);

                ItemStack itemreward = null;
                // A reward name is looked up as an item first and as a block otherwise; a Variant
                // is stored under the type attribute.
                if (byEntity.World.GetItem(code) != null)
                {
                    itemreward = new ItemStack(byEntity.World.GetItem(code), 1);
                }
                else
                {
                    itemreward = new ItemStack(byEntity.World.GetBlock(code), 1);
                }

                if (reward.Variant != null)
                {
                    itemreward.Attributes.SetString("type", reward.Variant);
                }

                // Random.Next excludes its upper bound, so quantities run from minQuant to
                // maxQuant - 1.
                itemreward.StackSize = api.World.Rand.Next(reward.minQuant, reward.maxQuant);

                byEntity.World.SpawnItemEntity(itemreward, byEntity.ServerPos.XYZ);

            }
        }

        // The crate is taken out on both client and server, outside the side check.
        slot.TakeOut(1);
    }
}
