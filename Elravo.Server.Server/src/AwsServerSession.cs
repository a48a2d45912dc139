using System.Security.Cryptography;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Rows;

namespace Elravo.Server.Server
{
    /// <summary>
    /// The server's session of one connection: the logged in user, the project it works in and one
    /// RSA key pair, whose public half GetInfo hands out and whose private half decrypts what the
    /// client encrypts with it.
    /// </summary>
    public class AwsServerSession : AwsSession
    {
        #region Members

        private readonly object mKeyLock = new object();
        private RSAParameters? mKeySet;

        #endregion

        #region Properties

        public User User { get; set; }

        public Project CurrentProject { get; set; }

        public RightLevel RightLevel { get; set; }

        public int ClientId { get; set; }

        /// <summary>
        /// The session's key pair; GetInfo sends its public part as PubKey. Made on first use.
        /// </summary>
        public RSAParameters SessionKeySet
        {
            get
            {
                lock (mKeyLock)
                {
                    if (mKeySet == null)
                    {
                        using (RSACryptoServiceProvider lRsa = new RSACryptoServiceProvider(2048))
                        {
                            mKeySet = lRsa.ExportParameters(true);
                        }
                    }
                    return mKeySet.Value;
                }
            }
        }

        /// <summary>
        /// The same key pair as SessionKeySet, used for its private part.
        /// </summary>
        public RSAParameters SessionPrivateKey
        {
            get { return SessionKeySet; }
        }

        #endregion

        #region Construction

        public AwsServerSession()
        {
            RightLevel = RightLevel.NoRight;
        }

        #endregion

        #region Session

        /// <summary>
        /// Logging out drops the user as well, so the session no longer counts as a login of it.
        /// </summary>
        public override void Invalidate()
        {
            base.Invalidate();
            User = null;
        }

        #endregion
    }
}
