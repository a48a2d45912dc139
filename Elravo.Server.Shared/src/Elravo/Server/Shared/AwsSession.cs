/*
 * Adds a machine name to the server session and provides AwsPropertyDictionary, a name-keyed map
 * of PropertyValue entries that converts to and from Qml. A message's dictionary is read from the
 * child nodes of its "Properties" content node. Each child's tag becomes the key, its Type
 * attribute the data type, and its Value attribute the parsed value. AddToQml does the reverse,
 * writing one child per entry under a new "Properties" node with the type stored as an integer
 * attribute. Both directions parse and build values through AwsUtils, so a change to one value
 * type's text form in one direction has to be matched in the other.
 */
using System;
using AlteTec.Message;
using AlteTec.Processors;
using AlteTec.Rpc;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.Qml;

namespace Elravo.Server.Shared
{
  /// <summary>
  /// New class for the session object that the server uses.
  /// </summary>
  public class AwsSession : Session
  {
    /// <summary>
    /// The machine name
    /// </summary>
    public string MachineName { get; set; }
  }

  /// <summary>
  /// Lets callers write message.GetProperties(). Each call parses the message content again and
  /// returns a new dictionary instance.
  /// </summary>
  public static class RpcExtensions
  {
    public static AwsPropertyDictionary GetProperties( this RpcMessage aMessage )
    {
      return new AwsPropertyDictionary( aMessage );
    }
  }

  /// <summary>
  /// A dictionary that is encodeable within the Qml of CommandMessage-derived instances.
  /// </summary>
  public class AwsPropertyDictionary : System.Collections.Generic.Dictionary<String, PropertyValue>, IQmlDeserializable, IQmlSerializable
  {
    public AwsPropertyDictionary()
    {
    }

    /// <summary>
    /// Fills the dictionary from the message's "Properties" content node through ReadFromQml, so
    /// entries are filtered and converted exactly as that method does.
    /// </summary>
    public AwsPropertyDictionary( RpcMessage aMessage )
    {
      ReadFromQml( aMessage.Content["Properties"] );
    }

    /// <summary>
    /// Keys each entry by its Name through base.Add. A duplicate name in the list throws
    /// ArgumentException and a null name throws ArgumentNullException. Unlike Add(PropertyValue),
    /// an empty name is accepted.
    /// </summary>
    public AwsPropertyDictionary( System.Collections.Generic.List<PropertyValue> aProps )
    {
      foreach (PropertyValue prop in aProps)
      {
        base.Add( prop.Name, prop );
      }
    }

    /// <summary>
    /// Rejects a null or empty name before adding. A name that is already present still throws from
    /// the base Add, whereas ReadFromQml overwrites.
    /// </summary>
    public void Add( PropertyValue aValue )
    {
      if (String.IsNullOrEmpty( aValue.Name ))
      {
        throw new NullReferenceException( "The name of a property must not be null (or empty)" );
      }
      base.Add( aValue.Name, aValue );
    }

    /// <summary>
    /// IQmlDeserializable.ReadFromQml
    /// </summary>
    public void ReadFromQml( QmlElementNode aRoot )
    {
      QmlNodeList propertyNodes = aRoot.SelectNodes();

      // Nodes whose Type attribute is missing (read as -1) or outside the range 0 to just below
      // _Count are dropped.
      foreach (QmlElementNode propertyNode in propertyNodes)
      {
        int attrType = propertyNode.Attributes["Type", -1];
        if (attrType >= 0 && attrType < (int)PropertyType._Count)
        {
          PropertyValue propertyValue = new PropertyValue();

          propertyValue.Name = propertyNode.TagName;
          propertyValue.DataType = (PropertyType)attrType;

          string valueString = propertyNode.Attributes["Value"];

          // Integers, longs, booleans, enums and dates all go into ValueInteger, with a date kept
          // as its Ticks. A type with no case here leaves every value field at its default, yet
          // the entry is still stored below.
          switch (propertyValue.DataType)
          {
            case PropertyType.Blob:
              propertyValue.ValueBlob = (byte[])AwsUtils.ConvertValue( valueString, propertyValue.DataType );
              break;
            case PropertyType.Int:
            case PropertyType.Long:
            case PropertyType.Bool:
            case PropertyType.Enum:
              propertyValue.ValueInteger = Convert.ToInt64( AwsUtils.ConvertValue( valueString, propertyValue.DataType ) );
              break;
            case PropertyType.Date:
              propertyValue.ValueInteger = ( (DateTime)AwsUtils.ConvertValue( valueString, propertyValue.DataType ) ).Ticks;
              break;
            case PropertyType.Float:
              propertyValue.ValueFloat = (double)AwsUtils.ConvertValue( valueString, propertyValue.DataType );
              break;
            case PropertyType.String:
            case PropertyType.Guid:
              // A null conversion result becomes an empty string, so ValueText is never null for
              // String and Guid entries read here.
              propertyValue.ValueText = ( AwsUtils.ConvertValue( valueString, propertyValue.DataType ) ?? String.Empty ).ToString();
              break;
          }
          // The indexer overwrites, so a repeated tag name keeps the last node's value instead of
          // throwing.
          this[propertyValue.Name] = propertyValue;
        }
      }
    }

    /// <summary>
    /// IQmlSerializable.AddToQml
    /// </summary>
    public void AddToQml( QmlElementNode aNode )
    {
      // All entries go under one new "Properties" child of aNode, the same node name the
      // RpcMessage constructor reads back.
      QmlElementNode propManagerNode = new QmlElementNode("Properties");

      foreach( PropertyValue current in Values )
      {
        QmlElementNode currentValue = null;

        switch (current.DataType)
        {
          case PropertyType.Blob:
            currentValue = AwsUtils.CreateQmlValue( current.Name, current.DataType, current.ValueBlob );
            break;
          case PropertyType.Bool:
            // Only a stored 0 is written as "false"; any other integer, for example 2, is written
            // as "true".
            currentValue = AwsUtils.CreateQmlValue( current.Name, current.DataType, current.ValueInteger == 0L ? "false" : "true" );
            break;
          case PropertyType.Int:
          case PropertyType.Long:
            currentValue = AwsUtils.CreateQmlValue( current.Name, current.DataType, current.ValueInteger );
            break;
          case PropertyType.Date:
            // Dates are stored as ticks on read but written through AsDateTime(), and enums
            // through AsInt(), rather than straight from ValueInteger.
            currentValue = AwsUtils.CreateQmlValue( current.Name, current.DataType, current.AsDateTime() );
            break;
          case PropertyType.Enum:
            currentValue = AwsUtils.CreateQmlValue( current.Name, current.DataType, current.AsInt() );
            break;
          case PropertyType.Float:
            currentValue = AwsUtils.CreateQmlValue( current.Name, current.DataType, current.ValueFloat );
            break;
          case PropertyType.String:
          case PropertyType.Guid:
            currentValue = AwsUtils.CreateQmlValue( current.Name, current.DataType, current.ValueText );
            break;
        }

        // An entry whose DataType matches no case gets no node and is left out of the output.
        if (currentValue != null)
        {
          // Type holds the enum's integer value, which ReadFromQml checks against the range 0 to
          // _Count.
          currentValue.AddAttributes( "Type", ((int)current.DataType).ToString() );
          propManagerNode.AddNode( currentValue );
        }
      }

      aNode.AddNode( propManagerNode );
    }
  }
}
