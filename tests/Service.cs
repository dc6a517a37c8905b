using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using HpcClusterController;
using Xunit;

namespace tests
{
    /// <summary>
    /// The cluster controller service started as the service control manager starts it, on a
    /// cluster folder of its own: idle nodes HEAD (a head node), N1 and N2, a busy N3, unreachable
    /// U1 to U3 and an offline node. Its event channel and event log live in that folder too.
    /// </summary>
    public class Service : HpcServiceDaltaVex
    {
        private const string Nodes = "Name,MachineGuid,State,Health,Groups,HPCJobsRunning\n" +
            "HEAD,g-head,Online,OK,HeadNodes,0\nN1,g-n1,Online,OK,ComputeNodes,0\nN2,g-n2,Online,OK,ComputeNodes,0\n" +
            "N3,g-n3,Online,OK,ComputeNodes,1\nU1,g-u1,Online,Unreachable,ComputeNodes,0\n" +
            "U2,g-u2,Online,Unreachable,ComputeNodes,0\nU3,g-u3,Online,Unreachable,ComputeNodes,0\nOFF,g-off,Offline,OK,ComputeNodes,0\n";
        // Nodes needed are MinCores / 2, whatever MinNodes says (job 3's says 6).
        private const string Jobs = "Id,State,MinCores,MinNodes\n1,Queued,4,2\n2,Queued,6,3\n3,Queued,14,6\n5,Queued,10,5\n6,Queued,2,1\n7,Finished,2,1\n8,Queued,1,1\n";
        private string channel;
        private bool watching;

        public static Service Start(string nic = null)
        {
            string cluster = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(cluster, "Microsoft-HPC-Scheduler"));
            File.WriteAllText(Path.Combine(cluster, "nodes.csv"), Nodes);
            File.WriteAllText(Path.Combine(cluster, "jobs.csv"), Jobs);
            Environment.SetEnvironmentVariable("HPC_CLUSTER", cluster);
            Environment.SetEnvironmentVariable("EVENT_CHANNELS", cluster);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(cluster, "log"));
            Environment.SetEnvironmentVariable("PSModulePath", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs")));

            Service service = new Service { channel = Path.Combine(cluster, "Microsoft-HPC-Scheduler", "Operational") };
            // The NIC comes from tests/App.config; Mono reads appSettings once a process, so
            // another value is set where the constructor put it.
            if (nic != null)
                typeof(HpcServiceDaltaVex).GetField("NIC", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, nic);
            File.WriteAllText(service.channel, "");
            service.OnStart(new string[0]);
            return service;
        }

        /// <summary>Plays the scheduler: appends one record to the channel once the watcher is on.</summary>
        public void Record(string record)
        {
            if (!watching)
            {
                WaitForLog("Starting Event Watcher.");
                Thread.Sleep(500);
                watching = true;
            }
            File.AppendAllText(channel, record + "\n");
        }

        public string[] Log()
        {
            return new EventLog("HpcEventLog").Entries.Cast<EventLogEntry>().Select(e => e.Message).ToArray();
        }

        public void WaitForLog(string entry)
        {
            for (int wait = 0; wait < 300 && !Log().Contains(entry); wait++)
                Thread.Sleep(100);
            Assert.Contains(entry, Log());
        }

        protected override void Dispose(bool disposing)
        {
            OnStop();
            base.Dispose(disposing);
        }
    }
}
