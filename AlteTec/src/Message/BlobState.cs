using AlteTec.Processors;
using Elravo.Utils.StaticUtils;

namespace AlteTec.Message
{
  /// <summary>
  /// Sent as a byte, so the numbers are part of the wire format.
  /// </summary>
  public enum BlobState : byte
  {
    //No - do not touch numbers!
    NotFound = 0,
    AccessDenied = 1,
    NotChanged = 2,
    DataIncluded = 3
  }

}
