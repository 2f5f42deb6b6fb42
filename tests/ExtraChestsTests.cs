using System.Linq;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

public class ExtraChestsTests
{
    static readonly BlockPos Pos = new BlockPos(2, 110, 2);
    /// <summary>
    /// Slot indices in the 4-column plain chest; slot i holds i+1 soil.
    /// </summary>
    static readonly int[] Filled = { 0, 3, 5, 10, 15 };

    // Filled slot i holds i+1 soil; a sneaking survival player holds two upgrades
    static (Game, Player) Chest(string chest, string tier)
    {
        var g = new Game().Start();
        var p = g.JoinPlayer("p");
        p.Entity.Controls.Sneak = true;
        // Two upgrades, so one is left in hand after a single use.
        Hand(p).Itemstack = g.Stack("extrachests:chestupgrade-" + tier, 2);
        g.ServerWorld.Accessor.SetBlock(g.ServerWorld.GetBlock(chest).Id, Pos);
        foreach (int i in Filled) Be(g).Inventory[i].Itemstack = g.Stack("game:soil-medium-none", i + 1);
        return (g, p);
    }

    /// <summary>
    /// With client set, this reads the client world's copy, showing the change was synced.
    /// </summary>
    static BlockEntityGenericTypedContainer Be(Game g, bool client = false) => (BlockEntityGenericTypedContainer)(client ? (GameWorld)g.ClientWorld : g.ServerWorld).Accessor.GetBlockEntity(Pos);
    static string Code(Game g) => Be(g).Block.Code.ToString();
    static ItemSlot Hand(Player p) => p.InventoryManager.ActiveHotbarSlot;
    static void Use(Game g, Player p) => g.UseItem(p, new BlockSelection(Pos, BlockFacing.UP, null));
    static int[] Sizes(BlockEntityGenericTypedContainer c) => c.Inventory.Slots.Select(s => s.StackSize).ToArray();

    [Fact]
    public void UpgradeWidensThenKeepsOrder()
    {
        var (g, p) = Chest("game:chest-east", "copper");
        Use(g, p);
        var be = Be(g);
        Assert.Equal(("extrachests:chest-east", "copper", 6, 24), (Code(g), be.type, be.quantityColumns, be.Inventory.Count));
        var want = new int[24];
        // Each stack keeps its row and column as the width goes from 4 to 6: slot 5 (row 1, column
        // 1) moves to 1*6+1 = 7, slot 15 moves to 3*6+3 = 21.
        foreach (int i in Filled) want[i / 4 * 6 + i % 4] = i + 1;
        Assert.Equal(want, Sizes(be));
        Assert.Equal(1, Hand(p).StackSize);
        Assert.Contains(g.ServerWorld.Sounds, s => s.Sound == "game:sounds/tool/reinforce");

        Hand(p).Itemstack = g.Stack("extrachests:chestupgrade-iron");
        Use(g, p);
        // The client copy shows the second upgrade reached the client too.
        var c = Be(g, true);
        Assert.Equal(("iron", 36), (c.type, c.Inventory.Count));
        // Going to 36 slots adds slots after the first 24 and leaves those in place.
        Assert.Equal(want, Sizes(c).Take(24));
        Assert.Null(Hand(p).Itemstack);
    }

    [Fact]
    public void WrongTierOpenNoSneakOrClaimChangeNothing()
    {
        var (g, p) = Chest("game:chest-east", "iron");
        Use(g, p);
        // An iron upgrade on a plain chest is refused with this error.
        Assert.Contains("wrongchesttier: Incorrect chest tier for this upgrade.", g.Client.IngameErrors);
        var cases = new System.Action<Game, Player>[] {
            (h, q) => h.InteractBlock(q, new BlockSelection(Pos, BlockFacing.UP, null)),
            (h, q) => q.Entity.Controls.Sneak = false,
            (h, q) => h.Claims.Add(new LandClaim { OwnedByPlayerUid = "other", Areas = { new Cuboidi(0, 100, 0, 5, 120, 5) } }) };
        // The null case repeats the wrong-tier use on the same chest; every other case starts a
        // fresh copper setup and then breaks one precondition: a plain interaction, no sneaking,
        // or a chest in another player's claim.
        foreach (var setup in cases.Prepend(null))
        {
            if (setup != null) { (g, p) = Chest("game:chest-east", "copper"); setup(g, p); }
            Use(g, p);
            // Nothing changes: same block, 16 slots, both upgrades still in hand.
            Assert.Equal(("game:chest-east", 16, 2), (Code(g), Be(g).Inventory.Count, Hand(p).StackSize));
        }
    }

    [Fact]
    public void LabelReinforcementLockKept()
    {
        var (g, p) = Chest("game:labeledchest-east", "copper");
        // Label text and color are private fields, read and written through Traverse.
        var l = Traverse.Create(Be(g));
        l.Field("text").SetValue("Ores");
        l.Field("color").SetValue(7);
        var mod = g.Server.Loader.GetModSystem<ModSystemBlockReinforcement>();
        mod.StrengthenBlock(Pos, p, 5);
        mod.TryLock(Pos, p, "game:padlock-iron");
        Use(g, p);
        // Read from the client after the swap, so the label must survive both the upgrade and the
        // sync.
        l = Traverse.Create(Be(g, true));
        Assert.Equal(("extrachests:labeledchest-east", "Ores", 7), (Code(g), l.Field<string>("text").Value, l.Field<int>("color").Value));
        var r = mod.GetReinforcment(Pos);
        Assert.Equal((5, true, "game:padlock-iron"), (r.Strength, r.Locked, r.LockedByItemCode));
    }
}
