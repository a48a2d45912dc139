using System;
using System.Security.Cryptography;

namespace Elravo.Utils.Data
{
	/// <summary>
	/// The kinds of RSA key a signed data blob can name: the plain public key, an identifier of a
	/// known key, or a certificate carrying the key.
	/// </summary>
	public static class RsaKeyDefinitions
	{
		[Flags]
		public enum RsaKeyTypes
		{
			Plain = 1,
			KeyIdentifier = 2,
			EmbeddedCertificate = 4
		}

		/// <summary>
		/// A private key together with the way its public part is named.
		/// </summary>
		public abstract class RsaKeyDefinition
		{
			protected RsaKeyDefinition(RSAParameters aPrivateKey)
			{
				PrivateKey = aPrivateKey;
			}

#region Properties
			public abstract RsaKeyTypes Type { get; }

			public RSAParameters PrivateKey { get; private set; }
#endregion
		}

		public class PlainRsaKey : RsaKeyDefinition
		{
			public PlainRsaKey(RSAParameters aPrivateKey, RSAParameters aPublicKey)
				: base(aPrivateKey)
			{
				PublicKey = aPublicKey;
			}

#region Properties
			public override RsaKeyTypes Type
			{
				get { return RsaKeyTypes.Plain; }
			}

			public RSAParameters PublicKey { get; private set; }
#endregion
		}

		public class KeyIdentifierRsaKey : RsaKeyDefinition
		{
			public KeyIdentifierRsaKey(RSAParameters aPrivateKey, string aKeyIdentifier)
				: base(aPrivateKey)
			{
				KeyIdentifier = aKeyIdentifier;
			}

#region Properties
			public override RsaKeyTypes Type
			{
				get { return RsaKeyTypes.KeyIdentifier; }
			}

			public string KeyIdentifier { get; private set; }
#endregion
		}

		public class EmbeddedCertificateRsaKey : RsaKeyDefinition
		{
			public EmbeddedCertificateRsaKey(RSAParameters aPrivateKey, byte[] aCertificate)
				: base(aPrivateKey)
			{
				Certificate = aCertificate;
			}

#region Properties
			public override RsaKeyTypes Type
			{
				get { return RsaKeyTypes.EmbeddedCertificate; }
			}

			public byte[] Certificate { get; private set; }
#endregion
		}
	}
}
