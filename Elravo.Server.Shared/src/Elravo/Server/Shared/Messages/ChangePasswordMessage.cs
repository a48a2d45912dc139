using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// <para>This message can be used to ask the server to change the password of a user.</para>
  /// <para>An active client can submit this message to change its own password. It needs to pass
  /// the previously used password and will receive a negative confirmation message, when the
  /// password couldn't be verified or no new password is provided.</para>
  /// <para>For an admin client it is possible to change another user's password by providing a
  /// new password and leaving the old one empty. This ability is bound to a special "right" which
  /// is assigned above all other rights to a client connected while logged in using the special
  /// supervisor login name.</para>
  /// </summary>
  [MessageIdAttribute( "{40277208-CF37-4cc9-8CB3-7F3B7F65BB46}" )]
  public class ChangePasswordMessage : CommandMessage
  {
    /// <summary>
    /// The command this message represents.
    /// </summary>
    public const string CommandName = "ChangePw";

    /// <summary>
    /// Property holding the user's guid.
    /// </summary>
    private const string cUserGuid = "Id";

    /// <summary>
    /// Property holding the old password.<br />
    /// Can be left <c>null</c> by admin users to change password of other users without providing 
    /// the password which has been used before.
    /// </summary>
    /// <remarks>Has to be lower case string representation of the md5 hash of the user's old password.</remarks>
    private const string cOldPasswordHash = "OPW";

    /// <summary>
    /// Property holding the password of the user to change the password for.<br />
    /// Can be left <c>null</c> to not actually change the password but validate the old one.
    /// </summary>
    private const string cNewPasswordHash = "NPW";

    /// <summary>
    /// Gets or sets the guid of the user to change the password for.
    /// </summary>
    /// <value>The guid in string for, format as UserRow has set it up</value>
    public string UserGuid
    {
      // Kept as the raw string and not parsed as a Guid. It is null when absent.
      get { return Properties[cUserGuid, ( (string)null )]; }
      set { Properties[cUserGuid] = value; }
    }

    /// <summary>
    /// Gets or sets the old password hash.
    /// </summary>
    /// <value>The old password hash.</value>
    public string OldPasswordHash
    {
      // Null when absent. Per the class summary, an empty old password is the admin path for
      // changing another user's password.
      get { return Properties[cOldPasswordHash, (string)null]; }
      set { Properties[cOldPasswordHash] = value; }
    }

    /// <summary>
    /// Gets or sets the new password hash.
    /// </summary>
    /// <value>The new password hash.</value>
    public string NewPasswordHash
    {
      // Null when absent. Per the field doc, the message then only validates the old password.
      get { return Properties[cNewPasswordHash, (string)null]; }
      set { Properties[cNewPasswordHash] = value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChangePasswordMessage"/> class.
    /// </summary>
    /// <param name="aProcessor">The processor.</param>
    public ChangePasswordMessage( ProcessorBase aProcessor ) : base( aProcessor, CommandName ) { }
  }
}
