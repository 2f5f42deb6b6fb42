using ProtoBuf;
using System.Collections.Generic;

/// <summary>
/// Message used to synchronise hook information
/// </summary>
[ProtoContract]
public class SyncHooksMessage
{
  /// <summary>
  /// Field number 1 is the wire tag; changing it breaks existing peers.
  /// </summary>
  [ProtoMember(1)]
  public Dictionary<long, long> idMessage;


  /// <summary>
  /// Constructeur
  /// </summary>
  public SyncHooksMessage()
  {
  }

}
