using System;
using AlteTec.Message;
using AlteTec.Processors;
using Elravo.Server.Shared.Rows;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// Base for commands about one user in one project. Both Guids read as Guid.Empty when absent.
  /// </summary>
  public abstract class ProjectAndUserMessage : CommandMessage
  {
    private const string cProjectGuidRef = "PrjGuid";

    private const string cUserGuidRef = "UsrGuid";

    /// <summary>
    /// Gets or sets the project guid.
    /// </summary>
    /// <value>The project guid.</value>
    public Guid ProjectGuidRef
    {
      // Malformed text throws FormatException from the Guid constructor.
      get { return new Guid( Properties[cProjectGuidRef, Guid.Empty.ToString()] ); }
      set { Properties[cProjectGuidRef] = value.ToString(); }
    }

    /// <summary>
    /// Gets or sets the user guid.
    /// </summary>
    /// <value>The user guid.</value>
    public Guid UserGuidRef
    {
      get { return new Guid( Properties[cUserGuidRef, Guid.Empty.ToString()] ); }
      set { Properties[cUserGuidRef] = value.ToString(); }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectAndUserMessage"/> class.
    /// </summary>
    /// <param name="aProc">The processor.</param>
    protected ProjectAndUserMessage( ProcessorBase aProc ) : base( aProc ) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectAndUserMessage"/> class.
    /// </summary>
    /// <param name="aProc">The processor.</param>
    /// <param name="aCommandName">Command name which means which command this message represents.</param>
    protected ProjectAndUserMessage( ProcessorBase aProc, string aCommandName ) : base( aProc, aCommandName ) { }
  }

  /// <summary>
  /// Sets a user's right level within a project.
  /// </summary>
  [MessageId( "{471C5914-C077-4F94-A105-DB28275D09CF}" )]
  public class UpdateUserInProjectMessage : ProjectAndUserMessage
  {
    public const string CommandName = "UpdUsrInPrj";

    private const string cRightlevel = "RightLevel";

    /// <summary>
    /// Gets or sets the right level.
    /// </summary>
    /// <value>The right level.</value>
    public RightLevel RightLevel
    {
      get
      {
        var lLevel = RightLevel.NoRight;
        try
        {
          // Stored as the enum member name and parsed case-insensitively. An absent value reads as
          // Guest. Numeric text such as "7" parses even when no member has that value.
          lLevel = (RightLevel)Enum.Parse( typeof( RightLevel ), Properties[cRightlevel, "Guest"], true );
        }
        catch( ArgumentException )
        {
          // An unknown name is logged and yields NoRight instead of throwing.
          Processor.Logger.Warning( "tried to parse an invalid right value: " + Properties[cRightlevel, "Guest"] );
        }
        return lLevel;
      }
      // Written as the member name, matching the name-based parse.
      set { Properties[cRightlevel] = value.ToString(); }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateUserInProjectMessage"/> class.
    /// </summary>
    /// <param name="aProc">The processor.</param>
    public UpdateUserInProjectMessage( ProcessorBase aProc ) : base( aProc, CommandName ) { }
  }

  /// <summary>
  /// Removes a user from a project, identified by the two inherited Guids.
  /// </summary>
  [MessageId( "{19161A3C-5274-4DFE-A8F2-530527222508}" )]
  public class RemoveUserFromProjectMessage : ProjectAndUserMessage
  {
    public const string CommandName = "RemUsrFrmPrj";

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoveUserFromProjectMessage"/> class.
    /// </summary>
    /// <param name="aProc">The processor.</param>
    public RemoveUserFromProjectMessage( ProcessorBase aProc ) : base( aProc, CommandName ) { }
  }
}
