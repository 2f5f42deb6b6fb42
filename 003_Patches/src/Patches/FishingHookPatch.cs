/*
 * A server-side fishing hook entity waits in fluid for a bite, is reeled back toward its caster
 * and hands out a catch. Each tick, OnGameTick despawns the hook when its caster or bait is gone
 * and runs WaterLogic while the hook floats unretrieved. Once beingRetrieved is true, it flies the
 * hook to the player and either spawns loot, summons a leviathan head or drags a nearby entity
 * along. Loot comes from GenerateTypes weights, which combine bait, fishing power, depth and
 * climate, and are fed to a FishingMod pool chosen by the fluid block. ReturnBait decides whether
 * the bait comes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.ServerMods;
using Vintagestory.GameContent;


public class EntityFishingHook : Entity
{
    public EntityPlayer castedBy;
    public ItemStack bait;
    private int retrievalTicks = 0; // Used to check if the hook has been sitting in the water for a while
    public bool beingRetrieved = false; // Used to check when the player pulls the hook back in

    Random rand = new Random();

    public string waterColor = "blue";
    /// <summary>
    /// When negative, the next WaterLogic call draws a new random wait of 300 to 899 ticks.
    /// </summary>
    private int ticksToBite = -1; // The amount of ticks left till it bites
    private int ticksToRetrieve = 0; // This should start counting down when ticksToBite < 0
    private bool biting = false; // Useful when deciding if the player got something or not at the end
    public int polePower;
    public double reelSpeed;
    public ICoreServerAPI sapi;
    public IServerNetworkChannel serverChannel;

    private bool rewardsSpawned = false; // This should stop it from spawning more than one
    private Entity rewardStack;
    /// <summary>
    /// Cleared when nothing was caught or a lure summoned no worm, so ReturnBait hands the bait
    /// back.
    /// </summary>
    private bool consumeBait = true;
    int fluidBlocks;
    public SimpleParticleProperties waterParticles = new SimpleParticleProperties(
                4, 8,
                ColorUtil.ColorFromRgba(170,150,50,70),
                new Vec3d(),
                new Vec3d(),
                new Vec3f(-0.5f, 10.0f, -0.5f),
                new Vec3f(0.5f, 5.0f, 0.5f),
                .2f,
                2.5f,
                .5f,
                .75f,
                EnumParticleModel.Cube
                 );


    public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
    {
        base.Initialize(properties, api, InChunkIndex3d);
        if (api.World.Side == EnumAppSide.Server)
        {
            sapi = api as ICoreServerAPI;
            serverChannel = sapi.Network.GetChannel("fishingchannel");
        }

    }

    public override void OnGameTick(float dt)
    {
        base.OnGameTick(dt);

        if (World.Side == EnumAppSide.Server)
        {
            // Any of these ends the hook at once, with the bait returned: no caster, a dead
            // caster, a caster more than 50 blocks away, no bait, or a ClientId of 0.
            if (castedBy == null || !castedBy.Alive || castedBy.ServerPos.DistanceTo(ServerPos) > 50 || bait == null || castedBy.Player.ClientId == 0)
            {
                ReturnBait();
                Die(EnumDespawnReason.Death);
                return;
            }

            

            if (beingRetrieved == false && Swimming)
            {
                WaterLogic();
            }

            if (beingRetrieved)
            {
                retrievalTicks++;

                if (retrievalTicks > 100) // Five seconds, good enough
                {
                    ReturnBait();
                    Die(EnumDespawnReason.Death);
                    return;
                }

                // The catch is decided once, on the first retrieval tick. A bite gives loot, or
                // possibly a worm for a lure in survival mode; reeling without a bite may hook an
                // entity instead.
                if (rewardsSpawned == false && biting)
                {
                    if (Code.Path.Contains("jonaslure") && castedBy.Player.WorldData.CurrentGameMode == EnumGameMode.Survival)
                    {
                        // Spawn Lavaworm
                        if (CalculateFishingPower() > 100 && ModConfig.Loaded.anomalies)
                        {
                            SpawnWorm();
                        }
                        else
                        {
                            consumeBait = false;
                        }
                        rewardsSpawned = true;
                        
                    }
                    else
                    {
                        SpawnRewards(castedBy, sapi.World.BlockAccessor.GetBlock(ServerPos.AsBlockPos).Code.ToString());
                    }

                } else if (rewardsSpawned == false && !biting && ModConfig.Loaded.fishingEntities)
                {
                    // Takes the closest entity within 2 blocks horizontally and vertically, then
                    // drops it again if it is another hook or the caster.
                    rewardStack = sapi.World.GetNearestEntity(ServerPos.XYZ, 2, 2, e => e != this);

                    if (rewardStack?.Code.FirstCodePart() == "fishinghook" || rewardStack == castedBy)
                    {
                        rewardStack = null;
                    }

                    rewardsSpawned = true;
                    consumeBait = false;

                }

                // The caught entity is moved onto the hook every tick, so it travels with it.
                if (rewardStack != null)
                {
                    rewardStack.ServerPos.SetPos(ServerPos);
                }
                
                // Normalizing and then scaling the offset makes the hook's speed equal reelSpeed
                // whatever the distance. The added 2 on Y aims it above the player.
                Vec3d direction = castedBy.ServerPos.XYZ - ServerPos.XYZ;
                //Rise up
                direction.Y += 2;

                direction.Normalize();

                direction *= reelSpeed;

                ServerPos.Motion.Set(direction.X, direction.Y, direction.Z);
                SetCollisionBox(0, 0); // So you don't get stuck

                // Arriving within one block of the point two blocks above the caster ends
                // retrieval.
                if (ServerPos.DistanceTo(castedBy.ServerPos.Copy().Add(0, 2, 0)) < 1)
                {
                    // Drop it if it's still in the player's face
                    if (rewardStack != null) rewardStack.ServerPos.SetPos(castedBy.ServerPos);
                    ReturnBait();
                    Die(EnumDespawnReason.Death);
                }
                
            }


        }

    }

    public void SpawnWorm()
    {
        EntityProperties type = sapi.World.GetEntityType(new AssetLocation("fishing:leviathanhead"));
        EntityLeviathanHead entity = (EntityLeviathanHead)sapi.ClassRegistry.CreateEntity(type);
        // The head appears 30 blocks below the hook.
        entity.ServerPos.SetPos(ServerPos.XYZ.Add(0, -30, 0));
        entity.ServerPos.SetFrom(entity.ServerPos);
        entity.World = World;
        World.SpawnEntity(entity);
    }

    public void WaterLogic()
    {
        //  Find a random tick
        if (ticksToBite < 0)
        {
            ticksToBite = rand.Next(300, 900);
        }

        ticksToBite--;

        // When the countdown drops below zero, a 120-tick bite window opens. The next call already
        // draws a fresh countdown, because ticksToBite is negative again.
        if (ticksToBite < 0)
        {
            // We've bitten
            ticksToRetrieve = 120;

            // Picks one of two particle colours: a block whose code contains water counts as blue,
            // anything else as red.
            waterColor = sapi.World.BlockAccessor.GetBlock(ServerPos.AsBlockPos).Code.ToString().Contains("water") ? "blue" : "red";
        }

        if (ticksToRetrieve > 0)
        {
            // Within the 120-tick window the hook sinks 0.4 at ticks 120, 90, 60 and 30, giving
            // four splashes per bite.
            if (ticksToRetrieve % 30 == 0)
            {
                // We sink the line every few ticks
                ServerPos.Y -= .40;
                Api.World.PlaySoundAt(new AssetLocation("fishing:sounds/splash"), ServerPos.X, ServerPos.Y, ServerPos.Z, null, true);

                SpawnParticles(waterColor == "blue" ? ColorUtil.ColorFromRgba(170, 150, 50, 70) : ColorUtil.ColorFromRgba(0, 130, 255, 70));
            }

            ticksToRetrieve--;
            // biting stays true only while the window is open, so retrieval must start within
            // those 120 ticks to land a loot catch.
            biting = true;
        }
        else
        {
            biting = false;
        }
    }

    public void SpawnRewards(Entity byEntity, string waterType)
    {
        LootObject loot = GenerateRewards(waterType);

        AssetLocation code = new AssetLocation(loot.Name);

        ItemStack reward = null;
        // Items are tried before blocks. The spawned item entity is kept in rewardStack so the
        // retrieval loop drags it along.
        if (byEntity.World.GetItem(code) != null)
        {
            reward = new ItemStack(byEntity.World.GetItem(code), 1);
        }
        else
        {
            reward = new ItemStack(byEntity.World.GetBlock(code), 1);
        }

        if (loot.Variant != null)
        {
            reward.Attributes.SetString("type", loot.Variant);
        }

        rewardStack = byEntity.World.SpawnItemEntity(reward, new Vec3d(ServerPos.X, ServerPos.Y, ServerPos.Z));
        

        rewardsSpawned = true;

    }

    public LootObject GenerateRewards(string waterType)
    {
        FishingMod fishMod = Api.ModLoader.GetModSystem<FishingMod>();

        Dictionary<string, double> type = GenerateTypes(sapi.World, ServerPos.XYZ, CalculateFishingPower());

        // Pools are chosen by substring of the block code in this order, and anything else falls
        // back to regular water.
        if (waterType.Contains("salt"))
        {
            return fishMod.saltWaterPool.SelectRandomItem(type);
        }
        if (waterType.Contains("boiling"))
        {
            return fishMod.boilingWaterPool.SelectRandomItem(type);
        }
        if (waterType.Contains("lava"))
        {
            return fishMod.lavaPool.SelectRandomItem(type);
        }
        else  {
            return fishMod.regularWaterPool.SelectRandomItem(type);
        }

    }

    public override bool ApplyGravity
    {
        get
        {
            return !beingRetrieved;
        }
    }

    public override float MaterialDensity
    {
        get
        {
            return 800;
        }
    }

    public override double SwimmingOffsetY
    {
        get { return .45; }
    }

    public override bool CanCollect(Entity byEntity)
    {
        return false;
    }

    public override bool ShouldReceiveDamage(DamageSource damageSource, float damage)
    {
        return false;
    }




    #region Rewards calculation

    public Dictionary<string, double> GenerateTypes(IWorldAccessor world, Vec3d pos, int fishingPower)
    {
        Dictionary<string, double> typeMultiplier = new Dictionary<string, double>();

        // These two keys always end up present, defaulting to 0 when the bait did not set them.
        string[] types = { "cannibal", "carnivore" };


        // Bait modifiers
        string baitCode = bait.Collectible.Code.ToString();
        switch (baitCode)
        {
            case "fishing:bait-net":
                AddMultiplier(typeMultiplier, "inanimate", 5);
                break;
            case "fishing:catch-mackerel-fresh":
                AddMultiplier(typeMultiplier, "cannibal", 1);
                AddMultiplier(typeMultiplier, "carnivore", 1);
                AddMultiplier(typeMultiplier, "mackerel", 0);
                break;
            case "fishing:bait-chum":
                AddMultiplier(typeMultiplier, "carnivore", 5);
                break;
        }


        for (int i = 0; i < types.Length; ++i)
        {
            if (!typeMultiplier.ContainsKey(types[i]))
            {
                typeMultiplier.Add(types[i], 0);
            }
        }



        // fishingPower / 50 is integer division. Power 120 gives 2: junk 0, rare 2, legendary 1.
        // Power 30 gives junk 1 and no rare or legendary. Power -200 gives junk 5.
        typeMultiplier.Add("junk", Math.Max(1 - (fishingPower / 50), 0));
        typeMultiplier.Add("rare", Math.Max(fishingPower / 50, 0));
        typeMultiplier.Add("legendary", Math.Max((fishingPower / 50) - 1, 0));

        // Cave weight falls linearly with height. With a sea level of 110 the divisor is 90, so Y
        // 45 gives 0.5 and Y 90 or above gives 0.
        typeMultiplier.Add("cave", Math.Max(1 - (pos.Y / (world.SeaLevel - 20)), 0));

        // Climate is sampled at sea level above the hook's column, so depth does not affect
        // temperature or rainfall.
        ClimateCondition climate = world.BlockAccessor.GetClimateAt(new BlockPos((int)pos.X, world.SeaLevel, (int)pos.Z));

        float temperature = climate.Temperature;
        float rainfall = climate.WorldgenRainfall;

        typeMultiplier.Add("cold", temperature < -5 ? 1 : 0);
        typeMultiplier.Add("hot", temperature > 30 ? 1 : 0);
        typeMultiplier.Add("desert", rainfall < 0.2f ? 1 : 0);
        typeMultiplier.Add("jungle", rainfall > 0.7f ? 1 : 0);


        return typeMultiplier;
    }

    public void AddMultiplier(Dictionary<string, double> typeMultiplier, string type, double multiplier)
    {
        // An existing weight is multiplied by the new one; a missing key simply takes the given
        // value.
        if (typeMultiplier.ContainsKey(type))
        {
            double oldValue = multiplier * typeMultiplier.Get(type);
            typeMultiplier.Remove(type);
            typeMultiplier.Add(type, oldValue);
        } else
        {
            typeMultiplier.Add(type, multiplier);
        }
    }


    #endregion
    #region Misc

    public void ReturnBait()
    {
        // Just putting it back into the inventory/spawning it in

        if (bait == null || castedBy == null) return;

        // The bait is lost only when a catch was made, consumption is on and the roll is at or
        // below breakChance. With breakChance 0.25, a roll of 0.2 loses it and 0.6 returns it; a
        // missing breakChance counts as 0.
        if (rand.NextDouble() > bait.Collectible.Attributes["breakChance"].AsDouble(0) || !rewardsSpawned || !consumeBait)
        {
            if (!castedBy.TryGiveItemStack(bait))
            {
                castedBy.World.SpawnItemEntity(bait, castedBy.ServerPos.XYZ);

            }
        }
            

        
    }

    public int CalculateFishingPower()
    {
        // Simulate sonar and go through surrounding blocks to count the number of fluid blocks
        // XZ 20, Y down 10

        fluidBlocks = 0;

        // Scans a box reaching 10 blocks out in X and Z, from hook level down to 10 blocks below.
        sapi.World.BlockAccessor.SearchFluidBlocks(ServerPos.AsBlockPos.AddCopy(-10, 0, -10), ServerPos.AsBlockPos.AddCopy(10, -10, 10), OnBlock);

        // Under 500 water blocks the shortfall is subtracted: 300 water, pole 50 and bait 20 give
        // -130. From 500 up, every 80 blocks add one: 800 gives 10 + 50 + 20 = 80.
        if (fluidBlocks < 500)
        {
            return fluidBlocks + polePower + bait.Collectible.Attributes["baitPower"].AsInt(0) - 500;
        } else
        {
            return (fluidBlocks / 80) + polePower + bait.Collectible.Attributes["baitPower"].AsInt(0); 
        }

        
    }

    public bool OnBlock(Block forblock, BlockPos atpos)
    {
        if (forblock.FirstCodePart().Contains("water"))
        {
            fluidBlocks += 1;
        }

        return true;
    }


    public void SpawnParticles(int color)
    {
        waterParticles.Color = color;
        // Particles spawn over a 1 by 1 area centred on the hook's X and Z at its height.
        waterParticles.MinPos = Pos.XYZ.AddCopy(-.5, 0, -.5);
        waterParticles.AddPos.Set(1, 0, 1);

        World.SpawnParticles(waterParticles);
    }


    #endregion
}
