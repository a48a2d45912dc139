using System;
using AlteTec.Message;
using AlteTec.Processors;
using Elravo.Utils.Qml;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// Replies with an OkMessage or a ServerErrorMessage
  /// </summary>
  public abstract class EndPartitionLockMessage : CommandMessage
  {
    #region properties

    private const string cProjectGuid = "Prj";
    private const string cLockGuid = "Lock";
    private const string cPartition = "Ptn";
    private const string cHasChanges = "Chg";

    /// <summary>
    /// Each getter falls back to Guid.Empty when its key is missing.
    /// </summary>
    public Guid ProjectGuid
    {
      get { return new Guid( Properties[cProjectGuid, Guid.Empty.ToString()] ); }
      set { Properties[cProjectGuid] = value.ToString(); }
    }

    public Guid PartitionGuid
    {
      get { return new Guid( Properties[cPartition, Guid.Empty.ToString()] ); }
      set { Properties[cPartition] = value.ToString(); }
    }

    public Guid LockGuid
    {
      get { return new Guid( Properties[cLockGuid, Guid.Empty.ToString()] ); }
      set { Properties[cLockGuid] = value.ToString(); }
    }

    /// <summary>
    /// Written as "1" or "0"; an absent key reads as true.
    /// </summary>
    public bool HasChanges
    {
      get { return Properties[cHasChanges, true]; }
      set { Properties[cHasChanges] = value ? "1" : "0"; }
    }
    #endregion

    protected EndPartitionLockMessage( ProcessorBase aProcessor, String aCommandName )
      : base( aProcessor, aCommandName )
    {
      // for legacy reasons set the HasChanges flag to true, some clients, with certain modes
      // need to give us a flag in this regard, If they don't the message has to issue a save
      HasChanges = true;
    }
  }

  [MessageId( "{613E32D7-1CE8-43CB-A8F3-5DECA9FBFB3D}" )]
  public class UnlockPartitionMessage : EndPartitionLockMessage
  {
    public const string CommandName = "UnlockPtn";

    public UnlockPartitionMessage( ProcessorBase aProcessor )
      : base( aProcessor, CommandName )
    {
    }
  }
}
