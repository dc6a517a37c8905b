using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Collections.ObjectModel;
using System.Threading;
using network;
using shell;

namespace HpcClusterController
{
    /// <summary>
    /// Reserves nodes for newly created jobs and queues those that cannot get enough. It also asks
    /// the power controller to wake or stand by machines. Reservations and the queue are held in
    /// memory only, so a restart empties them.
    /// </summary>
    class Controller
    {
        private const string JobStateQueue = "Queued";
        /// <summary>
        /// Braces are doubled because shell.run takes these commands as format patterns, the same
        /// way the "{0}" commands below do.
        /// </summary>
        private const string MSUnreachableNodes = "get-hpcnode -State Online -Health Unreachable  | %{{ $_.MachineGuid }}";
        private const string MSIdleNodes = "Get-HPCNode -State Online -health OK | where {{ (Get-HPCMetricValue -node $_ -name HPCJobsRunning).value -eq 0 }} | %{{ $_.MachineGuid }}";
        /// <summary>
        /// Same query as MSIdleNodes but it drops head nodes, so they are never offered for standby.
        /// </summary>
        private const string MSReleaseMachines = "Get-HPCNode -State Online -health OK | where {{ $_.Groups -NotMatch 'HeadNodes'}} | where {{ (Get-HPCMetricValue -node $_ -name HPCJobsRunning).value -eq 0 }} | %{{ $_.MachineGuid }}";
        /// <summary>
        /// The first token of a request selects the action; machine GUIDs follow, separated by
        /// spaces, e.g. "1 guidA guidB".
        /// </summary>
        private const int WakeRequest = 1;
        private const int StandbyRequest = 3;

        private UDPclient clientUDP;
        private Shell shell;
        private HashSet<string> reservedNodes;
        private List<PSObject> queue;
        private EventLog logger;


        /// <summary>
        /// Append one string to the HPC Event Viewer Log.
        /// </summary>
        /// <param name="str"> String to append into the Event Viewer Log.
        /// </param>
        private void log (string str)
        {
            // The EventLog is shared with the service, which writes under its own source, so the
            // source is set on every write.
            logger.Source = "Controller";
            logger.WriteEntry(str);
        }

        /// <summary>
        /// Quotes a value so that it is passed to the shell as a single literal argument.
        /// </summary>
        /// <param name="value"> Value to quote.
        /// </param>
        private static string quote (string value)
        {
            string text = value ?? string.Empty;
            // PowerShell also treats these typographic marks as single quotes, so each is doubled,
            // e.g. a'b becomes 'a''b'.
            foreach (char q in new[] { '\'', '\u2018', '\u2019', '\u201A', '\u201B' })
                text = text.Replace(q.ToString(), new string(q, 2));
            return "'" + text + "'";
        }

        /// <summary>
        /// Constructs a new Controller.
        /// </summary>
        /// <param name="nic"> Name of the network interface to bind.
        /// </param>
        /// <param name="eLog"> Event Viewer that writes into the Event Viewer Log.
        /// </param>
        public Controller (string nic, EventLog eLog)
        {
          logger = eLog;

          // A failure is only logged; the Controller is still built with that member left null.
          try
          {
            shell = new Shell("Add-PSSnapIn Microsoft.HPC");
          }
          catch (Exception exp)
          {
            log ("Error creating Shell: " + exp.Message);
          }


          try
          {
            clientUDP = new UDPclient(nic);
          }
          catch (Exception exp)
          {
            log ("Error getting NIC: " + exp.Message);
          }

          reservedNodes = new HashSet<string>();
          queue = new List<PSObject>();
        }

        /// <summary>
        /// Watcher method triggered when a Cluster Event happens. Takes action
        /// based on the Event.
        /// </summary>
        public void watcher_EventRecordWritten(object sender, EventRecordWrittenEventArgs e)
       {
            log(string.Format("Event: {0}, Job: {1}", e.EventRecord.Id, e.EventRecord.Properties[0].Value));

            EventRecord arg = e.EventRecord;

            // Ids 1, 2 and 4 share one handler; id 3 and any unlisted id do nothing.
            switch (arg.Id)
            {
                case 0:
                    string jobId = arg.Properties[0].Value.ToString();
                    jobCreated(jobId);
                    break;
                case 1:
                case 2:
                case 4:
                    jobEnded();
                    break;
                case 13:
                    string machineGuid = arg.Properties[0].Value.ToString();
                    updateReservedSet(machineGuid);
                    break;
                case 3:
                    break;
            }
        }


        /// <summary>
        /// Updates the reserved list removing the node that is down.
        /// </summary>
        /// <param name="nodeName"> Name of the node.
        /// </param>
        private void updateReservedSet (string nodeName)
        {
            // The event carries a node name, but reservedNodes holds machine GUIDs, so the name is
            // looked up first.
            Collection<PSObject> machineGuid = shell.run("get-hpcnode -Name {0} | %{{ $_.MachineGuid }}",
                quote(nodeName));
            reservedNodes.Remove(machineGuid[0].ToString());
        }
        
        /// <summary>
        /// Sends the NIC the request message.
        /// </summary>
        /// <param name="msg"> Message to send.
        /// </param>
        private void sendRequest (string msg)
        {
            //Keep trying...
            bool flag = true;
            // The delay doubles after every timeout (5 s, 10 s, 20 s, ...) and retries never stop.
            // This blocks the event handler until an acknowledgement arrives.
            int wait = 5000;

            log("Request sent:" + msg);

            while (true)
            {
                try
                {
                    //Attempt...
                    clientUDP.sendMsg(msg);
                    break;
                }
                catch (AckTimeout)
                {
                    log("Request timeout");
                    //Wake up Socorro if NO Ack
                    if (flag)
                    {
                        // Called only on the first timeout of each request.
                        Socorro.call();
                        flag = false;
                    }
                    //Thead is blocked so Socorro has to react
                    Thread.Sleep(wait);
                    wait *= 2;
                }
            }
        }

        /// <summary>
        /// Fitters the reserved and queue lists depending on the events.
        /// </summary>
        /// <param name="jobID"> The ID of the job created.
        /// </param>
        private void jobCreated(string jobID)
        {

            Collection<PSObject> job = shell.run("Get-HPCJob {0}", quote(jobID));

            string state  = job[0].Properties["State"].Value.ToString();
            // Two cores per node: MinCores 8 needs 4 nodes, and an odd count rounds down, so
            // MinCores 1 needs 0.
            int nodes = (int) job[0].Properties["MinCores"].Value/2;

            if (state == JobStateQueue)
            {
                //Complete the number of nodes needed. Check the online+OK pool of machines.
                Collection<PSObject> downOnMach = shell.run(MSUnreachableNodes);
                Collection<PSObject> onlineMach = shell.run(MSIdleNodes);


                // Unreachable nodes count as available because they can be woken, e.g. 3 idle + 2
                // unreachable - 1 reserved = 4.
                int available = onlineMach.Count + downOnMach.Count - reservedNodes.Count;

                if (available >= nodes)
                {
                    // Idle nodes already reserved for another job are skipped and not counted; a job
                    // that needs no node reserves none.
                    foreach (PSObject p in onlineMach)
                    {
                        if (nodes == 0 || reservedNodes.Add(p.ToString()) && --nodes == 0)
                            break;
                    }

                    if (nodes > 0)
                    {
                        // The remainder is taken from the unreachable pool and woken.
                        requestWake(downOnMach, nodes);
                    }
                }
                else
                {
                    // The whole job object is kept so jobEnded can check it again later.
                    queue.Add(job[0]);
                }
            }
        }

        /// <summary>
        /// Gets the list of actions to do when a job has finished.
        /// </summary>
        private void jobEnded()
        {
            System.Threading.Thread.Sleep(2000); 
                  
            Collection<PSObject> currentDown;    //Get the list of nodes Down on Node
            Collection<PSObject> onlineMach;

            try
            {
                currentDown = shell.run(MSUnreachableNodes);
            }
            catch (ShellException)
            {
                currentDown = new Collection<PSObject>();
            }
            catch (Exception e)
            {
                currentDown = new Collection<PSObject>();
                log(string.Format("Error getting Cluster Information:\n{0}", e.Message));
            }

            try
            {
                onlineMach = shell.run(MSIdleNodes);
            }
            catch (ShellException)
            {
                onlineMach = new Collection<PSObject>();
            }
            catch (Exception e)
            {
                onlineMach = new Collection<PSObject>();
                log(string.Format("Error getting Cluster Information:\n{0}", e.Message));
            }

            PSObject job = getJobFromQueue(onlineMach.Count + currentDown.Count);

            // When no queued job fits the nodes present, idle non-head nodes are released instead.
            if (job == null)
            {
                requestDown();
            }
            else
            {
                int nodes = (int) job.Properties["MinCores"].Value/2;
                // Only the shortfall beyond the idle nodes is woken; the idle nodes are not
                // reserved here.
                if (nodes - onlineMach.Count > 0)
                {
                    requestWake(currentDown, nodes - onlineMach.Count);
                }
            }
        }
                
        /// <summary>
        /// Request the NIC to start N machines that are in the nodes list.
        /// </summary>
        /// <param name="nodes"> Pool of machines to wake up.
        /// </param>
        /// <param name="n"> Number of machines to wake up.
        /// </param>
        private void requestWake(Collection<PSObject> nodes, int n)
        {
           string msg = string.Format("{0}", WakeRequest);
           int count = 0;

            foreach (PSObject machine in nodes)
            {
                string s = machine.ToString();

                // Already reserved nodes are skipped and not counted, so the message may list
                // fewer than n GUIDs, or none.
                if (reservedNodes.Add(s))
                {
                    msg += " " + s;
                    if (++count == n)
                       break;
                }
            }
            sendRequest(msg);
        }

        /// <summary>
        /// Ask the server to turn off unused machines if possible.
        /// </summary>
        private void requestDown()
        {
            Collection<PSObject> elem = shell.run(MSReleaseMachines);

            // Nothing is sent when no node is idle.
            if (elem.Count == 0)
            {
                log("No node to stop.");
                return;
            }

            string msg = string.Format("{0}", StandbyRequest);
            
            foreach (PSObject p in elem)
            {
                string s = p.ToString();
                msg += " " + s;
            }

            sendRequest(msg);
        }

        /// <summary>
        /// Gets a job from the queue.
        /// </summary>
        /// <param name="n"> Number of nodes that must be part of the job.
        /// </param>
        private PSObject getJobFromQueue (int n)
        {
            PSObject job = null;
            // Scans in arrival order and removes only the first job that fits.
            for (int index = 0; index < queue.Count; index++ )
            {
                if ((int) queue[index].Properties["MinCores"].Value/2 <= n)
                {
                    job = queue[index];
                    queue.RemoveAt(index);
                    break;
                }
            }

            return job;
        }

    }
}
