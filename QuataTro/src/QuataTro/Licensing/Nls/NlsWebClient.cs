/*
 * Sends commands to a licensing web service as HTTP GET requests. The query carries the parameter
 * set encrypted with the session public key and signed with the client private key, both taken
 * from RsaKeyRing. Process checks the content type and reads the reply completely, then keeps the
 * first session cookie and registers any keys the reply delivers. It verifies signed replies and
 * requires a status chunk before handing the blob to the caller's action. Any query parameters
 * therefore need the client and session keys registered first.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Elravo.Utils.Data;
using Elravo.Utils.Debug;
using Elravo.Utils.Manifests;
using Elravo.Utils.StaticUtils;
using Elravo.Steam;
using System.IO;

namespace QuataTro.Licensing.Nls
{
	public class NlsWebClientException : Exception
	{
		public NlsWebClientException(string aMessage)
			: base(aMessage)
		{
		}
	}

	//------------------------------------------------------------------------
	public class NlsWebClient
	{
		public NlsQueryBuilder QueryParameters
		{
			get { return mQueryBuilder; }
		}

		private readonly NlsQueryBuilder mQueryBuilder = new NlsQueryBuilder();
		private string mSessionCookie;

		private readonly string mServiceUrl;

		//------------------------------------------------------------------------
		public NlsWebClient(string aServiceUrl)
		{
			mServiceUrl = aServiceUrl;
		}

		//------------------------------------------------------------------------
		public void Process(string aCommand, Action<ChunkedDataBlob> aAction)
		{
			// With no parameters MakeQueryString returns an empty string, and the URL ends in a
			// bare question mark.
			var url = string.Format("{0}/{1}?{2}", mServiceUrl, aCommand, mQueryBuilder.MakeQueryString());

			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Timeout = 30000; // = 30s
			request.Proxy = WebRequest.GetSystemWebProxy();
			if (!string.IsNullOrEmpty(mSessionCookie))
			{
				request.Headers.Add("Cookie", mSessionCookie);
			}

			var response = (HttpWebResponse)request.GetResponse();
			using (var iStream = new BinaryReader(response.GetResponseStream()))
			{
				// step one -> validate the result

				// this is paranoid, but better safe than sorry
				if (response.ContentType != "application/x-talmevia-cdb")
				{
					throw new NlsWebClientException("protocol error: unknown content type");
				}

				var dataBuffer = new byte[response.ContentLength];
				// paranoid part #2: manual "read all" loop
				var offset = 0;
				// Reads until the buffer is full or the stream ends; for example, a ContentLength
				// of 1000 delivered as 600 then 400 bytes stops at offset 1000, while an early end
				// leaves the offset short and throws below.
				while (offset < dataBuffer.Length)
				{
					var numRead = iStream.Read(dataBuffer, offset, dataBuffer.Length - offset);
					if (numRead == 0)
					{
						break;
					}
					offset += numRead;
				}

				if (dataBuffer.Length != offset)
				{
					throw new NlsWebClientException("protocol error: not enough data read");
				}

				// initially initializes session cookie, when not yet set
				if (string.IsNullOrEmpty(mSessionCookie))
				{
					// Later responses never replace the stored value; it goes out as the Cookie
					// header on every following request of this client.
					mSessionCookie = response.Headers["Set-Cookie"];
				}

				var resultBlob = new ChunkedDataBlob(dataBuffer);
				var publicKeyChunk = resultBlob[DataBlobChunks.sFourCcPUBK] as DataBlobChunks.PublicKeyContainerDataChunk;
				var keyIdChunk = resultBlob[DataBlobChunks.sFourCcKEYI] as DataBlobChunks.KeyIdentifierDataChunk;
				var privateKeyChunk = resultBlob[DataBlobChunks.sFourCcSECK] as DataBlobChunks.PrivateKeyDataChunk;

				// key material is only accepted from signed messages
				if (keyIdChunk == null && (publicKeyChunk != null || privateKeyChunk != null))
				{
					throw new NlsWebClientException("protocol error: key data in unsigned message");
				}
				// do we actually get a new session public key?
				if (publicKeyChunk != null)
				{
					RsaKeyRing.RegisterPublicKey("session", publicKeyChunk.PublicKey.Asn1DerPublicKeyToRsaParameters());
				}

				// was the message signed?
				if (keyIdChunk != null)
				{
					var publicKey = new RSAParameters();
					// The signing key is looked up by the identifier in the KEYI chunk; a mismatch
					// makes Verify throw, which stops processing before any private key is
					// registered.
					if (RsaKeyRing.GetPublicKey(keyIdChunk.KeyIdentifier, ref publicKey))
					{
						resultBlob.Verify(publicKey);
					}
					else
					{
						throw new NlsWebClientException("protocol error: signed with unknown public key");
					}
				}

				// does the message contain a private key?
				if (privateKeyChunk != null)
				{
					// Only the private part is stored under client; the public parameters are left
					// empty.
					RsaKeyRing.RegisterKeyPair("client", new RSAParameters(), privateKeyChunk.PlainPrivateKey);
				}

				// A status chunk is required in every reply, signed or not.
				var statusChunk = resultBlob[DataBlobChunks.sFourCcSTAT] as DataBlobChunks.StatusCodeDataChunk;
				if (statusChunk == null)
				{
					throw new NlsWebClientException("protocol error: no status received");
				}

				// step two -> process the result
				aAction(resultBlob);
			}
		}
	}

	//------------------------------------------------------------------------
	public class NlsQueryBuilder : PropertyDictionary
	{
		public void AddDefaultParameters(string aLicenseKey, Guid aProductGuid)
		{
			var lFileVersion = FileUtils.GetVersionString(ApplicationManifest.Instance.EntryAssembly.ManifestModule.FullyQualifiedName);
			var lDotIndex = lFileVersion.IndexOf('.');
			lFileVersion = NlsConnector.MajorVersion + lFileVersion.Substring(lDotIndex);

			Add("key", aLicenseKey);
			Add("machine", LicenseHelper.CreateQueryInfo());
			Add("product", aProductGuid.ToString());
			Add("version", lFileVersion);
			Add("platform", IntPtr.Size == 8 ? "x64" : "x86");
			Add("cltime", DateTime.UtcNow.Ticks.ToString());
			Add("cltz", TimeZoneInfo.Local.Id);

			if (SteamWrapper.IsSteamVersion())
			{
				// The Steam ID is sent as 16 uppercase hexadecimal digits.
				Add("stmid", SteamWrapper.GetSteamId().ToString("X16"));
				Add("stmprs", SteamWrapper.GetUserName());
				Add("stmappids", SteamWrapper.GetAppIdList());
			}
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			var lPrefix = string.Empty;
			var lKeyList = GetKeyList();
			// Joins the pairs as key=value separated by & in key list order, without URL encoding.
			foreach (var lKey in lKeyList)
			{
				sb.Append(lPrefix)
					.Append(lKey)
					.Append("=")
					.Append(this[lKey]);
				lPrefix = "&";
			}

			return sb.ToString();
		}

		public string MakeQueryString()
		{
			if (Count == 0)
			{
				return string.Empty;
			}

			var encoding = new UTF8Encoding(false);
			var buffer = encoding.GetBytes(DumpToString());

			var clientPrivateKey = new RSAParameters();
			if (!RsaKeyRing.GetPrivateKey("client", ref clientPrivateKey))
			{
				throw new NlsWebClientException("data error: missing client private key");
			}

			var sessionPublicKey = new RSAParameters();
			if (!RsaKeyRing.GetPublicKey("session", ref sessionPublicKey))
			{
				throw new NlsWebClientException("data error: missing session public key");
			}

			// The signature covers the encrypted bytes rather than the plaintext; both are
			// URL-safe Base64, then URL-encoded into the data and sign parameters.
			var queryBuffer = buffer.RsaEncrypt(sessionPublicKey);
			var querySignature = queryBuffer.RsaSignBytes(clientPrivateKey);
			return string.Format("data={0}&sign={1}", HttpUtility.UrlEncode(queryBuffer.ToUrlBase64()), HttpUtility.UrlEncode(querySignature.ToUrlBase64()));
		}
	}
}
