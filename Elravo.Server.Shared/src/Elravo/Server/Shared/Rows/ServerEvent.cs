/*
 * Describes one row of the ServerEvents table. The Row base class reflects these declared public
 * properties into a static map the first time the type is used, and each static accessor below
 * fetches its entry from that map by property name.
 */
using System;
using Elravo.Server.Shared.Attributes;

namespace Elravo.Server.Shared.Rows
{
  [DBTable( "ServerEvents" )]
  public class ServerEvent : Row<ServerEvent>
  {
    #region Type property - pre-fetched
    /// <summary>
    /// The property name EventType, not the region title, is the key used in the map below.
    /// </summary>
    public ServerEventType EventType { get; set; }
    /// <summary>
    /// Enum properties map to PropertyType.Enum and are stored in an Int64 column.
    /// </summary>
    public static PropertyInfoEx ServerEventTypeProperty => Properties["EventType"];
    #endregion
    #region Timestamp property - pre-fetched
    /// <summary>
    /// DateTime maps to PropertyType.Date and is likewise stored as Int64.
    /// </summary>
    public DateTime Timestamp { get; set; }
    public static PropertyInfoEx TimestampProperty => Properties["Timestamp"];
    #endregion
    #region IdUser property - pre-fetched
    /// <summary>
    /// Guid properties map to PropertyType.Guid with a string column.
    /// </summary>
    public Guid IdUser { get; set; }
    public static PropertyInfoEx IdUserProperty => Properties["IdUser"];
    #endregion
    #region IdProject property - pre-fetched
    public Guid IdProject { get; set; }
    public static PropertyInfoEx IdProjectProperty => Properties["IdProject"];
    #endregion
    #region Message property - pre-fetched
    public String Message { get; set; }
    public static PropertyInfoEx MessageProperty => Properties["Message"];
    #endregion
    #region CustomData property - pre-fetched
    public String CustomData { get; set; }
    public static PropertyInfoEx CustomDataProperty => Properties["CustomData"];
    #endregion
  }
}
