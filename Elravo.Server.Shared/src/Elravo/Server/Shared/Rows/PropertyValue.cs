using System;
using Elravo.Server.Shared.Interfaces;
using Elravo.Utils.Qml;
using Elravo.Server.Shared.Attributes;


namespace Elravo.Server.Shared.Rows
{
  /// <summary>
  /// Represents a PropertyValue
  /// </summary>
  [DBTable( "PropertyValues" )]
  public class PropertyValue : Row<PropertyValue>
  {
    /// <summary>
    /// The id 
    /// </summary>
    public Guid IdDefinition { get; set; }
    /// <summary>
    /// IdDefinition property which returns the data describing the IdDefinition property
    /// </summary>
    public static PropertyInfoEx IdDefinitionProperty { get { return Properties["IdDefinition"]; } }

        /// <summary>
        /// The guid to reference an object
        /// </summary>
        /// <remarks>This can be used to reference:
    /// * aws assets, see Asset.Id
    /// * elravo objects see ElravoObjects.Id</remarks>
        public Guid IdLink1 { get; set; }
        /// <summary>
        /// IdLink1 property which returns the data describing the IdLink1 property
        /// </summary>
        public static PropertyInfoEx IdLink1Property { get { return Properties["IdLink1"]; } }

        /// <summary>
        /// The guid to reference an object
        /// </summary>
        /// <remarks>This can be used to reference:
    /// * aws assets, see Asset.Id
    /// * elravo objects see ElravoObjects.Id</remarks>
        public Guid IdLink2 { get; set; }
        /// <summary>
        /// IdLink2 property which returns the data describing the IdLink2 property
        /// </summary>
        public static PropertyInfoEx IdLink2Property { get { return Properties["IdLink2"]; } }

        /// <summary>
        /// The guid to reference an object
        /// </summary>
        /// <remarks>This can be used to reference:
    /// * aws assets, see Asset.Id
    /// * elravo objects see ElravoObjects.Id</remarks>
        public Guid IdLink3 { get; set; }
        /// <summary>
        /// IdLink3 property which returns the data describing the IdLink3 property
        /// </summary>
        public static PropertyInfoEx IdLink3Property { get { return Properties["IdLink3"]; } }
                
        
        /// <summary>
        /// a value
        /// </summary>
        public long ValueInteger { get; set; }
        /// <summary>
        /// ValueInteger property which returns the data describing the ValueInteger property
        /// </summary>
        public static PropertyInfoEx ValueIntegerProperty { get { return Properties["ValueInteger"]; } }
                
        
        /// <summary>
        /// a value
        /// </summary>
        public double ValueFloat { get; set; }
        /// <summary>
        /// ValueFloat property which returns the data describing the ValueFloat property
        /// </summary>
        public static PropertyInfoEx ValueFloatProperty { get { return Properties["ValueFloat"]; } }
                
        
        /// <summary>
        /// a value
        /// </summary>
        public string ValueText { get; set; }
        /// <summary>
        /// ValueText property which returns the data describing the ValueText property
        /// </summary>
        public static PropertyInfoEx ValueTextProperty { get { return Properties["ValueText"]; } }
                
        
        /// <summary>
        /// a value, mostly used for storing actual text of a script asset
        /// </summary>
        public byte[] ValueBlob { get; set; }
        /// <summary>
        /// ValueBlob property which returns the data describing the ValueBlob property
        /// </summary>
        public static PropertyInfoEx ValueBlobProperty { get { return Properties["ValueBlob"]; } }


    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    [RowPropertyType( IsCalculated = true )]
    public string Name { get; set; }

    /// <summary>
    /// Gets the type of the property value data.
    /// </summary>
    /// <value>The property value data data.</value>
    [RowPropertyType( IsCalculated = true )]
    public PropertyType DataType { get; set; }

    /// <summary>
    /// Returns the value of the referenced PropertyDefinition as string.
    /// </summary>
    /// <remarks>
    /// This method makes no attempt to validate the type of the referenced 
    /// PropertyDefinition.
    /// </remarks>
    public string AsString() { return ValueText; }

    /// <summary>
    /// Null text reads as Guid.Empty. Text that is not a Guid throws FormatException.
    /// </summary>
    public Guid AsGuid() { return new Guid( ValueText ?? Guid.Empty.ToString() ); }

    /// <summary>
    /// Only exactly 1 is true, so a stored 2 reads as false.
    /// </summary>
    public bool AsBool() { return ValueInteger == 1L; }
    /// <summary>
    /// Ticks are always read as UTC, matching SetDateTime's conversion.
    /// </summary>
    public DateTime AsDateTime() { return new DateTime( ValueInteger, DateTimeKind.Utc ); }
    /// <summary>
    /// The cast is unchecked by default and truncates out-of-range values, for example 4294967297
    /// gives 1.
    /// </summary>
    public int AsInt() { return (int)ValueInteger; }
    public long AsLong() { return ValueInteger; }
    public double AsFloat() { return ValueFloat; }

    /// <summary>
    /// The parameterless constructor is required by the new() constraint used in AwsUtils.GetRows.
    /// </summary>
    public PropertyValue() { }
    /// <summary>
    /// Name is a calculated property and is only filled in here or by its setter.
    /// </summary>
    public PropertyValue( string aName ) : this() { Name = aName; }
    public PropertyValue( string aName, Guid aValue ) : this( aName ) { SetGuid( aValue ); }
    public PropertyValue( string aName, string aValue ) : this( aName ) { SetText( aValue ); }
    public PropertyValue( string aName, bool aValue ) : this( aName ) { SetBoolean( aValue ); }
    public PropertyValue( string aName, DateTime aValue ) : this( aName ) { SetDateTime( aValue ); }
    public PropertyValue( string aName, double aValue ) : this( aName ) { SetFloat( aValue ); }
    public PropertyValue( string aName, int aValue ) : this( aName ) { SetInt( aValue ); }
    public PropertyValue( string aName, long aValue ) : this( aName ) { SetLong( aValue ); }
    public PropertyValue( string aName, byte[] aValue ) : this( aName ) { SetBlob( aValue ); }

    /// <summary>
    /// Each setter clears the unused slots so only one slot holds the value. DataType tells readers
    /// which slot that is.
    /// </summary>
    public void SetGuid( Guid aValue )
    {
      DataType = PropertyType.Guid;
      // Guids are stored as text in ValueText, which is what AsGuid parses.
      ValueText = aValue.ToString();
      ValueBlob = null;
      ValueInteger = 0L;
      ValueFloat = 0.0d;
    }

    public void SetText( string aValue )
    {
      DataType = PropertyType.String;
      ValueText = aValue;
      ValueBlob = null;
      ValueInteger = 0L;
      ValueFloat = 0.0d;
    }

    public void SetBoolean( bool aValue )
    {
      DataType = PropertyType.Bool;
      ValueText = null;
      ValueBlob = null;
      // true is stored as 1 and false as 0, which is what AsBool expects.
      ValueInteger = aValue ? 1 : 0;
      ValueFloat = 0.0d;
    }


    public void SetDateTime( DateTime aValue )
    {
      DataType = PropertyType.Date;
      ValueText = null;
      ValueBlob = null;
      // Local times are converted to UTC before taking ticks. Unspecified times are taken as they
      // are, as if already UTC. For example, Local 12:00 at UTC+2 stores the ticks of 10:00.
      ValueInteger = ( aValue.Kind == DateTimeKind.Local ? aValue.ToUniversalTime() : aValue ).Ticks;
      ValueFloat = 0.0d;
    }

    public void SetFloat( double aValue )
    {
      DataType = PropertyType.Float;
      ValueText = null;
      ValueBlob = null;
      ValueInteger = 0L;
      ValueFloat = aValue;
    }

    public void SetInt( int aValue )
    {
      DataType = PropertyType.Int;
      ValueText = null;
      ValueBlob = null;
      // The int is widened into the long slot, and AsInt narrows it back without loss.
      ValueInteger = aValue;
      ValueFloat = 0.0d;
    }

    public void SetLong( long aValue )
    {
      DataType = PropertyType.Long;
      ValueText = null;
      ValueBlob = null;
      ValueInteger = aValue;
      ValueFloat = 0.0d;
    }

    public void SetEnumValue( int aValue )
    {
      // Enums share the integer slot with Int and Long, and only DataType tells them apart.
      DataType = PropertyType.Enum;
      ValueText = null;
      ValueBlob = null;
      ValueInteger = aValue;
      ValueFloat = 0.0d;
    }

    public void SetBlob( byte[] aValue )
    {
      DataType = PropertyType.Blob;
      ValueText = null;
      // The array reference itself is stored, so later changes to the caller's array show up in
      // this row.
      ValueBlob = aValue;
      ValueInteger = 0L;
      ValueFloat = 0.0d;
    }
  }
}
