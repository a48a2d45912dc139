/*
 * The base class holds an authenticator's schemas by name and creates authenticators for them. The
 * derived variant offers one PLAIN schema under the name NOAUTH and creates authenticators that
 * accept everything.
 */
using System;
using System.Collections.Generic;

namespace AlteTec.Authenticators
{
	public abstract class AuthenticatorInfo
	{
		protected Dictionary<String, AuthenticationSchemaInfo> mSchemas = new Dictionary<string,AuthenticationSchemaInfo>();

		#region Properties
		public String Name { get; protected set; }
		public Int32 Priority { get; set; }
		#endregion

		#region Methods
		public abstract IAuthenticator CreateAuthenticator( AuthenticationSchemaInfo aSchema );

		protected void AddSchema( AuthenticationSchemaInfo aSchema )
		{
			// A schema with an existing name replaces the earlier one.
			mSchemas[aSchema.Name] = aSchema;
		}

		public virtual AuthenticationSchemaInfo GetSchemaInfo(String aSchemaName)
		{
			// Unknown schema names throw KeyNotFoundException here.
			return mSchemas[aSchemaName];
		}

		public List<AuthenticationSchemaInfo> GetSupportedSchemes()
		{
			return new List<AuthenticationSchemaInfo>( mSchemas.Values );
		}
		#endregion
	}

	public class NullAuthenticatorInfo : AuthenticatorInfo
	{
		public NullAuthenticatorInfo()
		{
			Name = "NOAUTH";

			AddSchema( new AuthenticationSchemaInfo(this, "PLAIN", 1) );
		}

		public override IAuthenticator CreateAuthenticator(AuthenticationSchemaInfo aSchema)
		{
			// The schema is ignored, and each call returns a new instance.
			return new NullAuthenticator();
		}
	}
}
