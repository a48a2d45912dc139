#region Using Directives

using System;
using System.Collections.Generic;
using Elravo.Server.Server;
using Elravo.ServiceApi;
using Elravo.Utils.Bootstrapping;

#endregion

namespace InplaceServerExample
{
    /// <summary>
    /// Does the part of the Elravo program that hosts the server in its own process: it loads the
    /// server package (InplaceServerHandle) after the packages it depends on, waits for Enter (or
    /// the end of the input) and unloads them in reverse order. With the "server" switch the
    /// package runs the server; "listenport" and "adapter" work as for ElravoServer.exe.
    /// Usage: InplaceServerExample.exe [-server] [-listenport=N] [-adapter=IP]
    /// </summary>
    public class Program : ManifestLauncherBase
    {
        #region Application name and technical name

        protected override string ApplicationName
        {
            get { return "Inplace Server Example"; }
        }

        protected override string ApplicationTechnicalName
        {
            get { return "InplaceServerExample"; }
        }

        #endregion

        #region Construction

        private Program(string[] aArgs) : base(aArgs, "InplaceServerExample.AppManifest")
        {
        }

        #endregion

        #region Main

        public static int Main(string[] aArgs)
        {
            var lLauncher = new Program(aArgs);
            lLauncher.AddConsoleLogger = true;
            lLauncher.Setup();

            // the packages the server package depends on come first
            var lPackages = new List<IPackageHandle>();
            foreach (PackageDependencyAttribute lDependency in typeof(InplaceServerHandle).GetCustomAttributes(typeof(PackageDependencyAttribute), true))
            {
                lPackages.Add((IPackageHandle)Activator.CreateInstance(lDependency.Package));
            }
            lPackages.Add(new InplaceServerHandle());

            foreach (IPackageHandle lPackage in lPackages)
            {
                if (lPackage.InitializePackage() != 0)
                {
                    Console.Error.WriteLine("{0} failed to initialize", lPackage.GetType().Name);
                    return 1;
                }
            }
            Console.WriteLine("Packages initialized; Enter ends");
            Console.ReadLine();

            lPackages.Reverse();
            foreach (IPackageHandle lPackage in lPackages)
            {
                lPackage.DeinitializePackage();
            }
            Console.WriteLine("Packages deinitialized");
            lLauncher.TearDown();
            return 0;
        }

        #endregion
    }
}
