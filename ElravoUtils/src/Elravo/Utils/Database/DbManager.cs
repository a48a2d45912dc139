using Elravo.ServiceApi;

namespace Elravo.Utils.Database
{
	/// <summary>
	/// The database package that in-process server packages depend on. It has nothing to prepare:
	/// every server worker opens its own database (SQLite through Mono.Data.Sqlite).
	/// </summary>
	public class DbManager : IPackageHandle
	{
		public int InitializePackage()
		{
			return 0;
		}

		public int DeinitializePackage()
		{
			return 0;
		}
	}
}
