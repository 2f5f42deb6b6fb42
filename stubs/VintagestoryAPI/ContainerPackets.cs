// Stand-in for the game's API (containers and their packets), written from the mods' calls.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.API.Server
{
    public partial interface IServerNetworkAPI { void SendBlockEntityPacket(IServerPlayer player, int x, int y, int z, int packetId, byte[] data = null); }
}

namespace Vintagestory.API.Client
{
    public partial interface IClientNetworkAPI { void SendBlockEntityPacket(BlockPos pos, int packetId, byte[] data = null); }
}

namespace Vintagestory.GameContent
{
    public abstract partial class BlockEntityOpenableContainer
    {
        /// <summary>For base.Inventory: the subclass's own, by the virtual call</summary>
        public override InventoryBase Inventory => ((BlockEntityContainer)this).Inventory;
    }
}

namespace Vintagestory.API.Common
{
    /// <summary>Client packet N: a click on slot N with the held (active hotbar) stack</summary>
    public partial class InventoryNetworkUtil
    {
        public InventoryBase Inv;
        public object HandleClientPacket(IPlayer byPlayer, int packetId, byte[] data)
        {
            // The data bytes are ignored; the packet id alone is the slot index.
            ItemSlot held = byPlayer.InventoryManager.ActiveHotbarSlot, slot = Inv[packetId];
            (held.Empty ? slot : held).TryPutInto(Inv.Api.World, held.Empty ? held : slot, int.MaxValue);
            return null;
        }
    }

    public abstract partial class InventoryBase { public InventoryNetworkUtil InvNetworkUtil => new() { Inv = this }; }
}

namespace Vintagestory.Common
{
    public partial class ServerNetworkAPI
    {
        public void SendBlockEntityPacket(IServerPlayer player, int x, int y, int z, int packetId, byte[] data = null)
        {
            // Delivers at once, in process, and only to the one client player, where the game
            // sends a network packet.
            if (player == game.ClientWorld.Player) game.ClientWorld.Accessor.GetBlockEntity(new BlockPos(x, y, z))?.OnReceivedServerPacket(packetId, data);
        }
    }

    public partial class ClientNetworkAPI
    {
        public void SendBlockEntityPacket(BlockPos pos, int packetId, byte[] data = null)
            => game.ServerWorld.Accessor.GetBlockEntity(pos)?.OnReceivedClientPacket(game.ClientWorld.Player, packetId, data);
    }
}
