using System.IO;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

public class FishingTests
{
    // A player on a lake's shore, pole in hand, two baits in the off hand
    static (Game, Player) Lake(string liquid = "water", string pole = "basic", string bait = "bait-chum", string anomalies = "true")
    {
        var game = new Game();
        Directory.CreateDirectory(game.DataPath + "/ModConfig");
        // The config is written before Start so the anomalies setting is read from it.
        File.WriteAllText(game.DataPath + "/ModConfig/fishing.json", "{ \"anomalies\": " + anomalies + " }");
        var player = game.Start().JoinPlayer("angler", EnumGameMode.Survival, new Vec3d(0.5, 110, 0.5));
        // A 21 x 21, five-deep pool of the given liquid under and in front of the player, who
        // stands at y 110 just above it.
        for (int x = -10; x <= 10; x++) for (int z = -2; z <= 18; z++) for (int y = 105; y < 110; y++)
            game.ServerWorld.Accessor.SetBlock(game.ServerWorld.GetBlock(new AssetLocation(liquid)).Id, new BlockPos(x, y, z));
        player.Inventory.Inventories["hotbar"][0].Itemstack = game.Stack("fishing:fishingpole-" + pole);
        // Hotbar slot 10 is the off-hand slot that bait is taken from.
        player.Inventory.Inventories["hotbar"][10].Itemstack = game.Stack("fishing:" + bait, 2);
        return (game, player);
    }

    static EntityFishingHook Hook(Game g) => g.Entities.Values.OfType<EntityFishingHook>().SingleOrDefault();
    static EntityItem[] Items(Game g) => g.Entities.Values.OfType<EntityItem>().ToArray();
    static int Baits(Player p) => p.Inventory.Inventories["hotbar"].Sum(s => s.Itemstack?.Collectible.Code.Path.StartsWith("bait") == true ? s.StackSize : 0);

    static void Fish(Game g, Player p, bool bite = true)
    {
        // The first sound marks a bite; wait up to 1000 ticks for it, then reel in and allow 200
        // ticks for the hook to leave.
        for (int i = 0; bite && i < 1000 && g.ServerWorld.Sounds.Count == 0; i++) g.Tick();
        g.UseItem(p);
        for (int i = 0; i < 200 && Hook(g) != null; i++) g.Tick();
    }

    [Fact]
    public void CastBiteReelIn()
    {
        var (game, player) = Lake();
        var offhand = player.InventoryManager.OffhandHotbarSlot;
        var bait = offhand.TakeOut(2);
        // Without bait the cast does nothing.
        game.UseItem(player);
        Assert.Null(Hook(game));

        offhand.Itemstack = bait;
        game.UseItem(player);
        var hook = Hook(game);
        // One bait moves onto the hook and one stays in the off hand; 10 and 0.3 are the basic
        // pole's power and reel speed.
        Assert.Equal((player.Entity, "bait-chum", 1, 10, 0.3, 1), (hook.castedBy, hook.bait.Collectible.Code.Path, hook.bait.StackSize, hook.polePower, hook.reelSpeed, offhand.StackSize));

        Fish(game, player);
        Assert.False(hook.Alive);
        Assert.Equal("fishing:sounds/splash", game.ServerWorld.Sounds[0].Sound);
        Assert.NotEmpty(game.ServerWorld.Particles);
        // A catch is either a fish item or a loot crate.
        Assert.Matches("catch-p|lootcrate", Items(game).Single().Itemstack.Collectible.Code.Path);
        // A bitten catch uses up the hooked bait.
        Assert.Equal(1, Baits(player));
    }

    [Fact]
    public void LootCrate()
    {
        var (game, player) = Lake();
        player.InventoryManager.ActiveHotbarSlot.Itemstack = game.Stack("fishing:lootcrate-copper", 2);
        game.UseItem(player);
        // Opening one crate of two leaves one and drops three items of 1 to 3 each.
        Assert.Equal((1, 3), (player.InventoryManager.ActiveHotbarSlot.StackSize, Items(game).Length));
        Assert.All(Items(game), e => Assert.InRange(e.Itemstack.StackSize, 1, 3));
    }

    [Fact]
    public void FishingLine()
    {
        var (game, player) = Lake();
        game.UseItem(player);
        game.Tick(10);
        // The client mod tracks each caster's hook by entity id.
        Assert.Equal(Hook(game).EntityId, game.Client.Loader.GetModSystem<FishingMod>().Hooks[player.Entity.EntityId]);
        var render = game.Client.RenderApi;
        Assert.True(render.RenderedMeshes.Last().Data.IndicesCount > 0);

        // Switching away from the pole stops the line from being rebuilt, so no new meshes are
        // uploaded.
        player.InventoryManager.ActiveHotbarSlotNumber = 1;
        render.UploadedMeshes.Clear();
        game.Tick(10);
        Assert.Empty(render.UploadedMeshes);
    }

    [Fact]
    public void PoolWeighting()
    {
        var (game, _) = Lake();
        var pool = game.Server.Loader.GetModSystem<FishingMod>().regularWaterPool;
        // 300 draws per bait: net bait never yields pike, and chum yields more than fresh
        // mackerel.
        int Pikes(string bait) => Enumerable.Range(0, 300).Count(_ => pool.SelectRandomItem(new EntityFishingHook { bait = game.Stack("fishing:" + bait) }
            .GenerateTypes(game.ServerWorld, new Vec3d(0, 109, 0), 0)).Name.Contains("pike"));
        Assert.Equal(0, Pikes("bait-net"));
        Assert.True(Pikes("bait-chum") > Pikes("catch-mackerel-fresh"));
    }

    [Fact]
    public void LiquidPicksPoolNetComesBack()
    {
        foreach (var fish in new[] { "saltwater mackerel", "boilingwater crab", "lava salamander" })
        {
            // The liquid picks the pool, and net bait comes back, so both baits remain.
            var (game, player) = Lake(fish.Split()[0], bait: "bait-net");
            game.UseItem(player);
            Fish(game, player);
            Assert.Equal("catch-" + fish.Split()[1] + "-fresh", Items(game).Single().Itemstack.Collectible.Code.Path);
            Assert.Equal(2, Baits(player));
        }
    }

    [Fact]
    public void UnbittenPullsEntityHookEndsWithCaster()
    {
        var (game, player) = Lake();
        game.UseItem(player);
        game.Tick(40);
        // An item at the hook is pulled back by an unbitten reel to the shore where the player
        // stands (z 0.5).
        game.ServerWorld.SpawnItemEntity(game.Stack("fishing:catch-crab-fresh"), Hook(game).ServerPos.XYZ);
        Fish(game, player, false);
        Assert.InRange(Items(game).Single().ServerPos.Z, 0, 1);

        game.UseItem(player);
        // The caster's death removes the hook; neither unbitten cast costs bait.
        player.Entity.Die();
        game.Tick();
        Assert.Null(Hook(game));
        Assert.Equal(2, Baits(player));
    }

    [Fact]
    public void JonasLureNeedsAnomalies()
    {
        // With anomalies on, the Jonas lure pulls up a leviathan head instead of an item and uses
        // one bait; with them off it catches nothing and keeps both.
        foreach (var on in new[] { 1, 0 })
        {
            var (game, player) = Lake(pole: "jonaslure", anomalies: on == 1 ? "true" : "false");
            game.UseItem(player);
            Fish(game, player);
            Assert.Equal(on, game.Entities.Values.OfType<EntityLeviathanHead>().Count());
            Assert.Empty(Items(game));
            Assert.Equal(2 - on, Baits(player));
        }
    }
}
