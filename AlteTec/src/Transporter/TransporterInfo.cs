/*
 * Factory for one transport kind, found by Name from a connection string, that creates client
 * endpoints and server listeners.
 */
using System;
using AlteTec.Utils;

namespace AlteTec.Transporter
{
	public abstract class TransporterInfo
	{
		#region Properties
		public String Name
        {
			get; protected set;
        }
		#endregion

		#region Methods
		public abstract AclEndpointBase CreateClientEndpoint(EndpointDescription aDescription);
		public abstract AclListenerBase CreateListener();
		#endregion
	}
}
