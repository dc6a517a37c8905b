// Stand-in for MMC 3.0's managed snap-in library (Microsoft.ManagementConsole), which needs
// Windows' MMC: the members that the DaltaVex snap-in calls, holding its nodes, views, columns,
// result rows and actions in memory. MMC's own part, creating the snap-in and its views and
// calling their OnInitialize and OnAction, is examples/Mmc.
using System;
using System.Collections.Generic;

namespace Microsoft.ManagementConsole
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SnapInSettingsAttribute : Attribute
    {
        /// <summary>
        /// snapInId is dropped here. The real attribute keeps it as the snap-in's identifier.
        /// </summary>
        public SnapInSettingsAttribute(string snapInId)
        {
        }

        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Vendor { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExtendsNodeTypeAttribute : Attribute
    {
        public ExtendsNodeTypeAttribute(string nodeType)
        {
        }
    }

    [Flags]
    public enum StandardVerbs
    {
        Refresh = 1
    }

    public class SharedDataItem
    {
        public SharedDataItem(string clipboardFormatId)
        {
        }
    }

    public class ScopeNode
    {
        public string DisplayName { get; set; }
        public StandardVerbs EnabledStandardVerbs { get; set; }
        public List<ScopeNode> Children { get; } = new List<ScopeNode>();
        public ViewDescriptionCollection ViewDescriptions { get; } = new ViewDescriptionCollection();
    }

    public class ViewDescriptionCollection : List<MmcListViewDescription>
    {
        public int DefaultIndex { get; set; }
    }

    public class MmcListViewDescription
    {
        public string DisplayName { get; set; }
        public Type ViewType { get; set; }
    }

    public class AsyncStatus
    {
    }

    public class MmcListViewColumn
    {
        public MmcListViewColumn(string title)
        {
            Title = title;
        }

        public string Title { get; }
    }

    public class ResultNode
    {
        public string DisplayName { get; set; }
        public List<string> SubItemDisplayNames { get; } = new List<string>();
    }

    public class Action
    {
        /// <summary>
        /// helpText and imageIndex are dropped here, so only the title and tag can be read back.
        /// The real action keeps both.
        /// </summary>
        public Action(string displayTitle, string helpText, int imageIndex, object tag)
        {
            DisplayTitle = displayTitle;
            Tag = tag;
        }

        public string DisplayTitle { get; }
        public object Tag { get; }
        public bool Checked { get; set; }
    }

    public abstract class MmcListView
    {
        public List<MmcListViewColumn> Columns { get; } = new List<MmcListViewColumn>();
        public List<ResultNode> ResultNodes { get; } = new List<ResultNode>();
        public List<Action> ActionsPaneItems { get; } = new List<Action>();

        protected virtual void OnInitialize(AsyncStatus status)
        {
        }

        protected virtual void OnAction(Action action, AsyncStatus status)
        {
        }
    }
}

namespace Microsoft.ManagementConsole.Advanced
{
    public class PrimaryScopeNode : ScopeNode
    {
        public List<SharedDataItem> SharedData { get; } = new List<SharedDataItem>();
    }

    public abstract class NamespaceExtension
    {
        public PrimaryScopeNode PrimaryNode { get; } = new PrimaryScopeNode();

        protected virtual void OnInitialize()
        {
        }
    }
}
