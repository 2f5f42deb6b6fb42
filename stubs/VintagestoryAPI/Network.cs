// Stand-in for the game's network API (channels between the sides), written from the mods' calls.
using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.Common;

namespace Vintagestory.API.Common
{
    public partial interface INetworkAPI
    {
        NetworkChannel RegisterChannel(string channelName);
        INetworkChannel GetChannel(string channelName);
    }
    public interface INetworkChannel { }
}

namespace Vintagestory.API.Server
{
    public partial interface IServerNetworkAPI { new IServerNetworkChannel GetChannel(string channelName); }
    public partial interface IServerNetworkChannel : INetworkChannel { void BroadcastPacket<T>(T message, params IServerPlayer[] exceptPlayers); }
}

namespace Vintagestory.API.Client
{
    public delegate void NetworkServerMessageHandler<T>(T packet);
}

namespace Vintagestory.Common
{
    /// <summary>One side's end of a channel; the server's packets reach the client's handlers through protobuf-net</summary>
    public partial class NetworkChannel : IServerNetworkChannel
    {
        public string ChannelName;
        public Game Game;
        public Dictionary<Type, Action<object>> Handlers = new();

        public NetworkChannel RegisterMessageType<T>() => this;
        public NetworkChannel SetMessageHandler<T>(NetworkServerMessageHandler<T> handler) { Handlers[typeof(T)] = m => handler((T)m); return this; }

        /// <summary>
        /// The game sends to every connected client except those listed. This stub ignores
        /// exceptPlayers and passes the packet, in process, only to the handler of its own Game's
        /// client.
        /// </summary>
        public void BroadcastPacket<T>(T message, params IServerPlayer[] exceptPlayers)
        {
            var stream = new MemoryStream();
            Serializer.Serialize(stream, message);
            stream.Position = 0;
            if (Game.Client?.ClientNetwork.GetChannel(ChannelName)?.Handlers.GetValueOrDefault(typeof(T)) is Action<object> handler) handler(Serializer.Deserialize<T>(stream));
        }
    }

    /// <summary>Each side's channels by name</summary>
    public partial class NetworkAPI : INetworkAPI
    {
        public Dictionary<string, NetworkChannel> Channels = new();
        public NetworkChannel RegisterChannel(string name) => Channels[name] = new NetworkChannel { ChannelName = name, Game = game };
        public NetworkChannel GetChannel(string name) => Channels.GetValueOrDefault(name);
        INetworkChannel INetworkAPI.GetChannel(string name) => GetChannel(name);
    }
}
