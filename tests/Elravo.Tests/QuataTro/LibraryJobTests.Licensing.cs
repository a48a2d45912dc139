/*
 * Checks three parts of the licensing code against data the tests build themselves.
 * LicenseReaderTests writes licence files in the layout LicenseReader reads and shows that a
 * well-formed file and a malformed one both come back as null, with the reason in the console log.
 * That test needs a launcher set up first, then torn down and the command-line parameters reset
 * afterwards. ChunkedDataBlobTests builds blobs of every chunk kind, signs them with generated
 * keys or a self-signed certificate, reads them back from bytes, then verifies or alters them.
 * NlsWebClientTests send queries to a local server object and decode what it received to check the
 * encryption, the signature and the query fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Elravo.Utils;
using Elravo.Utils.Bootstrapping;
using Elravo.Utils.Data;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;
using NlsServer;
using QuataTro.Licensing;
using QuataTro.Licensing.Nls;
using Xunit;

namespace Elravo.Tests.QuataTro.LibraryJobs
{
	public class LicenseReaderTests
	{
		/// <summary>
		/// Launcher with no command-line arguments; the console logger it turns on is where the
		/// test looks for the refusal messages.
		/// </summary>
		private sealed class TestLauncher : ManifestLauncherBase
		{
			public TestLauncher(string aManifestFile)
				: base(new string[0], aManifestFile)
			{
				AddConsoleLogger = true;
			}

			protected override string ApplicationName { get { return "LibraryJobTests"; } }
			protected override string ApplicationTechnicalName { get { return "Elravo.Tests"; } }
		}

		/// <summary>
		/// A "TalmeviaLicenseFile V1" file: header, customer, 0x1A, method 0x01, the document
		/// encrypted as LicenseReader decrypts it, its Content signed with a key of the test's own.
		/// </summary>
		private static byte[] CreateLicenseFile(string aCustomer)
		{
			// The document element gets a Content element (a Global key and one Product licence)
			// and then a Signature computed over Content alone.
			var lDoc = new QmlDocument("TalmeviaLicenseFile", "Version", "1");
			var lContent = new QmlElementNode("Content");
			var lGlobal = new QmlElementNode("Global");
			lGlobal.AddNode(new QmlElementNode("Key", "Value", "LKEY-0001"));
			lContent.AddNode(lGlobal);
			var lLicenses = new QmlElementNode("Licenses");
			var lLicense = new QmlElementNode("License");
			lLicense.AddNode(new QmlElementNode("Type", "Value", "Product"));
			lLicense.AddNode(new QmlElementNode("Name", "Guid", LicenseGlobals.AwsGuid.ToString()));
			lLicenses.AddNode(lLicense);
			lContent.AddNode(lLicenses);
			lDoc.DocumentElement.AddNode(lContent);
			// These settings fix how Content is serialized for signing: no indentation and
			// attributes in sorted order.
			var lSettings = new QmlWriteSettings { IndentionMode = IndentionMode.Off, AttributeOrderer = new QmlSortedAttributeOrderer() };
			byte[] lSignature;
			// The signing key is generated for each run and discarded once the signature is made.
			using (var lRsa = new RSACryptoServiceProvider(1024))
			{
				lSignature = lRsa.SignData(lContent.GetBytes(lSettings), new SHA1CryptoServiceProvider());
			}
			var lSignatureNode = new QmlElementNode("Signature");
			lSignatureNode.AddText(Convert.ToBase64String(lSignature));
			lDoc.DocumentElement.AddNode(lSignatureNode);

			// The cipher key comes from a hash of the customer name joined with a fixed suffix,
			// the same name written into the header; the first 16 bytes of the hash result are the
			// Rijndael key and the next 16 the IV.
			byte[] lKeyData = CryptoUtils.GetHashAsBytes(HashType.Md5, aCustomer + "MagicString");
			byte[] lPlain = lDoc.GetBytes();
			byte[] lCipher;
			using (var lRijndael = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
			using (ICryptoTransform lEncryptor = lRijndael.CreateEncryptor(lKeyData.Take(16).ToArray(), lKeyData.Skip(16).Take(16).ToArray()))
			{
				// TransformFinalBlock encrypts the whole document in one call and adds PKCS7
				// padding, so 100 plain bytes give 112 cipher bytes and 96 give 112 as well, since
				// a full padding block is added.
				lCipher = lEncryptor.TransformFinalBlock(lPlain, 0, lPlain.Length);
			}
			return CreateFile(aCustomer, lCipher);
		}

		/// <summary>
		/// Writes the ASCII header lines, the 0x1A separator and method byte 0x01, then the given
		/// bytes unchanged; the test also passes bytes that are not valid cipher text.
		/// </summary>
		private static byte[] CreateFile(string aCustomer, byte[] aCipher)
		{
			byte[] lHead = Encoding.ASCII.GetBytes("TalmeviaLicenseFile V1\r\n" + aCustomer + "\r\n");
			return lHead.Concat(new byte[] { 0x1a, 0x01 }).Concat(aCipher).ToArray();
		}

		[Fact]
		public void EveryLicenseFileIsRefusedAndLogged()
		{
			// A fresh temp file, deleted in the finally block.
			string lLicenseFile = Path.GetTempFileName();
			File.WriteAllBytes(lLicenseFile, CreateLicenseFile("Example Ltd."));

			// no manifest file of that name: the defaults, beside the test assembly
			var lLauncher = new TestLauncher("LibraryJobTests.AppManifest");
			TextWriter lConsole = Console.Out;
			var lLog = new StringWriter();
			try
			{
				lLauncher.Setup();
				// Console.Out is swapped only after Setup, and restored first in finally so that
				// teardown writes to the real console again.
				Console.SetOut(lLog);

				// well-formed, decrypted and parsed: refused as no "talmevia" key is known
				Assert.Null(LicenseReader.ReadLicenseFromFile(lLicenseFile));
				Assert.Contains("Tampered license file", lLog.ToString());

				// a malformed file is refused the same way
				Assert.Null(LicenseReader.ReadLicense(CreateFile("Example Ltd.", new byte[] { 1, 2, 3, 4, 5 })));
				Assert.Contains("CryptographicException", lLog.ToString());

				// not a licence file
				Assert.Null(LicenseReader.ReadLicense(Encoding.ASCII.GetBytes("SomethingElse V1\r\nExample\r\n")));
			}
			finally
			{
				Console.SetOut(lConsole);
				lLauncher.TearDown();
				// Re-initializes the process-wide command-line parameters from the process's real
				// arguments, skipping the program path in element 0, so later tests do not depend
				// on what the launcher left.
				CommandLineParams.Initialize(Environment.GetCommandLineArgs().Skip(1).ToArray());
				File.Delete(lLicenseFile);
			}
		}
	}

	/// <summary>
	/// Blobs are written with GetData and read back through the byte-array constructor; the indexer
	/// finds a chunk by its FourCc.
	/// </summary>
	public class ChunkedDataBlobTests
	{
		/// <summary>
		/// Returns the private parameters and hands out the public half through the out parameter;
		/// both come from one 1024-bit key generated per call.
		/// </summary>
		private static RSAParameters CreateKey(out RSAParameters aPublicKey)
		{
			using (var lRsa = new RSACryptoServiceProvider(1024))
			{
				aPublicKey = lRsa.ExportParameters(false);
				return lRsa.ExportParameters(true);
			}
		}

		[Fact]
		public void EveryChunkKindIsEncodedDecodedSignedAndVerified()
		{
			RSAParameters lPublic;
			RSAParameters lPrivate = CreateKey(out lPublic);
			var lDoc = new QmlDocument("Answer", "Id", "7");

			var lBlob = new ChunkedDataBlob();
			lBlob.AddChunk(new DataBlobChunks.TextDataChunk { Text = "Grüße" });
			lBlob.AddChunk(new DataBlobChunks.StatusCodeDataChunk { StatusCode = (int)NlsStatusCodes.LicenseExpired });
			lBlob.AddChunk(new DataBlobChunks.ServerTimeStampDataChunk { UtcTickCount = 636000000000000000 });
			lBlob.AddChunk(new DataBlobChunks.EncryptionKeyDataChunk { Key = new byte[] { 9, 8, 7 } });
			lBlob.AddChunk(new DataBlobChunks.PrivateKeyDataChunk { PlainPrivateKey = lPrivate });
			lBlob.AddChunk(new DataBlobChunks.QmlDataChunk(new FourCc("QANS")) { Document = lDoc });
			lBlob.AddChunk(new DataBlobChunks.DataChunk(new FourCc("cust"), new byte[] { 1, 2 }));
			// AddSignature appends a key-identifier chunk and the signature after the chunks added
			// so far, which is why KEYI and SIGN end the list checked below.
			lBlob.AddSignature(new RsaKeyDefinitions.KeyIdentifierRsaKey(lPrivate, "test-key"));

			var lRead = new ChunkedDataBlob(lBlob.GetData());

			// Each chunk comes back as its typed class; the umlauts check that text survives the
			// round trip through bytes.
			Assert.Equal("Grüße", ((DataBlobChunks.TextDataChunk)lRead[DataBlobChunks.sFourCcTEXT]).Text);
			// The test relies on 304 being the value of NlsStatusCodes.LicenseExpired, which is
			// stored as a plain int.
			Assert.Equal(304, ((DataBlobChunks.StatusCodeDataChunk)lRead[DataBlobChunks.sFourCcSTAT]).StatusCode);
			Assert.Equal(636000000000000000, ((DataBlobChunks.ServerTimeStampDataChunk)lRead[DataBlobChunks.sFourCcTIME]).UtcTickCount);
			Assert.Equal(new byte[] { 9, 8, 7 }, ((DataBlobChunks.EncryptionKeyDataChunk)lRead[DataBlobChunks.sFourCcENCK]).Key);
			// Comparing D, the private exponent, shows that the private half was written and not
			// only the public one.
			Assert.Equal(lPrivate.D, ((DataBlobChunks.PrivateKeyDataChunk)lRead[DataBlobChunks.sFourCcSECK]).PlainPrivateKey.D);
			Assert.Equal("7", ((DataBlobChunks.QmlDataChunk)lRead[new FourCc("QANS")]).Document.DocumentElement.Attributes["Id"]);
			Assert.Equal(new byte[] { 1, 2 }, ((DataBlobChunks.DataChunk)lRead[new FourCc("cust")]).Payload);
			Assert.Equal("test-key", ((DataBlobChunks.KeyIdentifierDataChunk)lRead[DataBlobChunks.sFourCcKEYI]).KeyIdentifier);
			// Chunks keep insertion order, and the codes given to QmlDataChunk and DataChunk keep
			// their case, lower case included.
			Assert.Equal(new[] { "TEXT", "STAT", "TIME", "ENCK", "SECK", "QANS", "cust", "KEYI", "SIGN" },
				lRead.Chunks.Select(aChunk => aChunk.FourCc.ToString()).ToArray());
			// Verify throws on a mismatch, so reaching the end without an exception is the pass.
			lRead.Verify(lPublic);
		}

		/// <summary>
		/// TEXT, CERT and SIGN, signed with a self-signed certificate's key.
		/// </summary>
		private static ChunkedDataBlob ReadCertifiedBlob()
		{
			// The certificate is valid from a day ago to a day ahead, and Exportable lets its
			// private key be exported for signing.
			var lCertificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(
				Certificate.CreateSelfSignCertificatePfx("CN=blob-test", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1), "pw"), "pw",
				System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);
			RSAParameters lPrivate = ((RSA)lCertificate.PrivateKey).ExportParameters(true);

			var lBlob = new ChunkedDataBlob();
			lBlob.AddChunk(new DataBlobChunks.TextDataChunk { Text = "certified" });
			// Signing with EmbeddedCertificateRsaKey puts the certificate's raw bytes in a CERT
			// chunk ahead of SIGN.
			lBlob.AddSignature(new RsaKeyDefinitions.EmbeddedCertificateRsaKey(lPrivate, lCertificate.RawData));
			return new ChunkedDataBlob(lBlob.GetData());
		}

		[Fact]
		public void BlobSignedWithCertificateVerifiesWithTheCertificatesKey()
		{
			var lRead = ReadCertifiedBlob();
			var lCertificateChunk = (DataBlobChunks.CertificateDataChunk)lRead[DataBlobChunks.sFourCcCERT];
			// The public key is taken from the CERT chunk's DER bytes, so the reader needs no key
			// of its own.
			lRead.Verify(lCertificateChunk.PublicKey.Asn1DerPublicKeyToRsaParameters());
		}

		[Fact]
		public void ChunkStructureIsMatchedFromTheFirstChunkAfterTheHeader()
		{
			var lRead = ReadCertifiedBlob();
			// The codes must match in order; a different first code gives false even though the
			// rest match.
			Assert.True(lRead.MatchChunkStructure(new[] { DataBlobChunks.sFourCcTEXT, DataBlobChunks.sFourCcCERT, DataBlobChunks.sFourCcSIGN }));
			Assert.False(lRead.MatchChunkStructure(new[] { DataBlobChunks.sFourCcSTAT, DataBlobChunks.sFourCcCERT, DataBlobChunks.sFourCcSIGN }));
		}

		[Fact]
		public void ChangedByteFailsVerificationAndUnknownSystemCodeIsRefused()
		{
			RSAParameters lPublic;
			RSAParameters lPrivate = CreateKey(out lPublic);
			var lBlob = new ChunkedDataBlob();
			lBlob.AddChunk(new DataBlobChunks.TextDataChunk { Text = "original" });
			lBlob.AddSignature(new RsaKeyDefinitions.PlainRsaKey(lPrivate, lPublic));
			byte[] lData = lBlob.GetData();

			// the plain key travels in a PUBK chunk
			using (var lRsa = new RSACryptoServiceProvider())
			{
				// The PUBK payload is a CSP key blob, which ImportCspBlob reads; its modulus
				// equals that of the signing pair.
				lRsa.ImportCspBlob(((DataBlobChunks.PublicKeyDataChunk)new ChunkedDataBlob(lData)[DataBlobChunks.sFourCcPUBK]).PlainPublicKey);
				Assert.Equal(lPublic.Modulus, lRsa.ExportParameters(false).Modulus);
			}

			RSAParameters lOther;
			CreateKey(out lOther);
			// A public key from another pair fails verification with
			// ReadingChunkedDataBlobException.
			Assert.Throws<ReadingChunkedDataBlobException>(() => new ChunkedDataBlob(lData).Verify(lOther));

			// the first data byte after the header (3 chunks) is the text's first byte
			lData[DataBlobChunks.HeaderChunk.ComputeLength(3)] ^= 0x01;
			// Flipping bit 0 turns 'o' (0x6F) into 'n' (0x6E); the blob still parses, and only
			// Verify notices the change.
			var lTampered = new ChunkedDataBlob(lData);
			Assert.Equal("nriginal", ((DataBlobChunks.TextDataChunk)lTampered[DataBlobChunks.sFourCcTEXT]).Text);
			Assert.Throws<ReadingChunkedDataBlobException>(() => lTampered.Verify(lPublic));

			// an upper-case code that is no known chunk
			byte[] lUnknown = { 1, 0, 0, 0, (byte)'X', (byte)'Y', (byte)'Z', (byte)'W', 16, 0, 0, 0, 1, 0, 0, 0, 42 };
			// The constructor refuses such a code while reading, before any Verify.
			Assert.Throws<ReadingChunkedDataBlobException>(() => new ChunkedDataBlob(lUnknown));
		}
	}

	public class NlsWebClientTests
	{
		/// <summary>
		/// Pulls the integer status out of the blob's STAT chunk; callers cast it back to
		/// NlsStatusCodes.
		/// </summary>
		private static int ReadStatus(ChunkedDataBlob aBlob)
		{
			return ((DataBlobChunks.StatusCodeDataChunk)aBlob[DataBlobChunks.sFourCcSTAT]).StatusCode;
		}

		/// <summary>
		/// Undoes URL escaping and the URL-safe alphabet, then pads with '=' to a multiple of four:
		/// a 10-character text gets (4 - 10 % 4) % 4 = 2, an 8-character one gets 0.
		/// </summary>
		private static byte[] FromUrlBase64(string aText)
		{
			string lText = Uri.UnescapeDataString(aText).Replace('-', '+').Replace('_', '/');
			return Convert.FromBase64String(lText.PadRight(lText.Length + (4 - lText.Length % 4) % 4, '='));
		}

		[Fact]
		public void QueryGoesOutAndTheRefusalReachesTheAction()
		{
			using (var lServer = new NlsServerStandIn())
			{
				int? lStatus = null;
				// Process hands the reply blob to the action; with no query parameters the request
				// is the path followed by an empty query.
				new NlsWebClient(lServer.Url).Process("hello", aBlob => lStatus = ReadStatus(aBlob));

				Assert.Equal(NlsStatusCodes.Denied, (NlsStatusCodes)lStatus);
				Assert.Equal(new[] { "/hello?" }, lServer.Requests);
			}
		}

		[Fact]
		public void QueryWithDefaultParametersIsEncryptedSignedAndRefused()
		{
			RSAParameters lSessionPrivate, lSessionPublic, lClientPrivate, lClientPublic;
			using (var lRsa = new RSACryptoServiceProvider(1024))
			{
				lSessionPrivate = lRsa.ExportParameters(true);
				lSessionPublic = lRsa.ExportParameters(false);
			}
			using (var lRsa = new RSACryptoServiceProvider(1024))
			{
				lClientPrivate = lRsa.ExportParameters(true);
				lClientPublic = lRsa.ExportParameters(false);
			}
			// The test decrypts the query with the session private key and checks its signature
			// with the client public key, which shows which registered key the client uses for
			// each step.
			RsaKeyRing.RegisterPublicKey("session", lSessionPublic);
			RsaKeyRing.RegisterKeyPair("client", lClientPublic, lClientPrivate);
			// Feeds the version field, which is checked below to start with "2.".
			NlsConnector.MajorVersion = "2";

			using (var lServer = new NlsServerStandIn())
			{
				var lClient = new NlsWebClient(lServer.Url);
				lClient.QueryParameters.AddDefaultParameters("LKEY-0001", LicenseGlobals.AwsGuid);
				int? lStatus = null;
				lClient.Process("activate", aBlob => lStatus = ReadStatus(aBlob));
				Assert.Equal(NlsStatusCodes.Denied, (NlsStatusCodes)lStatus);

				string lRequest = lServer.Requests.Single();
				Assert.StartsWith("/activate?data=", lRequest);
				string[] lParts = lRequest.Substring("/activate?".Length).Split('&');
				// The data part comes first and the sign part second, each in URL-safe Base64.
				byte[] lCipher = FromUrlBase64(lParts[0].Substring("data=".Length));
				byte[] lSignature = FromUrlBase64(lParts[1].Substring("sign=".Length));
				Assert.True(CryptoUtils.RsaVerifyBytes(lCipher, lSignature, lClientPublic));

				var lQuery = new PropertyDictionary();
				// The decrypted text is a property list in the form ImportFromString reads,
				// holding the key, machine, product and version fields.
				lQuery.ImportFromString(Encoding.UTF8.GetString(CryptoUtils.RsaDecrypt(lCipher, lSessionPrivate)));
				Assert.Equal("LKEY-0001", lQuery["key"]);
				Assert.Equal(LicenseHelper.CreateQueryInfo(), lQuery["machine"]);
				Assert.Equal(LicenseGlobals.AwsGuid.ToString(), lQuery["product"]);
				Assert.StartsWith("2.", lQuery["version"]);
			}
		}
	}
}
