using System.Configuration.Install;
using System.ServiceProcess;

namespace Elravo.ServiceApi
{
	/// <summary>
	/// Installs a service program (installutil): a service process installer for the account and
	/// a service installer for name, display name, description and dependencies, all taken from
	/// SetProperties, which the constructor calls.
	/// </summary>
	public class EasyServiceInstaller : Installer
	{
		#region Properties

		public string ServiceName { get; set; }
		public string ServiceDisplayName { get; set; }
		public string ServiceDescription { get; set; }
		public ServiceAccount ServiceAccount { get; set; }
		public string[] Dependencies { get; set; }

		#endregion

		#region Construction

		public EasyServiceInstaller()
		{
			SetProperties();

			var lProcessInstaller = new ServiceProcessInstaller { Account = ServiceAccount };
			var lServiceInstaller = new ServiceInstaller
			{
				ServiceName = ServiceName,
				DisplayName = ServiceDisplayName,
				Description = ServiceDescription,
				ServicesDependedOn = Dependencies
			};
			Installers.Add(lProcessInstaller);
			Installers.Add(lServiceInstaller);
		}

		#endregion

		/// <summary>
		/// Sets the properties of the service to install.
		/// </summary>
		public virtual void SetProperties()
		{
		}
	}
}
