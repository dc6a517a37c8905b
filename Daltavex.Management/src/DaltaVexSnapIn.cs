using System.ComponentModel;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using System.Management;

namespace Daltavex.Management
{
    /// <summary>
    /// Represents an MMC Namespace Extension Snap-in and it implements the
    /// INamespaceExtension COM interface.
    /// </summary>
    [SnapInSettings("{6FF0D8C8-E241-4EB0-B0BD-185448CB2A8A}",
        DisplayName = "DaltaVex Admin",
        Description = "DaltaVex Administration SnapIn",
        Vendor = "RALVONO Zentenex")]
    [ExtendsNodeType("{1E5F3C57-CA68-4194-AE4B-45B4EA171E37}")]
    public class DaltaVexSnapIn : NamespaceExtension
    {
        /// <summary>
        /// The clipboard format ID which is used to clone the snap-in to a different machine.
        /// </summary>
        private const string machineNameClipboardFormatId = "MMC_SNAPIN_MACHINE_NAME";

        /// <summary>
        /// The single root node.
        /// </summary>
        private ScopeNode RootNode;

        /// <summary>
        /// Initializes a new instance of the <see cref="DaltaVexSnapIn"/> class.
        /// </summary>
        public DaltaVexSnapIn()
            : base()
        {
            // Registering this clipboard format lets MMC pass along the name of the machine the
            // snap-in targets when it is cloned to a different machine.
            base.PrimaryNode.SharedData.Add(new SharedDataItem(machineNameClipboardFormatId));

        }

        /// <summary>
        /// The snap-in has just been instantiated, so initialize.
        /// </summary>
        protected override void OnInitialize()
        {

            this.RootNode = new ScopeNode();
            this.RootNode.DisplayName = "DaltaVex Admin";
            // This enables the standard Refresh verb on the root node.
            this.RootNode.EnabledStandardVerbs = StandardVerbs.Refresh;

            base.PrimaryNode.Children.Add(this.RootNode);

            MmcListViewDescription listViewDescription = new MmcListViewDescription();
            listViewDescription.DisplayName = "Failover Cluster Nodes (MmcListView)";
            // MMC creates this list view type itself when the node is shown, so the type needs a
            // constructor it can call without arguments.
            listViewDescription.ViewType = typeof(ManagementListView);

            this.RootNode.ViewDescriptions.Add(listViewDescription);
            // Index 0 picks the only view that was added as the one shown when the node opens.
            this.RootNode.ViewDescriptions.DefaultIndex = 0;

        }
    }
}
