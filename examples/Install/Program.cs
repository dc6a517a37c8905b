using System.Collections;
using System.Configuration.Install;
using System.IO;
using HpcClusterController;

namespace Install
{
    /// <summary>
    /// installutil's part, which Mono's installutil does without parameters: runs the service's
    /// ProjectInstaller with NICVAL and assemblypath, e.g. "Install.exe 127.0.0.1 HpcClusterController.exe".
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            ProjectInstaller installer = new ProjectInstaller();
            installer.Context = new InstallContext();
            installer.Context.Parameters["NICVAL"] = args[0];
            installer.Context.Parameters["assemblypath"] = Path.GetFullPath(args[1]);
            installer.Install(new Hashtable());
        }
    }
}
