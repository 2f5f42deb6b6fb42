using System;
using System.IO;
using System.Linq;
using Achievements;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

public class AchievementsTests
{
    /// <summary>
    /// A game passed in is started here, so tests can set its asset path or config files first; the
    /// first player is always "bo", which the chat assertions expect.
    /// </summary>
    static (Game, Player) Start(Game game = null) { game = (game ?? new Game()).Start(); return (game, game.JoinPlayer("bo")); }
    static bool Got(string id, Player p) => AchievementsApi.IsAchievementUnlockedForPlayer(id, p.Entity);
    static void Unlock(Player p, params string[] ids) { foreach (var id in ids) AchievementsApi.UnlockAchievementForPlayer(id, p.Entity); }
    /// <summary>
    /// Block entities go in a row along x at y 111, z 0; give each one its own x.
    /// </summary>
    static T Spawn<T>(Game game, string cls, int x) where T : BlockEntity
    {
        game.ServerWorld.Accessor.SpawnBlockEntity(cls, new BlockPos(x, 111, 0));
        return (T)game.ServerWorld.Accessor.GetBlockEntity(new BlockPos(x, 111, 0));
    }

    [Fact]
    public void KnappingUnlocksFirstFlintAnnouncedToAll()
    {
        var (game, p) = Start();
        var other = game.JoinPlayer("al");
        var (pos, world) = (new BlockPos(1, 110, 1), game.ServerWorld);
        world.Accessor.SetBlock(world.GetBlock(new AssetLocation("knappingsurface")).Id, pos);
        var surface = (BlockEntityKnappingSurface)world.Accessor.GetBlockEntity(pos);
        // Two uses finish the selected recipe, after which the surface block is gone (id 0).
        surface.SetSelectedRecipeId(0, 2);
        surface.OnUseOver(p);
        surface.OnUseOver(p);
        Assert.Equal(0, world.Accessor.GetBlockId(pos));
        Assert.True(Got("firstflint", p));
        // With the default config the unlock is announced to every player, not only to the one who
        // earned it.
        Assert.Equal("bo got the achievement [Stone Age]!", Assert.Single(other.Messages));
    }

    [Fact]
    public void JsonAchievementsUnlockByTheirCriteria()
    {
        var (game, p) = Start(new Game(Path.Combine(AppContext.BaseDirectory, "data/assets")));
        // The test assets hold an achievement with no criteria; it is logged as an error and never
        // registered.
        Assert.Contains(game.Server.Log.Lines, l => l.Contains("Error") && l.Contains("nocriteria"));
        Assert.Null(Achievements.Achievements.GetAchievementFromID("nocriteria"));
        p.Inventory.ActiveHotbarSlot.Itemstack = game.Stack("soil-low-none");
        var pos = new BlockPos(2, 110, 2);
        game.PlaceBlock(p, new BlockSelection(pos, BlockFacing.UP, null));
        // Placing and breaking are separate criteria, so placing alone must not unlock the break
        // achievement.
        Assert.True(Got("placesoil", p) && !Got("breaksoil", p));
        game.BreakBlock(p, pos);
        Assert.True(Got("breaksoil", p));
        p.Inventory.TryGiveItemstack(game.Stack("flower-lupine"));
        // One flower meets "anyflower"; "allflowers" needs both lupine and heather.
        Assert.True(Got("anyflower", p) && !Got("allflowers", p));
        p.Inventory.TryGiveItemstack(game.Stack("flower-heather"));
        Assert.True(Got("allflowers", p));
        p.Inventory.ActiveHotbarSlot.Itemstack = game.Stack("bread-cassava-perfect");
        // Holding use for 1.2 s eats the bread, which empties the slot and fires the eat
        // criterion.
        game.UseItem(p, holdSeconds: 1.2f);
        Assert.True(Got("eatbread", p) && p.Inventory.ActiveHotbarSlot.Empty);
    }

    [Fact]
    public void OtherModsRegisterUnlockAndQuery()
    {
        var (game, p) = Start();
        AchievementsApi.RegisterAchievement("othermod", "dragon", "flint");
        Unlock(p, "dragon");
        Assert.True(Got("dragon", p));
        // The name shown in the message is the lang key built as domain:achievement-id.
        Assert.EndsWith("[othermod:achievement-dragon]!", Assert.Single(p.Messages));
    }

    [Fact]
    public void HotkeyOpensAndClosesTheJournal()
    {
        var (game, p) = Start();
        // Starting writes a default config when none exists.
        Assert.True(File.Exists(game.DataPath + "/ModConfig/achievementsconfig.json"));
        Assert.Equal("Press L to open your achievements journal.", Assert.Single(game.Client.ChatMessages));
        Unlock(p, "firstflint");
        game.Client.InputApi.PressKey(GlKeys.L);
        var elements = Assert.Single(game.Client.Gui.OpenedGuis).SingleComposer.Elements;
        // The first element is skipped; the unlocked entry then shows as text, icon slot and
        // status line.
        Assert.Equal("text: dorsavex|slot: game:flint|text: Stone Age (got): Knap your first flint tool.", string.Join("|", elements.Skip(1).Take(3)));
        // Locked achievements are still listed, marked "(not yet)".
        Assert.Contains("text: Goliath (not yet): Some beasts fall to the smallest stones.", elements);
        game.Client.InputApi.PressKey(GlKeys.L);
        Assert.Empty(game.Client.Gui.OpenedGuis);
    }

    [Fact]
    public void OnceOnlyAndToThePlayerAloneByConfig()
    {
        var game = new Game();
        Directory.CreateDirectory(game.DataPath + "/ModConfig");
        // Written before Start so this file is read instead of a default being created.
        File.WriteAllText(game.DataPath + "/ModConfig/achievementsconfig.json", "{'SendAchievementGotMessageToAllPlayers': false}");
        var (_, p) = Start(game);
        var other = game.JoinPlayer("al");
        var clay = Spawn<BlockEntityClayForm>(game, "ClayForm", 0);
        for (int i = 0; i < 2; i++) { clay.SetSelectedRecipeId(0, 1); clay.OnUseOver(p); }
        Assert.True(Got("firstclay", p));
        // Two uses, one message, and only to the player who earned it.
        Assert.Equal((1, 0), (p.Messages.Count, other.Messages.Count));
    }

    [Fact]
    public void MoldsTenFlowersThenCompletionist()
    {
        var (game, p) = Start();
        var ingot = Spawn<BlockEntityIngotMold>(game, "IngotMold", 0);
        ingot.contentsLeft = game.Stack("ingot-copper");
        ingot.TryTakeIngot(p, new Vec3d(0.2, 0.1, 0.5));
        Assert.True(Got("firstcopper", p) && !Got("firstbronze", p));
        var tool = Spawn<BlockEntityToolMold>(game, "ToolMold", 1);
        (tool.metalContent, tool.fillLevel, tool.IsHardened) = (game.Stack("ingot-tinbronze"), 100, true);
        tool.TryTakeContents(p);
        Assert.True(Got("firstbronze", p));

        var flowers = game.ServerWorld.SearchBlocks(new AssetLocation("flower-*"));
        // Each flower is a different block; the unlock comes on the tenth and not before, so this
        // needs at least ten flower blocks.
        for (int i = 0; i < 10; i++) { p.Inventory.TryGiveItemstack(new ItemStack(flowers[i])); Assert.Equal(i == 9, Got("flowercollector", p)); }

        // Together with the unlocks above, these still leave one short of completionist.
        Unlock(p, "firstflint", "firstclay", "firstiron", "firststeel", "makebread", "goliath");
        Assert.False(Got("completionist", p));
        Unlock(p, "repairtranslocator");
        // The last unlock triggers completionist, whose message comes last.
        Assert.EndsWith("[Completionist]!", p.Messages.Last());
    }
}
