using System;
using System.Collections.Generic;
using AlteTec.Message;
using Elravo.Server.Shared.Interfaces;
using Elravo.Server.Shared.Rows;
using QuataTro.Licensing;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;

namespace Elravo.Server.Shared
{
  /// <summary>
  /// Collection of utility methods for common AWS tasks.
  /// </summary>
  public static class AwsUtils
  {
    /// <summary>
    /// Generates the password's hash as sent to and stored at the InsightServer.
    /// </summary>
    /// <param name="aUserName">Name of the user.</param>
    /// <param name="aPassword">The password in clear text.</param>
    /// <param name="aSalt">The salt value as sent by the server.</param>
    /// <param name="aPasswordIsPrehashed">If the given password has already been hashed once, this has to 
    /// be set to <c>true</c> in order to prevent the method from hashing it a second time.</param>
    /// <returns>The the generated hash</returns>
    public static string GetPasswordHash( string aUserName, string aPassword, string aSalt, bool aPasswordIsPrehashed )
    {
      // The stored hash is two MD5 rounds: first over the clear password, then over
      // "user_firsthash_salt". A caller that already holds the first-round hash sets the prehashed
      // flag so it is not hashed twice.
      if( !aPasswordIsPrehashed )
      {
        // The hex text is upper-cased because the second round hashes this text, and "ab12" and
        // "AB12" would give different results.
        aPassword = CryptoUtils.GetHashAsString( HashType.MD5, aPassword ).ToUpper();
      }
      else
      {
        // A null or empty prehashed value becomes an empty middle segment instead of failing on
        // ToUpper.
        aPassword = string.IsNullOrEmpty( aPassword ) ? string.Empty : aPassword.ToUpper();
      }

      // The user name is lower-cased, so "Bob" and "bob" give the same hash. For example, user
      // "Bob" with salt "S1" hashes "bob_<FIRSTHASH>_S1". A null user name throws here.
      string lToHash = string.Format( "{0}_{1}_{2}", aUserName.ToLower(), aPassword, aSalt );
      // The result is upper-case hex, the same form as the first round.
      return CryptoUtils.GetHashAsString( HashType.MD5, lToHash ).ToUpper();
    }

    /// <summary>
    /// Gets the given element container from a message and builds a row list from it.
    /// </summary>
    /// <typeparam name="TRowType">The type of the rows to build.</typeparam>
    /// <param name="aMessage">The message to read from.</param>
    /// <param name="aContainerPath">The xml or qml path to the element container in the message.</param>
    /// <param name="aElementTag">The tag of the element</param>
    /// <returns>the list of rows</returns>
    public static List<TRowType> GetRows<TRowType>( RpcMessage aMessage, string aContainerPath, string aElementTag ) where TRowType : Row<TRowType>, new()
    {
      // This overload reads from the message content, so the message must not be null.
      return GetRows<TRowType>( aMessage.Content, aContainerPath, aElementTag );
    }

    /// <summary>
    /// Gets the given element container from a message and builds a row list from it.
    /// </summary>
    /// <typeparam name="TRowType">The type of the rows to build.</typeparam>
    /// <param name="aRootNode">Root node to read from.</param>
    /// <param name="aContainerPath">The xml or qml path to the element container in the root node.</param>
    /// <param name="aElementTag">The tag of the element</param>
    /// <returns></returns>
    public static List<TRowType> GetRows<TRowType>( QmlElementNode aRootNode, string aContainerPath, string aElementTag ) where TRowType : Row<TRowType>, new()
    {
      var lRows = new List<TRowType>();

      // Only a null tag falls back to the row type's class name. An empty tag is kept and used as
      // given.
      if( aElementTag == null )
        aElementTag = typeof( TRowType ).Name;

      // With no container path, the tag is looked up directly under the root; otherwise the path
      // is "container/tag". No match gives an empty list, never null.
      QmlNodeList lNodes = aRootNode.SelectNodes( string.IsNullOrEmpty( aContainerPath ) ? aElementTag : $"{aContainerPath}/{aElementTag}" );
      foreach( var lNode in lNodes )
      {
        // Each node gets a fresh row, because ReadFromQml fills in the instance it is called on.
        var lRow = new TRowType();
        lRow.ReadFromQml( lNode );
        lRows.Add( lRow );
      }

      return lRows;
    }

    /// <summary>
    /// Gets the row described by the given element node.
    /// </summary>
    /// <typeparam name="TRowType">The type of row to build.</typeparam>
    /// <param name="aMessage">The message to read from.</param>
    /// <returns>the row</returns>
    public static TRowType GetRow<TRowType>( RpcMessage aMessage ) where TRowType : Row<TRowType>, new()
    {
      // With a null path and tag, the element is named after the row type and sits directly under
      // the message content.
      return GetRow<TRowType>( aMessage, null, null );
    }

    /// <summary>
    /// Gets the row described by the given element node.
    /// </summary>
    /// <typeparam name="TRowType">The type of row to build.</typeparam>
    /// <param name="aMessage">The message to read from.</param>
    /// <param name="aContainerPath">The xml or qml path to the element node in the message.</param>
    /// <param name="aElementTag">The tag of the element.</param>
    /// <returns>the row</returns>
    public static TRowType GetRow<TRowType>( RpcMessage aMessage, string aContainerPath, string aElementTag ) where TRowType : Row<TRowType>, new()
    {
      return GetRow<TRowType>( aMessage.Content, aContainerPath, aElementTag );
    }

    /// <summary>
    /// Gets the row described by the given element node.
    /// </summary>
    /// <typeparam name="TRowType">The type of row to build.</typeparam>
    /// <param name="aRoot">The root node to read from.</param>
    /// <param name="aContainerPath">The xml or qml path to the element node in the root node.</param>
    /// <param name="aElementTag">The tag of the element.</param>
    /// <returns>The row.</returns>
    public static TRowType GetRow<TRowType>( QmlElementNode aRoot, string aContainerPath, string aElementTag ) where TRowType : Row<TRowType>, new()
    {
      if( aElementTag == null )
        aElementTag = typeof( TRowType ).Name;

      QmlElementNode lNode = aRoot.SelectSingleNode( string.IsNullOrEmpty( aContainerPath ) ? aElementTag : $"{aContainerPath}/{aElementTag}" );
      // TRowType is a Row subclass and so a reference type, so a missing node returns null rather
      // than an empty row.
      if( lNode == null )
        return default( TRowType );

      var lRow = new TRowType();
      lRow.ReadFromQml( lNode );
      return lRow;
    }
    /// <summary>
    /// Creates the QML element node for the given value. The type of the value depends on the given data type.
    /// </summary>
    /// <param name="aName">The name of the property value element to create.</param>
    /// <param name="aDataType">Type of the data.</param>
    /// <param name="aValue">The value.</param>
    /// <returns>the QML element node</returns>
    public static QmlElementNode CreateQmlValue( string aName, PropertyType aDataType, object aValue )
    {
      // Null values get a per-type encoding: empty text for Blob, Enum and the default case, and
      // "0" ticks for Date. ConvertValue reads these back as null, 0 and tick 0.
      switch( aDataType )
      {
        case PropertyType.Blob:
          // The value must really be a byte[]; any other type throws InvalidCastException.
          return new QmlElementNode( aName, "Value", aValue != null ? Convert.ToBase64String( (byte[])aValue ) : string.Empty );

        case PropertyType.Enum:
          return new QmlElementNode( aName, "Value", aValue != null ? ( (int)aValue ).ToString() : string.Empty );

        case PropertyType.Date:
          // Raw ticks are written without any kind conversion, and ConvertValue reads them back as
          // UTC.
          return new QmlElementNode( aName, "Value", aValue != null ? ( (DateTime)aValue ).Ticks.ToString() : "0" );

        default:
          return new QmlElementNode( aName, "Value", aValue != null ? aValue.ToString() : string.Empty );
      }
    }

    /// <summary>
    /// Converts the value read from an xml into the type requested.
    /// </summary>
    /// <param name="aValue">The value to convert.</param>
    /// <param name="aType">the target type</param>
    /// <returns>the converted value</returns>
    public static object ConvertValue( string aValue, PropertyType aType )
    {
      // Null or empty input yields the type's zero value, or null for Blob. Non-empty text that
      // doesn't parse throws FormatException or OverflowException.
      switch( aType )
      {
        case PropertyType.Bool:
          if( string.IsNullOrEmpty( aValue ) )
            return false;
          // Only "1", "on" and "true" count as true, in any case. Any other text, such as "yes",
          // is false.
          aValue = aValue.ToLower();
          return aValue == "1" || aValue == "on" || aValue == "true";

        case PropertyType.Int:
          return string.IsNullOrEmpty( aValue ) ? 0 : Convert.ToInt32( aValue );

        case PropertyType.Long:
          return string.IsNullOrEmpty( aValue ) ? 0L : Convert.ToInt64( aValue );

        case PropertyType.Date:
          // Ticks are taken as UTC. Empty input gives tick 0, which is DateTime.MinValue with Utc
          // kind.
          return string.IsNullOrEmpty( aValue ) ? new DateTime( 0L, DateTimeKind.Utc ) : new DateTime( Convert.ToInt64( aValue ), DateTimeKind.Utc );

        case PropertyType.Guid:
          return string.IsNullOrEmpty( aValue ) ? Guid.Empty : new Guid( aValue );

        case PropertyType.Blob:
          return !string.IsNullOrEmpty( aValue ) ? Convert.FromBase64String( aValue ) : null;

        case PropertyType.Enum:
          // An enum comes back as a boxed int, not as the enum type, so callers must cast.
          return string.IsNullOrEmpty( aValue ) ? 0 : Convert.ToInt32( aValue );

        case PropertyType.Float:
          // Parsing uses the current culture, so a comma or dot decimal separator depends on the
          // machine.
          return string.IsNullOrEmpty( aValue ) ? 0.0 : Convert.ToDouble( aValue );

        // String and all other types pass through unchanged, and null stays null.
        default:
          return aValue;
      }
    }

    /// <summary>
    /// Reads a string containing multiple guids seperated by semicolons and makes a guid list out of it.
    /// </summary>
    /// <param name="aGuidString">The string to parse.</param>
    /// <returns>The guid list.</returns>
    public static List<Guid> GetGuidsFromString( string aGuidString )
    {
      // Null or empty input gives an empty list. Tokens that are not Guids are dropped silently,
      // and duplicates are kept, so "x;<guid>;<guid>" gives two entries.
      var lLicenseGuids = new List<Guid>();
      if( !string.IsNullOrEmpty( aGuidString ) )
      {
        string[] lGuids = StringUtils.SplitAndTrim( aGuidString, ";" );

        foreach( string lGuid in lGuids )
        {
          try
          {
            lLicenseGuids.Add( new Guid( lGuid ) );
          }
          catch( Exception )
          {
          }
        }
      }
      return lLicenseGuids;
    }

    /// <summary>
    /// Parses the semicolon-separated list first, so invalid entries simply don't count.
    /// </summary>
    public static RightLevel GetMaximumRightLevelForLicenses( string aLicensesGuid )
    {
      return GetMaximumRightLevelForLicenses( GetGuidsFromString( aLicensesGuid ) );
    }

    public static RightLevel GetMaximumRightLevelForLicenses( IEnumerable<Guid> aLicensesGuid )
    {
      // Starts at NoRight, and only the viewer and multi-user licenses raise it. A level is
      // replaced only when the current one is not above the license's level, so the order of
      // licenses doesn't change the result.
      var lHighestRightLevel = RightLevel.NoRight;
      foreach( var lEntry in aLicensesGuid )
      {
        if( lEntry == LicenseGlobals.DraftViewerGuid && lHighestRightLevel <= RightLevel.Guest )
          lHighestRightLevel = RightLevel.Guest;

        if( lEntry == LicenseGlobals.DraftMultiUserGuid && lHighestRightLevel <= RightLevel.Admin )
          lHighestRightLevel = RightLevel.Admin;
      }
      return lHighestRightLevel;
    }
  }
}
