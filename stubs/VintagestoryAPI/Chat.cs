// Stand-in for the game's API (server chat), written from the mods' calls. Players keep the messages they got.
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.API.Common { public enum EnumChatType { Notification = 2 } }
namespace Vintagestory.API.Config { public static partial class GlobalConstants { public const int GeneralChatGroup = 0; } }

namespace Vintagestory.API.Server
{
    public partial interface IServerPlayer { void SendMessage(int groupId, string message, EnumChatType chatType, string data = null); }
    public partial interface ICoreServerAPI { void BroadcastMessageToAllGroups(string message, EnumChatType type, string data = null); }
}

namespace Vintagestory.Common
{
    public partial class Player
    {
        public List<string> Messages = new();
        /// <summary>
        /// This stub only records the text and ignores the group and chat type, while the game
        /// delivers it to the player's chat.
        /// </summary>
        public void SendMessage(int groupId, string message, EnumChatType chatType, string data) => Messages.Add(message);
    }

    public partial class ServerCoreAPI
    {
        public void BroadcastMessageToAllGroups(string message, EnumChatType type, string data) => Game.Players.ForEach(p => p.Messages.Add(message));
    }
}
