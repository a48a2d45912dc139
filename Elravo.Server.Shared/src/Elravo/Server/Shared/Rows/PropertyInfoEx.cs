using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Elravo.Server.Shared.Rows
{
  /// <summary>
  /// Holds information about a references row property.
  /// </summary>
  public class PropertyInfoEx
  {
    /// <summary>
    /// Gets or sets the property info.
    /// </summary>
    /// <value>The property info.</value>
    public PropertyInfo PropertyInfo { get; set; }

    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    /// <value>The type.</value>
    public PropertyType Type { get; set; }

    /// <summary>
    /// Gets or sets the type of the db.
    /// </summary>
    /// <value>The type of the db.</value>
    public DbType DbType { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is calculated.
    /// </summary>
    /// <value><c>true</c> if this instance is calculated; otherwise, <c>false</c>.</value>
    public bool IsCalculated { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [hide if null].
    /// </summary>
    /// <value><c>true</c> if [hide if null]; otherwise, <c>false</c>.</value>
    public bool HideIfNull { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the value of this property is attached to the row.
    /// </summary>
    /// <value><c>true</c> if the value attached; otherwise, <c>false</c>.</value>
    public bool IsAttached { get; set; }

    /// <summary>
    /// Gets the name of the property.
    /// </summary>
    /// <value>The name.</value>
    public string Name { get { return PropertyInfo.Name; } }

    /// <summary>
    /// Initializes a new instance of the <see cref="PropertyInfoEx"/> class.
    /// </summary>
    /// <param name="aPropInfo">The property info.</param>
    /// <param name="aType">Type of the property's value.</param>
    /// <param name="aDbType">Type of the database column.</param>
    public PropertyInfoEx( PropertyInfo aPropInfo, PropertyType aType, DbType aDbType )
    {
      // Name reads PropertyInfo.Name, so a null PropertyInfo makes Name throw.
      PropertyInfo = aPropInfo;
      Type = aType;
      DbType = aDbType;
      // Every instance starts with the default flags. A caller with an attribute calls Update
      // afterwards to override them.
      Update( RowPropertyTypeAttribute.Default );
    }

    /// <summary>
    /// Updates the specified type.
    /// </summary>
    /// <param name="aValue">The type information.</param>
    public void Update( RowPropertyTypeAttribute aValue )
    {
      // Overwrites all three flags at once, so earlier settings are not merged. The argument must
      // not be null.
      IsAttached = aValue.IsAttached;
      HideIfNull = aValue.HideIfNull;
      IsCalculated = aValue.IsCalculated;
    }

  }

  /// <summary>
  /// Holds all property infos by their name.
  /// </summary>
  public class PropertyDict : Dictionary<string, PropertyInfoEx>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PropertyDict"/> class.
    /// </summary>
    public PropertyDict() { }
  }
}
