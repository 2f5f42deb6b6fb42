// Stand-in for the game engine's namespaces the mods import, written from the mods' calls.
using Vintagestory.API.Common;

namespace Vintagestory.Client.NoObf
{
    public partial class ClientPlayerInventoryManager : Vintagestory.Common.PlayerInventoryManager
    {
        public ClientPlayerInventoryManager(IPlayer player, ICoreAPI api) : base(player, api) { }
    }
}

namespace Vintagestory.Server { public partial class ServerMain { } }
namespace Vintagestory.Common.Database { public partial class ChunkPos { } }
namespace Vintagestory.GameContent.Mechanics { public partial class MechanicalNetwork { } }
