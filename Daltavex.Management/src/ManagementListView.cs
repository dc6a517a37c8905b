/*
 * Shows one row per Hyper-V Server computer found in the directory, with its running VM count and
 * processor ratio. OnInitialize builds the columns, fills the rows once through Refresh, then adds
 * a Refresh action to the actions pane. OnAction sends that action back to Refresh by its tag.
 * Every refresh rebuilds the whole list and queries each host in turn through Counters.
 */
using System;
using System.Collections.Generic;
using Microsoft.ManagementConsole;
using System.Management;

namespace Daltavex.Management
{

    public class ManagementListView : MmcListView
    {

        MmcListViewColumn NodeColumn;
        MmcListViewColumn VirtualMachinesColumn;
        MmcListViewColumn LoadColumn;
        MmcListViewColumn ProcRatioColumn;
        MmcListViewColumn StatusColumn;

        protected override void OnInitialize(AsyncStatus status)
        {

            this.NodeColumn = new MmcListViewColumn("Node");
            this.VirtualMachinesColumn = new MmcListViewColumn("Running Virtual Machines");
            this.LoadColumn = new MmcListViewColumn("Memory Load");
            this.ProcRatioColumn = new MmcListViewColumn("Processor Ratio");
            this.StatusColumn = new MmcListViewColumn("Status");

            // Only these three columns are added. The first shows each row's display name, and the
            // order matters, because Refresh fills the sub-items in the same order: VM count first,
            // then ratio.
            this.Columns.AddRange(new MmcListViewColumn[] { this.NodeColumn, this.VirtualMachinesColumn, this.ProcRatioColumn });

            Refresh();

            // The last argument is the tag that OnAction switches on, so it must stay equal to the
            // "Refresh" case.
            Microsoft.ManagementConsole.Action refreshAction = new Microsoft.ManagementConsole.Action("Refresh", "refresh", -1, "Refresh");
            refreshAction.Checked = true;
            this.ActionsPaneItems.Add(refreshAction);

            base.OnInitialize(status);
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // A tag that is not a string becomes null, matches no case and is ignored.
            string tag = action.Tag as string;
            switch (tag)
            {
                case "Refresh":
                    Refresh();
                    break;
            }
        }

        private void Refresh()
        {

            // Clearing first keeps repeated refreshes from duplicating rows.
            this.ResultNodes.Clear();

            // Reads Active Directory through the WMI LDAP provider, where ds_ properties map to
            // directory attributes, so only computers whose operatingSystem is exactly 'Hyper-V
            // Server' are listed.
            ManagementObjectSearcher Searcher = new ManagementObjectSearcher("root\\directory\\ldap", "SELECT ds_name FROM ds_computer WHERE ds_operatingSystem = 'Hyper-V Server'");

            foreach (ManagementObject item in Searcher.Get())
            {
                ResultNode node = new ResultNode();
                string name = (string) item.GetPropertyValue("ds_name");
                // Each host gets two separate WMI connections, and the loop waits for both before
                // moving on.
                int vm = Counters.getVMCount(name);
                double ratio = Counters.getProcessorRatio(name);

                node.DisplayName = name;
                // The -1 sentinel becomes "n/a"; for example vm 3 and ratio 0.75 show as "3" and
                // "0.75".
                node.SubItemDisplayNames.AddRange(new string[] { vm != -1 ? vm.ToString() : "n/a", ratio != -1 ? ratio.ToString() : "n/a" });
                this.ResultNodes.Add(node);
            }
        }

    }
}
