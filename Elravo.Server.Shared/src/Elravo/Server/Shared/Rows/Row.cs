/*
 * Gives every database row class a GUID identity and reflection-built column metadata, with Qml
 * serialization and cloning driven by that metadata. A static constructor per TRowType scans the
 * subclass's own public instance properties once and records each supported one in a PropertyDict
 * shared by all rows of that type. AddToQml writes one child node per mapped property. ReadFromQml
 * converts child Value attributes back through AwsUtils. Clone copies each mapped property and
 * duplicates byte arrays. HiddenProperties lets a single instance drop named properties from its
 * serialized form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elravo.Utils;
using Elravo.Utils.Qml;

namespace Elravo.Server.Shared.Rows
{
  /// <summary>
  /// TRowType is the concrete subclass itself, as in Blob : Row&lt;Blob&gt;. It selects which class
  /// is scanned and gives each subclass its own static property table.
  /// </summary>
  public abstract class Row<TRowType> : IRow, IQmlSerializable, IQmlDeserializable, ICloneable
    where TRowType : class, new()
  {
    #region Guid property - pre-fetched

    public Guid Guid { get; set; }
    public string Id => Guid.ToString();
    private static readonly PropertyInfoEx sGuidProperty;

    public static PropertyInfoEx GuidProperty => sGuidProperty;

    #endregion

    #region Non Db properties

    /// <summary>
    /// AddToQml skips the names in this set. ReadFromQml still sets them if present, and Clone
    /// copies the set.
    /// </summary>
    public HashSet<string> HiddenProperties { get; private set; }

    /// <summary>
    /// The class properties that actually mirror a database value
    /// </summary>
    protected static PropertyDict sProperties;
    /// <summary>
    /// The class properties that actually mirror a database value
    /// </summary>
    public static PropertyDict Properties => sProperties;

    #endregion
    protected Row()
    {
      // Every new row gets a fresh random GUID. Subclass constructors or ReadFromQml may replace
      // it afterwards.
      Guid = Guid.NewGuid();
      HiddenProperties = new HashSet<string>();
    }

    /// <summary>
    /// Runs once per closed type, for example once for Row&lt;Lock&gt; and once for
    /// Row&lt;Blob&gt;. Guid is declared on this base class, so the scan misses it, and it is
    /// looked up here instead.
    /// </summary>
    static Row()
    {
      CreatePropertyInfo();
      PropertyInfo pi = typeof( Row<TRowType> ).GetProperty( "Guid", BindingFlags.Instance | BindingFlags.Public );
      sGuidProperty = new PropertyInfoEx( pi, PropertyType.Guid, System.Data.DbType.String );
    }

    #region Match class properties to database values

    /// <summary>
    /// Maps string, Guid, int, long, bool, DateTime, byte[], enum and double properties to column
    /// types; a property of any other type gets no entry and is neither serialized nor cloned. Int,
    /// Date and Enum are all stored as Int64.
    /// </summary>
    private static void CreatePropertyInfo()
    {
      PropertyDict propertyDict = new PropertyDict();

      // DeclaredOnly limits the scan to properties declared on TRowType itself. Guid, Id and
      // HiddenProperties from this base class therefore never become entries.
      PropertyInfo[] rowProperties = typeof( TRowType ).GetProperties( BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly );

      foreach (PropertyInfo propertyInfo in rowProperties)
      {
        PropertyInfoEx propertyInfoEx = null;

        if (propertyInfo.PropertyType == typeof( string ))
        {
          propertyInfoEx = new PropertyInfoEx( propertyInfo, PropertyType.String, System.Data.DbType.String );
        }
        else if (propertyInfo.PropertyType == typeof( Guid ))
        {
          propertyInfoEx = new PropertyInfoEx( propertyInfo, PropertyType.Guid, System.Data.DbType.String );
        }
        else if (propertyInfo.PropertyType == typeof( int ))
        {
          propertyInfoEx = new PropertyInfoEx( propertyInfo, PropertyType.Int, System.Data.DbType.Int64 );
        }
        else if (propertyInfo.PropertyType == typeof( long ))
        {
          propertyInfoEx = new PropertyInfoEx( propertyInfo, PropertyType.Long, System.Data.DbType.Int64 );
        }
        else if (propertyInfo.PropertyType == typeof( bool ))
        {
          propertyInfoEx = new PropertyInfoEx( propertyInfo, PropertyType.Bool, System.Data.DbType.Boolean );
        }
        else if (propertyInfo.PropertyType == typeof( DateTime ))
        {
          propertyInfoEx = new PropertyInfoEx( propertyInfo, PropertyType.Date, System.Data.DbType.Int64 );
        }
        else if (propertyInfo.PropertyType == typeof( byte[] ))
        {
          propertyInfoEx = new PropertyInfoEx( propertyInfo, PropertyType.Blob, System.Data.DbType.Binary );
        }
        else if (propertyInfo.PropertyType.IsEnum)
        {
          // The enum check comes after the exact type checks. Any enum, such as BlobType, maps to
          // Enum stored as Int64.
          propertyInfoEx = new PropertyInfoEx( propertyInfo, PropertyType.Enum, System.Data.DbType.Int64 );
        }
        else if (propertyInfo.PropertyType == typeof( double ))
        {
          propertyInfoEx = new PropertyInfoEx( propertyInfo, PropertyType.Float, System.Data.DbType.Double );
        }

        if (propertyInfoEx != null)
        {
          // A RowPropertyTypeAttribute applied exactly once adjusts flags such as HideIfNull
          // through Update.
          var attribs = propertyInfo.GetCustomAttributes( typeof( RowPropertyTypeAttribute ), false );
          if (attribs.Length == 1)
          {
            RowPropertyTypeAttribute rpt = attribs[0] as RowPropertyTypeAttribute;
            propertyInfoEx.Update( rpt );
          }
          propertyDict[propertyInfo.Name] = propertyInfoEx;
        }
      }
      // Assigned only once the dictionary is complete, so readers never see a partly built table.
      sProperties = propertyDict;
    }

    /// <summary>
    /// The static constructor normally sets sProperties, so the rebuild branch runs only if it is
    /// still null.
    /// </summary>
    public PropertyDict GetPropertyInfo()
    {
      if (sProperties != null)
      {
        return sProperties;
      }
      CreatePropertyInfo();
      return sProperties;
    }

    #endregion

    #region IQmlSerializable, IQmlDeserializable

    public void AddToQml( QmlElementNode aNode )
    {
      String rowName = GetType().Name;
      // The node is named after the runtime type, for example "Lock", and carries the GUID as an
      // attribute rather than as a child.
      QmlElementNode rowNode = new QmlElementNode( rowName, "Guid", Guid.ToString() );

      PropertyDict propertyDict = GetPropertyInfo();

      foreach (PropertyInfoEx propertyInfoEx in propertyDict.Values)
      {
        var propertyInfo = propertyInfoEx.PropertyInfo;

        if (!HiddenProperties.Contains( propertyInfo.Name ))
        {
          Object value = propertyInfo.GetValue( this, null );
          // A null value is still written unless the property is marked HideIfNull, as
          // PropertyDefinition.DefaultBlob is.
          if ((value != null) || !propertyInfoEx.HideIfNull)
          {
            rowNode.AddNode( AwsUtils.CreateQmlValue( propertyInfoEx.PropertyInfo.Name, propertyInfoEx.Type, value ) );
          }
        }
      }
      aNode.AddNode( rowNode );
    }

    public void ReadFromQml( QmlElementNode aNode )
    {
      // A missing Guid attribute keeps the current GUID, because the current value is passed as
      // the default.
      Guid = new Guid( aNode.Attributes["Guid", Guid.ToString()] );

      PropertyDict propertyDict = GetPropertyInfo();

      foreach (QmlNode child in aNode.Nodes)
      {
        if (child is QmlElementNode)
        {
          QmlElementNode elementNode = child as QmlElementNode;

          // ignore child elements, those are contained properties that are NYI
          if (elementNode.Nodes.Count <= 0)
          {
            string value = elementNode.Attributes["Value"];

            // Each leaf tag is looked up by name in this type's table, so tags are expected to
            // match mapped property names. Guid is not in this table; it travels as an attribute.
            PropertyInfoEx ppe = propertyDict[elementNode.TagName];
            PropertyInfo pi = ppe.PropertyInfo;

            // Conversion uses only the PropertyType recorded for the property, the same type
            // AddToQml used when writing it.
            Object v = AwsUtils.ConvertValue( value, ppe.Type );
            pi.SetValue( this, v, null );
          }
        }
      }
    }
    #endregion

    #region Clone
    public virtual Object Clone()
    {
      // Needs a public parameterless constructor on the runtime type. The clone's fresh GUID is
      // then replaced with this row's.
      Row<TRowType> clone = GetType().GetConstructor( Type.EmptyTypes ).Invoke( null ) as Row<TRowType>;
      clone.Guid = Guid;

      PropertyDict props = GetPropertyInfo();
      foreach (PropertyInfoEx propEx in props.Values)
      {
        PropertyInfo pi = propEx.PropertyInfo;
        switch (propEx.Type)
        {
          // Byte arrays are copied into new arrays so the clone and the original share no buffer.
          // Every other mapped type is a value type or an immutable string, so direct assignment
          // is enough.
          case PropertyType.Blob:
            {
              byte[] data = pi.GetValue( this, null ) as byte[];

              if (data == null)
              {
                pi.SetValue( clone, null, null );
              }
              else
              {
                byte[] newValue = new byte[data.Length];
                Array.Copy( data, newValue, data.Length );
                pi.SetValue( clone, newValue, null );
              }
              break;
            }
          default:
            {
              pi.SetValue( clone, pi.GetValue( this, null ), null );
              break;
            }
        }
      }

      // The hidden set is copied rather than shared, so hiding a property on the clone leaves the
      // original unchanged.
      clone.HiddenProperties.UnionWith( HiddenProperties );

      return clone;
    }
    #endregion
  }

}
