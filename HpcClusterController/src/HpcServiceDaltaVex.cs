using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.ServiceProcess;
using System.Threading;
using System.Configuration;

namespace HpcClusterController
{
    /// <summary>
    /// Class for the DaltaVex Failover Cluster Service, creates a new Controller
    /// and a new EventLogWatcher and notifies the Controller when a new event arrives.
    /// </summary>
    public partial class HpcServiceDaltaVex : ServiceBase
    {

        private EventLog HpcEventLog;
        private EventLogWatcher watcher;
        private Controller controller;
        private EventLogQuery subscriptionQuery;
        private string NIC;

        public HpcServiceDaltaVex()
        {
            InitializeComponent();
               
            // Read from the value the installer writes into the service's config file.
            NIC = ConfigurationManager.AppSettings ["NIC"];
                
            // Registering a new event source needs administrative rights; this runs on every
            // construction.
            if (!EventLog.SourceExists("HpcSource"))
               EventLog.CreateEventSource ("HpcSource", "HpcEventLog");

            HpcEventLog.Log = "HpcEventLog";


         }

        /// <summary>
        /// Append one string to the HPC Event Viewer Log.
        /// </summary>
        /// <param name="str"> String to append into the Event Viewer Log.
        /// </param>
        private void log (string str)
        {
            HpcEventLog.Source = "FailoverSource";
            HpcEventLog.WriteEntry(str);
        }

        /// <summary>
        /// Controls the start up of the service, creates a new Thread for the service.
        /// </summary>  
        /// <param name="args"> Command line parameters
        /// </param>
        protected override void OnStart(string[] args)
        {
            log ("DaltaVex HPC Cluster Controller Service started.");
       
            // With no usable interface the service keeps running but starts no worker, so no
            // scheduler events are handled.
            if (NIC == "0.0.0.0" || NIC == "")
            {
                log("Unspecified network interface. Reinstall DaltaVex Failover Cluster Controller with a valid Interface.");
            }
            else
            {
                log(string.Format("Using {0} interface", NIC));
                // Controller set-up runs on its own thread, so OnStart returns without waiting for
                // the shell and NIC to be prepared.
                Thread workingThread = new Thread(workingThreadHandler);
                workingThread.Start();
            }
            base.OnStart(args);
        }

        /// <summary>
        /// Prepare the controller object and start the event watcher.
        /// </summary> 
        private void workingThreadHandler()
        {
       
            controller = new Controller(NIC, HpcEventLog);
            subscriptionQuery = new EventLogQuery("Microsoft-HPC-Scheduler/Operational", PathType.LogName);

            log("Starting Event Watcher.");
            //Create and start the watcher.
            watcher = new EventLogWatcher(subscriptionQuery);
            watcher.Enabled = true;
            watcher.EventRecordWritten += new EventHandler<EventRecordWrittenEventArgs>(controller.watcher_EventRecordWritten);

        }

        /// <summary>
        /// Controls the behaviour of the Service when stopped.
        /// </summary> 
        protected override void OnStop()
        {
            // watcher is null when no worker was started or the worker has not reached this point
            // yet.
            if (watcher != null)
            {
                // Removing a new delegate works because delegates compare equal by target and
                // method.
                watcher.EventRecordWritten -= new EventHandler<EventRecordWrittenEventArgs>(controller.watcher_EventRecordWritten);
                watcher.Enabled = false;
            }
            log("DaltaVex HPC Cluster Controller Service stopped.");
        }
    }

}
