using System.ServiceProcess;

namespace HpcClusterController
{
    /// <summary>
    /// Class for the Entry point Main.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Entry point for the service
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new HpcServiceDaltaVex() 
            };
            // Blocks until the service control manager stops the service.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
