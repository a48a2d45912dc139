/*
 * Connection states; the client sets Negotiating, then Connected after login succeeds.
 */
namespace AlteTec
{
  public enum ConnectionState
  {
    Unknown,
    Negotiating,
    Connected,
    Closed
  }
}
