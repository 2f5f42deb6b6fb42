// Stand-in for the game's land claims, written from the mods' calls.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.MathTools
{
    public partial class Cuboidi
    {
        public int X1, Y1, Z1, X2, Y2, Z2;
        public Cuboidi(int x1, int y1, int z1, int x2, int y2, int z2) { X1 = x1; Y1 = y1; Z1 = z1; X2 = x2; Y2 = y2; Z2 = z2; }
        public bool Contains(BlockPos p) => p.X >= X1 && p.X < X2 && p.Y >= Y1 && p.Y < Y2 && p.Z >= Z1 && p.Z < Z2;
    }
}

namespace Vintagestory.API.Common
{
    public partial class LandClaim
    {
        public List<Cuboidi> Areas = new();
        public string OwnedByPlayerUid;
    }

    public partial interface ILandClaimAPI
    {
        bool TryAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag);
        void Add(LandClaim claim);
    }

    public partial interface IWorldAccessor { ILandClaimAPI Claims { get; } }
}

namespace Vintagestory.Common
{
    /// <summary>The world's land claims, the same on both sides: a spot claimed by another player refuses access</summary>
    public partial class LandClaimAPI : ILandClaimAPI
    {
        public List<LandClaim> All = new();
        public void Add(LandClaim claim) => All.Add(claim);
        /// <summary>
        /// accessFlag is ignored here and only the owner passes inside a claim, while the game's
        /// claims can also admit other players or groups by permission.
        /// </summary>
        public bool TryAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag) =>
            !All.Any(c => c.OwnedByPlayerUid != player.PlayerUID && c.Areas.Any(a => a.Contains(pos)));
    }

    public partial class Game { public LandClaimAPI Claims = new(); }
    public partial class GameWorld { public ILandClaimAPI Claims => Game.Claims; }
}
