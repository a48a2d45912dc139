/*
 * Delegate for handlers that receive an RPC request context.
 */
using System.Security.Cryptography;

namespace AlteTec
{
    #region RequestHandler
    public delegate void RequestHandler(Rpc.RequestContext aContext);
    #endregion
}
