using System;
using System.Linq;
using System.Reflection;
using Daltavex.Management;
using Microsoft.ManagementConsole;

namespace Mmc
{
    /// <summary>
    /// MMC's part for the DaltaVex snap-in: creates and initialises it, opens the default view of
    /// its root node "DaltaVex Admin" and prints the view; on Enter, invokes the view's Refresh
    /// action and prints it again.
    /// </summary>
    public static class Program
    {
        /// <summary>MMC calls the snap-in's and the view's protected members itself.</summary>
        private static void call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        public static MmcListView Open()
        {
            DaltaVexSnapIn snapIn = new DaltaVexSnapIn();
            call(snapIn, "OnInitialize");
            ScopeNode root = snapIn.PrimaryNode.Children.Single(node => node.DisplayName == "DaltaVex Admin");
            MmcListView view = (MmcListView) Activator.CreateInstance(root.ViewDescriptions[root.ViewDescriptions.DefaultIndex].ViewType);
            call(view, "OnInitialize", new AsyncStatus());
            return view;
        }

        public static void Invoke(MmcListView view, string action)
        {
            call(view, "OnAction", view.ActionsPaneItems.Single(item => item.DisplayTitle == action), new AsyncStatus());
        }

        private static void print(MmcListView view)
        {
            Console.WriteLine("Columns: " + string.Join(", ", view.Columns.Select(column => column.Title)));
            foreach (ResultNode row in view.ResultNodes)
                Console.WriteLine("{0}: {1}", row.DisplayName, string.Join(", ", row.SubItemDisplayNames));
        }

        static void Main()
        {
            MmcListView view = Open();
            print(view);
            Console.ReadLine();
            Invoke(view, "Refresh");
            print(view);
        }
    }
}
