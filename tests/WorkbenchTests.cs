using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using workbenchexpansion.src.blockentity;
using workbenchexpansion.src.Gui;
using Xunit;

public class WorkbenchTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own game.
    /// </summary>
    Game game = new Game().Start();
    Player player;
    BlockPos left = new(0, 110, 0), right = new(1, 110, 0);

    // south of the bench: it faces south, its right half is east
    public WorkbenchTests() => player = game.JoinPlayer("p", EnumGameMode.Survival, new Vec3d(0.5, 110, 5));

    bool Place()
    {
        // The item code says north, but placement turns the bench to face the player.
        player.Inventory.ActiveHotbarSlot.Itemstack = game.Stack("workbenchexpansion:workbench-left-north");
        return game.PlaceBlock(player, new BlockSelection(left, BlockFacing.UP, null));
    }

    string Code(BlockPos pos) => game.ClientWorld.Accessor.GetBlock(pos).Code.Path;
    BeWorkbenchExtended Bench => (BeWorkbenchExtended)game.ServerWorld.Accessor.GetBlockEntity(left);
    void Use(BlockPos pos, float seconds = 0) => game.InteractBlock(player, new BlockSelection(pos, BlockFacing.SOUTH, null), seconds);

    // placed, opened, stacks clicked into slots 0-3, used 4.2 s
    InventoryBase Craft(string chisel, string andesite)
    {
        Place();
        Use(left);
        var codes = new[] { "game:chiseledblock", chisel, "game:rock-granite", andesite };
        var hand = player.Inventory.ActiveHotbarSlot;
        for (int i = 0; i < 4; i++)
        {
            hand.Itemstack = codes[i] == null ? null : game.Stack(codes[i]);
            // The chiseled block lists granite and andesite as materials, which slots 2 and 3 have
            // to supply.
            if (i == 0) hand.Itemstack.Attributes["materials"] = new StringArrayAttribute(new[] { codes[2], "game:rock-andesite" });
            // Packet id i puts the stack in hand into slot i; a null hand leaves that slot empty.
            game.Client.ClientNetwork.SendBlockEntityPacket(left, i);
        }
        Use(left, 4.2f);
        return Bench.Inventory;
    }

    [Fact]
    public void PlacedOnTopTheHalvesFaceThePlayer_RemovingOneRemovesBoth()
    {
        Assert.True(Place());
        Assert.Equal("workbench-left-south workbench-right-south", Code(left) + " " + Code(right));
        game.BreakBlock(player, right);
        Assert.Equal("air air", Code(left) + " " + Code(right));
    }

    [Fact]
    public void UsingTheRightHalfOpensTheLeftOne_ClosingTheDialogClosesIt()
    {
        Place();
        Use(right);
        var opened = Bench.Inventory.openedByPlayerGUIds;
        Assert.Contains(player.PlayerUID, opened);
        var dialog = game.Client.GuiApi.OpenedGuis.OfType<GuiDialogBlockEntityWorkbenchExtended>().Single();
        Assert.Contains("title: Extended workbench", dialog.SingleComposer.Elements);
        Assert.Contains("progress", dialog.SingleComposer.DynamicTexts.Keys);
        dialog.TryClose();
        Assert.Empty(opened);
    }

    [Fact]
    public void HoldingUseCopiesTheChiseledBlock()
    {
        var inv = Craft("game:chisel-copper", "game:rock-andesite");
        Assert.True(inv[2].Empty && inv[3].Empty);
        // Crafting costs the chisel durability, leaving 80.
        Assert.Equal(80, inv[1].Itemstack.Attributes.GetInt("durability"));
        Assert.Contains(game.ClientWorld.Sounds, s => s.Sound == "workbenchexpansion:sounds/chiselsound.ogg");
        var tree = new TreeAttribute();
        Bench.ToTreeAttributes(tree);
        var loaded = new BeWorkbenchExtended();
        loaded.FromTreeAttributes(tree, game.ServerWorld);
        // The crafted copy in slot 6 keeps its materials through save and load.
        Assert.NotNull(loaded.Inventory[6].Itemstack.Attributes["materials"]);
    }

    [Fact]
    public void ASyncAfterTheCraftingPlayerLeftDropsThem()
    {
        Place();
        var clientBench = (BeWorkbenchExtended)game.ClientWorld.Accessor.GetBlockEntity(left);
        // Only the client marks the player as crafting; once that player has left, the next server
        // sync sets the speed back to 0.
        clientBench.SetPlayerCrafting(player, true);
        game.Players.Remove(player);
        Bench.MarkDirty();
        Assert.Equal(0, clientBench.CraftSpeed);
    }

    [Fact]
    public void ATakenRightSpaceRefusesThePlacement()
    {
        // With the right-hand space taken, placing fails and the left space stays air.
        game.ServerWorld.BlockAccessor.SetBlock(game.Stack("game:rock-granite").Id, right);
        Assert.False(Place() || Code(left) != "air");
    }

    [Theory]
    [InlineData(null, "game:rock-andesite")]
    [InlineData("game:chisel-copper", null)]
    public void NoChiselOrMissingMaterialsMeansNoCrafting(string chisel, string andesite)
    {
        var inv = Craft(chisel, andesite);
        // Nothing is crafted and the granite in slot 2 is kept.
        Assert.True(inv[6].Empty && !inv[2].Empty);
    }
}
