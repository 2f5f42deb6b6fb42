/*
 * Casting and reeling for the fishing pole, acting only on the server. If the player already has a
 * live hook in FishingMod.Hooks, using the pole marks it for retrieval. Otherwise, with bait in
 * the off hand, it spawns a hook that carries one bait and the pole's power and reel speed, and
 * records that hook in the map.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

public class ItemFishingPole : Item
{
    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        // PreventDefault is set before the side check, so the client also skips the default held
        // action.
        handling = EnumHandHandling.PreventDefault;
        if (api.Side != EnumAppSide.Server) return;

        FishingMod mod = api.ModLoader.GetModSystem<FishingMod>();
        EntityPlayer player = (EntityPlayer)byEntity;
        ItemSlot baitSlot = player.Player.InventoryManager.OffhandHotbarSlot;

        if (mod.Hooks.TryGetValue(player.EntityId, out long hookId) && api.World.GetEntityById(hookId) is EntityFishingHook hook && hook.Alive)
        {
            hook.beingRetrieved = true;
            return;
        }
        if (baitSlot.Empty) return;

        EntityFishingHook newHook = (EntityFishingHook)api.ClassRegistry.CreateEntity(api.World.GetEntityType(new AssetLocation(Attributes["hook"].AsString())));
        newHook.castedBy = player;
        newHook.bait = baitSlot.TakeOut(1);
        baitSlot.MarkDirty();
        newHook.polePower = Attributes["polePower"].AsInt();
        newHook.reelSpeed = Attributes["reelSpeed"].AsDouble();

        newHook.ServerPos.SetPos(player.ServerPos.XYZ.Add(0, 1.5, 0));
        // The hook starts 1.5 above the player and is thrown along the yaw: yaw 0 gives motion (0,
        // 0.1, 0.5).
        newHook.ServerPos.Motion.Set(Math.Sin(player.ServerPos.Yaw) * 0.5, 0.1, Math.Cos(player.ServerPos.Yaw) * 0.5);
        api.World.SpawnEntity(newHook);
        mod.Hooks[player.EntityId] = newHook.EntityId;
    }
}
