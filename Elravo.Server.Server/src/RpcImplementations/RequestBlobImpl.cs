using System;

using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.Server.Shared.Rows;

namespace Elravo.Server.Server.RpcImplementations
{
    /// <summary>
    /// Answers a blob request (project icon, partitioning colouring) from the Blob rows with a
    /// BlobDataMessage; a client that sends the fingerprint of the current data gets NotChanged.
    /// </summary>
    public class RequestBlobImpl : ServerRpcImplementation
    {
        public RequestBlobImpl(RequestContext aContext)
            : base(aContext)
        { }

        protected override MessageBase DoWork()
        {
            RequestBlobMessage lMsg = mContext.Message as RequestBlobMessage;
            if (lMsg == null)
            {
                throw new AbortProcessingException(RpcStatusCodes.MandatoryParameterMissing);
            }

            BlobDataMessage lAnswer = new BlobDataMessage(Aws);
            Blob lBlob = Aws.Database.FindRowByPrimaryKey<Blob>(lMsg.Guid);
            if (lBlob == null || lBlob.BlobData == null)
            {
                lAnswer.State = BlobState.NotFound;
                return lAnswer;
            }

            // the wire fingerprint is the MD5 of the data, which the message computes itself
            lAnswer.BlobData = lBlob.BlobData;
            lAnswer.BlobTypeId = (int)lBlob.BlobType;
            lAnswer.State = string.Equals(lMsg.FingerPrint, lAnswer.FingerPrint, StringComparison.InvariantCultureIgnoreCase)
                ? BlobState.NotChanged
                : BlobState.DataIncluded;
            return lAnswer;
        }
    }
}
