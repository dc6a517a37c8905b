using System;
using System.IO;
using System.Linq;
using Microsoft.ManagementConsole;
using Xunit;

namespace tests
{
    /// <summary>The snap-in as examples/Mmc hosts it, on a copy of that example's WMI repository.</summary>
    public class SnapInTests
    {
        private readonly string repository = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SnapInTests()
        {
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../examples/Mmc/repository"));
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                string copy = repository + file.Substring(sample.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", repository);
        }

        private static string[] rows(MmcListView view)
        {
            return view.ResultNodes.Select(row => row.DisplayName + ": " + string.Join(", ", row.SubItemDisplayNames)).ToArray();
        }

        [Fact]
        public void ListsEachHyperVHostWithRunningVmsAndProcessorRatio()
        {
            // HV01: 2 of 3 machines running, 6 virtual processors over 2 sockets of 4; HV03 has no
            // folder, so it cannot be reached; FILES01 is not a Hyper-V Server.
            MmcListView view = Mmc.Program.Open();
            // The first column shows each row's name, the others its sub-items in order.
            Assert.Equal(new[] { "Node", "Running Virtual Machines", "Processor Ratio" }, view.Columns.Select(column => column.Title));
            Assert.Equal(new[] { "HV01: 2, 0.75", "HV02: 1, 1.5", "HV03: n/a, n/a" }, rows(view));
        }

        [Fact]
        public void RefreshShowsTheRepositoryChanges()
        {
            MmcListView view = Mmc.Program.Open();
            string machines = Path.Combine(repository, "HV01/root/virtualization/Msvm_ComputerSystem.csv");
            File.WriteAllText(machines, File.ReadAllText(machines).Replace("build01,3", "build01,2"));
            File.WriteAllText(Path.Combine(repository, "HV01/root/cimv2/Win32_Processor.csv"), "DeviceID,NumberOfLogicalProcessors\nCPU0,4\n");

            Mmc.Program.Invoke(view, "Refresh");
            Assert.Equal(new[] { "HV01: 3, 1.5", "HV02: 1, 1.5", "HV03: n/a, n/a" }, rows(view));
        }
    }
}
