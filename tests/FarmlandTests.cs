using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

public class FarmlandTests
{
    static (Game game, Player player, BlockPos pos) Farmland(EnumGameMode mode)
    {
        var game = new Game().Start();
        var player = game.JoinPlayer("farmer", mode);
        var pos = new BlockPos(3, 110, 3);
        // Medium dry farmland, whose drop is expected to be medium soil.
        game.ServerWorld.BlockAccessor.SetBlock(game.ServerWorld.GetBlock(new AssetLocation("game:farmland-dry-medium")).Id, pos);
        return (game, player, pos);
    }

    /// <summary>
    /// Drops are the item entities present in the world after the break.
    /// </summary>
    static ItemStack[] Drops(Game game) => game.Entities.Values.OfType<EntityItem>().Select(e => e.Itemstack).ToArray();

    [Fact]
    public void BrokenFarmlandDropsItsSoil()
    {
        var (game, player, pos) = Farmland(EnumGameMode.Survival);
        game.BreakBlock(player, pos);
        var drop = Assert.Single(Drops(game));
        Assert.Equal("game:soil-medium-none", drop.Collectible.Code.ToString());
        Assert.Equal(0, game.ServerWorld.BlockAccessor.GetBlockId(pos));
    }

    [Fact]
    public void CreativeAndDepletedFarmlandDropNothing()
    {
        var (game, player, pos) = Farmland(EnumGameMode.Creative);
        game.BreakBlock(player, pos);
        Assert.Empty(Drops(game));

        (game, player, pos) = Farmland(EnumGameMode.Survival);
        var farmland = (BlockEntityFarmland)game.ServerWorld.BlockAccessor.GetBlockEntity(pos);
        // Emptying only the first nutrient is enough for the farmland to drop nothing.
        farmland.Nutrients[0] = 0;
        game.BreakBlock(player, pos);
        Assert.Empty(Drops(game));
    }
}
