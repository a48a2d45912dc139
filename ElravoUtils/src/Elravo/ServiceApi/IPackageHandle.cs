namespace Elravo.ServiceApi
{
	/// <summary>
	/// A package a host application loads: initialised after the packages it depends on (see
	/// PackageDependencyAttribute), deinitialised when the host ends. Both return 0 on success.
	/// </summary>
	public interface IPackageHandle
	{
		int InitializePackage();
		int DeinitializePackage();
	}
}
