/*
 * Provides an abstract command carrying a single GUID under the "Guid" key, and the project
 * commands built on it. Each subclass only fixes a command name and a message ID, so the GUID is
 * the whole payload and its meaning depends on the command. An unset GUID reads back as
 * Guid.Empty.
 */
using System;
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  public abstract class GuidReferenceMessage : CommandMessage
  {
    #region properties

    private const String cGuidRef = "Guid";

    /// <summary>
    /// Stored in the GUID's default string form. A stored value that is not a valid GUID makes the
    /// getter throw FormatException.
    /// </summary>
    public Guid GuidRef
    {
      get { return new Guid( Properties[cGuidRef, Guid.Empty.ToString()] ); }
      set { Properties[cGuidRef] = value.ToString(); }
    }
    #endregion

    #region constructors

    /// <summary>
    /// Leaves the command name to the base CommandMessage constructor, unlike the subclasses here,
    /// which each pass their own.
    /// </summary>
    public GuidReferenceMessage( ProcessorBase aProcessor )
      : base( aProcessor )
    {
    }

    public GuidReferenceMessage( ProcessorBase aProcessor, String aCommandName )
      : base( aProcessor, aCommandName )
    {
    }
    #endregion
  }

  /// <summary>
  /// Use a DeletionResultMessage as a response for this command (only indicates GUID)
  /// </summary>
  [MessageId( "{CCFDF5F4-C1AE-4F4B-9DB5-0D6825BF4D55}" )]
  public class DeleteProjectMessage : GuidReferenceMessage
  {
    public const string CommandName = "DeletePrj";

    public DeleteProjectMessage( ProcessorBase aProcessor )
      : base( aProcessor, CommandName )
    {
    }
  }

  [MessageId( "{ABD0A338-0B51-4B33-BD27-B161D34FEAE6}" )]
  public class ActivateProjectMessage : GuidReferenceMessage
  {
    public const string CommandName = "ActivatePrj";

    public ActivateProjectMessage( ProcessorBase aProcessor )
      : base( aProcessor, CommandName )
    {
    }
  }

  [MessageId( "{69FEC458-3A1E-45B1-8135-07098CA895D3}" )]
  public class DeactivateProjectMessage : GuidReferenceMessage
  {
    public const string CommandName = "DeactivatePrj";

    public DeactivateProjectMessage( ProcessorBase aProcessor )
      : base( aProcessor, CommandName )
    {
    }
  }

  [MessageId( "{2AE72D26-7F7D-463E-BE06-60FF996C0BDC}" )]
  public class GetUserInProjectMessage : GuidReferenceMessage
  {
    public const string CommandName = "GetUsrInPrj";

    public GetUserInProjectMessage( ProcessorBase aProcessor )
      : base( aProcessor, CommandName )
    {
    }
  }

  [MessageId( "{12491E32-1778-4FAD-ABE6-FA1CAAFA8F58}" )]
  public class GetProjectInfoMessage : GuidReferenceMessage
  {
    public const string CommandName = "GetPrjInfo";

    public GetProjectInfoMessage( ProcessorBase aProcessor )
      : base( aProcessor, CommandName )
    {
    }
  }
}
