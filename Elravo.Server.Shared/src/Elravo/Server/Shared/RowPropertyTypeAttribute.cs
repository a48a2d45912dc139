using System;

namespace Elravo.Server.Shared
{
  /// <summary>
  /// Marks a row property. PropertyInfoEx.Update copies its three flags.
  /// </summary>
  public class RowPropertyTypeAttribute : Attribute
  {
    /// <summary>
    /// Shared instance for properties without the attribute. Its setters are public, so changing it
    /// changes every PropertyInfoEx created afterwards.
    /// </summary>
    private static readonly RowPropertyTypeAttribute sDefault = new RowPropertyTypeAttribute();

    /// <summary>
    /// Gets the default RowPropertyTypeAttribute instance.
    /// </summary>
    /// <value>The default instance.</value>
    public static RowPropertyTypeAttribute Default { get { return sDefault; } }

    /// <summary>
    /// Gets or sets a value indicating whether [read only].
    /// </summary>
    /// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
    public bool IsCalculated { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is nullable.
    /// </summary>
    /// <value><c>true</c> if this instance is nullable; otherwise, <c>false</c>.</value>
    public bool HideIfNull { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is loaded.
    /// </summary>
    /// <value><c>true</c> if this instance is loaded; otherwise, <c>false</c>.</value>
    public bool IsAttached { get; set; }

    /// <summary>
    /// Initializes a new instance of the RowPropertyTypeAttribute class.
    /// </summary>
    /// <remarks>Defaults to a non nullable property.</remarks>
    public RowPropertyTypeAttribute()
    {
      // All flags off describes a plain stored property.
      IsCalculated = false;
      HideIfNull = false;
      IsAttached = false;
    }
  }
}
