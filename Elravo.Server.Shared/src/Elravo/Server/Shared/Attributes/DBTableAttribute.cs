using System;

namespace Elravo.Server.Shared.Attributes
{
  /// <summary>
  /// Names the database table that holds the rows of the class.
  /// </summary>
  [AttributeUsage( AttributeTargets.Class, AllowMultiple = false )]
  public class DBTableAttribute : Attribute
  {
    /// <summary>
    /// Gets the name of the table.
    /// </summary>
    /// <value>The table name.</value>
    public string TableName { get; private set; }

    /// <summary>
    /// Initializes a new instance of the DBTableAttribute class.
    /// </summary>
    /// <param name="aTableName">The name of the table.</param>
    public DBTableAttribute( string aTableName )
    {
      TableName = aTableName;
    }
  }
}
