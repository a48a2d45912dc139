/*
 * Maps the "Blobs" table to a row holding a blob's type, fingerprint, size and raw bytes. Each
 * static accessor looks up the column metadata that Row<Blob> builds by reflection, keyed by the
 * property name. Renaming a property therefore means changing its lookup string too.
 */
using Elravo.Server.Shared.Attributes;

namespace Elravo.Server.Shared.Rows
{
  /// <summary>
  /// Class for a blob table.
  /// </summary>
  [DBTable( "Blobs" )]
  public class Blob : Row<Blob>
  {
    #region Type property - pre-fetched
    public BlobType BlobType { get; set; }
    public static PropertyInfoEx BlobTypeProperty => Properties["BlobType"];
    #endregion
    #region FingerPrint property - pre-fetched
    public string FingerPrint { get; set; }
    public static PropertyInfoEx FingerPrintProperty => Properties["FingerPrint"];
    #endregion
    #region Size property - pre-fetched
    public int Size { get; set; }
    public static PropertyInfoEx SizeProperty => Properties["Size"];
    #endregion

    #region BlobData
    public byte[] BlobData { get; set; }
    public static PropertyInfoEx BlobDataProperty => Properties["BlobData"];
    #endregion

  }

}
