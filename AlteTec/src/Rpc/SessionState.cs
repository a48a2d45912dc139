/*
 * Possible states of a session in the Rpc namespace.
 */
namespace AlteTec.Rpc
{
  #region SessionState enum
  public enum SessionState
  {
    Active,
    OnDeadList,
    ToBeInvalidated
  }
  #endregion
}
