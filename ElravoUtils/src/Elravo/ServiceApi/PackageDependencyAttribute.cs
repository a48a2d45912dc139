using System;

namespace Elravo.ServiceApi
{
	/// <summary>
	/// Names a package that must be initialised before the package carrying the attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class PackageDependencyAttribute : Attribute
	{
		public Type Package { get; private set; }

		public PackageDependencyAttribute(Type aPackage)
		{
			Package = aPackage;
		}
	}
}
