using System;
using AlteTec.Message;
using AlteTec.Processors;
using Elravo.Utils.Data;
using Elravo.Utils.StaticUtils;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// Message instructing the server to log the given user in.
  /// </summary>
  [MessageIdAttribute( "{8D9EDA62-3E8F-46F2-8248-C05269CD79B6}" )]
  public class LoginMessage : CommandMessage
  {
    /// <summary>
    /// The command this message represents.
    /// </summary>
    public const string CommandName = "Login";

    /// <summary>
    /// Property holding the user name.
    /// </summary>
    private const string cUserName = "UN";

    /// <summary>
    /// Property holding the password hash.
    /// </summary>
    private const string cPasswordHash = "Pwd";

    /// <summary>
    /// Property holding the client's name.
    /// </summary>
    private const string cMachineName = "Machine";

    /// <summary>
    /// Property that indicates, whether the user counts as api user or not.
    /// </summary>
    private const string cAsApi = "Api";

    /// <summary>
    /// Property holding the token that tells apart several clients on one machine.
    /// </summary>
    private const string cMachineToken = "MTk";

    /// <summary>
    /// Property holding the password encrypted with the server's session key (base64).
    /// </summary>
    private const string cEncryptedPassword = "EPwd";

    /// <summary>
    /// Gets or sets the name of the user.
    /// </summary>
    /// <value>The name of the user.</value>
    public string UserName
    {
      // Null when absent.
      get { return Properties[cUserName, (string)null]; }
      set { Properties[cUserName] = value; }
    }

    /// <summary>
    /// Gets or sets the password hash.
    /// </summary>
    /// <value>The password hash.</value>
    public string PasswordHash
    {
      get { return Properties[cPasswordHash, (string)null]; }
      set { Properties[cPasswordHash] = value; }
    }

    /// <summary>
    /// Gets the name of the mahcine the message was sent from.
    /// </summary>
    /// <value>The name of the machine.</value>
    public string MachineName
    {
      // Read-only, because the constructor fills it from the sending machine, so the receiver sees
      // the sender's machine name.
      get { return Properties[cMachineName, (string)null]; }
    }

    /// <summary>
    /// Gets or sets if the user is supposed to counts as api user. This is normally <c>false</c>.
    /// </summary>
    /// <value>The value of the flag.</value>
    public bool AsApiUser
    {
      // Reads false unless the flag is sent as "1".
      get { return Properties[cAsApi, false]; }
      set { Properties[cAsApi] = value ? "1" : "0"; }
    }

    /// <summary>
    /// Gets or sets the token of the client on its machine; <c>null</c> when not sent.
    /// </summary>
    /// <value>The machine token.</value>
    public string MachineToken
    {
      // Null when the sender didn't set it.
      get { return Properties[cMachineToken, (string)null]; }
      set { Properties[cMachineToken] = value; }
    }

    /// <summary>
    /// Gets or sets the password encrypted for the server, used for directory service accounts;
    /// <c>null</c> when not sent.
    /// </summary>
    /// <value>The encrypted password.</value>
    public byte[] EncryptedPassword
    {
      get
      {
        // Travels as base64 text. A malformed value throws FormatException on read, and an absent
        // one gives null.
        string lValue = Properties[cEncryptedPassword, (string)null];
        return lValue != null ? Convert.FromBase64String( lValue ) : null;
      }
      // Assigning null stores null instead of encoding an empty array.
      set { Properties[cEncryptedPassword] = value != null ? Convert.ToBase64String( value ) : null; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LoginMessage"/> class.
    /// </summary>
    /// <param name="aProcessor">The processor.</param>
    public LoginMessage( ProcessorBase aProcessor ) : base( aProcessor, CommandName )
    {
      // Captured at construction from the local machine, not at send time.
      Properties[cMachineName] = NetUtils.GetMachineName();
    }
  }
}
