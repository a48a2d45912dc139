using System;
using Elravo.Server.Shared.Attributes;

namespace Elravo.Server.Shared.Rows
{
  /// <summary>
  /// Contains the information that the client gets as a response to a GetServerInfo message.
  /// There's a special row for this info, and its row GUID is always the same.
  /// </summary>
  [DBTable( "ServerInfo" )]
  public class ServerInfo : Row<ServerInfo>
  {
    public ServerInfo()
    {
      // Replaces the random GUID from the base constructor, so every ServerInfo instance refers to
      // the one reserved row.
      Guid = ServerInfoGuid;
    }

    /// <summary>
    /// The following row GUID is reserved for the database row that contains the server info
    /// </summary>
    public static readonly Guid ServerInfoGuid = new Guid( "{D3318C0D-E832-486e-8398-EF67051B3084}" );

    /// <summary>
    /// Display name of the server.
    /// </summary>
    public String DisplayName { get; set; }

    /// <summary>
    /// Version number of the database schema that the server uses.
    /// </summary>
    public int DbSchemaVersion { get; set; }
  }

}
