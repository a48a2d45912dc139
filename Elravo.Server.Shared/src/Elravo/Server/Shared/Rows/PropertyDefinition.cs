/*
 * Maps the "PropertyDefinitions" table to a row describing a named property: its value type, what
 * it is associated with, and a default given as text or as a GUID. An extra DefaultBlob holds
 * bytes that are not a stored column of their own.
 */
using Elravo.Server.Shared.Attributes;

namespace Elravo.Server.Shared.Rows
{
  [DBTable( "PropertyDefinitions" )]
  public class PropertyDefinition : Row<PropertyDefinition>
  {
    #region Name property - pre-fetched
    public string PropertyName { get; set; }
    public static PropertyInfoEx PropertyNameProperty
    {
      get
      {
        return Properties["PropertyName"];
      }
    }
    #endregion
    #region ValueType property - pre-fetched
    public PropertyType ValueType { get; set; }
    public static PropertyInfoEx ValueTypeProperty
    {
      get
      {
        return Properties["ValueType"];
      }
    }
    #endregion
    #region AssociatedTo property - pre-fetched
    public PropertyAssociation AssociatedTo { get; set; }
    public static PropertyInfoEx AssociatedToProperty
    {
      get
      {
        return Properties["AssociatedTo"];
      }
    }
    #endregion
    #region DefaultValue property - pre-fetched
    public string DefaultValue { get; set; }
    public static PropertyInfoEx DefaultValueProperty
    {
      get
      {
        return Properties["DefaultValue"];
      }
    }
    #endregion
    #region IdBlobDefault property - pre-fetched
    public System.Guid IdBlobDefault { get; set; }
    public static PropertyInfoEx IdBlobDefaultProperty
    {
      get
      {
        return Properties["IdBlobDefault"];
      }
    }
    #endregion

    #region DefaultBlob
    /// <summary>
    /// HideIfNull makes Row.AddToQml omit this node while the array is null. These flags reach the
    /// column metadata through PropertyInfoEx.Update in CreatePropertyInfo.
    /// </summary>
    [RowPropertyType( IsCalculated = true, HideIfNull = true )]
    public byte[] DefaultBlob { get; set; }
    #endregion

    /// <summary>
    /// Row.Clone finds this parameterless constructor through Type.EmptyTypes. The base constructor
    /// gives each new instance a fresh GUID.
    /// </summary>
    public PropertyDefinition()
    {
    }
  }
}
