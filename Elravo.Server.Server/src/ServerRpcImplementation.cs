using System;
using AlteTec.Rpc;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.Qml;
using QuataTro.Licensing;

namespace Elravo.Server.Server
{
    /// <summary>
    /// Base of the server's command implementations: typed access to the processor and the session,
    /// the licence check and the client settings every answer to a login or GetInfo carries.
    /// </summary>
    public abstract class ServerRpcImplementation : RpcImplementation
    {
        #region Constants

        public const string TagClientSettings = "ClientSettings";
        private const string cComVersion = "ComVers";
        private const string cVersionHint = "VersHint";

        #endregion

        #region Construction

        protected ServerRpcImplementation(RequestContext aContext)
            : base(aContext)
        {
        }

        protected ServerRpcImplementation(RpcImplementation aOther)
            : base(aOther)
        {
        }

        #endregion

        #region Properties

        public ServerAwsProcessor Aws
        {
            get { return mContext.Processor as ServerAwsProcessor; }
        }

        public AwsServerSession Session
        {
            get { return mContext.Session as AwsServerSession; }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Throws unless the server holds a licence that allows logins besides the server admin's:
        /// without a licence NoLicense, with an expired product licence LicenseExpired.
        /// </summary>
        protected void QuickValidateLicense(bool aAsApiUser)
        {
            LicenseManifest lManifest = Aws.LicenseManifest;
            if (lManifest == null || lManifest.ProductLicense == null)
            {
                throw new AbortProcessingException(aAsApiUser ? RpcStatusCodes.NoApiLicense : RpcStatusCodes.NoLicense);
            }
            if (lManifest.ProductLicense.Expiry < DateTime.Now.Ticks)
            {
                throw new AbortProcessingException(RpcStatusCodes.LicenseExpired);
            }
        }

        /// <summary>
        /// Adds the settings a client checks before it goes on: the communication version this
        /// server requires and the version hint, in their own ClientSettings element, so they do
        /// not mix with the answer's Properties.
        /// </summary>
        protected void AddClientSettings()
        {
            AwsPropertyDictionary lSettings = new AwsPropertyDictionary();
            lSettings.Add(new PropertyValue(cComVersion, AwsGlobals.RequiredCommunicationVersion));
            lSettings.Add(new PropertyValue(cVersionHint, AwsGlobals.VersionHint));
            QmlElementNode lNode = new QmlElementNode(TagClientSettings);
            lSettings.AddToQml(lNode);
            mPayload.ContentFrags.Add(lNode);
        }

        #endregion
    }
}
