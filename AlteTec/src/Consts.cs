using System;

namespace AlteTec
{
  public static class Consts
  {
    /// <summary>
    /// This is the start sequence of the protocol
    /// </summary>
    public const UInt32 SyncMark = 0xFFAA5500;
    /// <summary>
    /// Defined next to SyncMark as another 32-bit marker.
    /// </summary>
    public const UInt32 PingMark = 0xFEBECADE;

    /// <summary>
    /// Where to connect by default
    /// </summary>
    public const Int32 DefaultServerPort = 0x4143;

    /// <summary>
    /// Transport layer
    /// </summary>
    public const byte DataFormatVersion = 1;

    #region Consts for the welcome message
    /// <summary>
    /// "# ACL Comm Layer V" serves as a marker for the server. This is the
    /// start of an ACL Welcome Message.
    /// </summary>
    public const String WelcomePrefix = "# ACL Comm Layer V";

    /// <summary>
    /// The current version number of the ACL-Protocol
    /// </summary>
    public const String VersionNumber = "1.0";
    
    /// <summary>
    /// A connection can have multiple reason to authenticate
    /// these reasons are called processors.
    /// </summary>
    public const String ProcessorsName = "Processors";

    /// <summary>
    /// Key in the welcome capabilities that lists the authenticators.
    /// </summary>
    public const String AuthenticatorsName = "Authenticators";

    /// <summary>
    /// Some Authenticators require a salt to generate their security artifacts.
    /// This is the marker for salt in the connection data.
    /// </summary>
    public const String SaltName = "Salt";

    /// <summary>
    /// This is the command the client uses to start the start tls protocol.
    /// </summary>
    public const String StartTlsCommand = "STARTTLS";
    #endregion

    public const byte PacketVersion = 0x01;
    /// <summary>
    /// Given in milliseconds, so 30000 is 30 seconds.
    /// </summary>
    public const int RequestTimeout = 30000;
  }
}
