/*
 * Queries a host over WMI for Hyper-V figures. getVMCount counts the running virtual machines in
 * root\virtualization. getProcessorRatio divides the number of virtual processors by the host's
 * total logical processors, which it reads from root\cimv2. Each call opens its own scopes and
 * shares no state, and returns -1 when a COMException is raised.
 */
namespace Daltavex.Management
{
    using System;
using System.Runtime.InteropServices;
using System.Management;

    class Counters
    {




        public static int getVMCount(string computer)
        {
            try
            {
                // Encontrar a quantidade de Máquinas Virtuais em execução
                ObjectQuery vmQuery = new ObjectQuery("SELECT * FROM msvm_computersystem WHERE Caption='Virtual Machine' AND EnabledState=2");
                ManagementScope scope = new ManagementScope(String.Format(@"\\{0}\root\virtualization", computer));
                scope.Connect();
                ManagementObjectSearcher vmSearch = new ManagementObjectSearcher(scope, vmQuery);
                return vmSearch.Get().Count;
            }
            catch (COMException)
            {
                // -1 can never be a real count, so callers use it as the failure sentinel; other
                // exception types are not caught here.
                return -1;
            }
        }

        public static double getProcessorRatio(string computer)
        {
            try
            {
                // proc starts at zero because it accumulates over every Win32_Processor instance,
                // one per physical processor.
                int vm, proc = 0;

                // Encontrar a quantidade de Processos de Máquinas Virtuais alocados
                ObjectQuery vmProcQuery = new ObjectQuery("SELECT * FROM MSVM_Processor");
                ManagementScope scope = new ManagementScope(String.Format(@"\\{0}\root\virtualization", computer));
                scope.Connect();
                ManagementObjectSearcher vmProcSearch = new ManagementObjectSearcher(scope, vmProcQuery);
                vm = vmProcSearch.Get().Count;

                // Encontrar a quantidade Total de Cores
                ObjectQuery procQuery = new ObjectQuery("SELECT * FROM Win32_Processor");
                ManagementScope scope2 = new ManagementScope(String.Format(@"\\{0}\root\cimv2", computer));
                scope2.Connect();
                ManagementObjectSearcher procSearch = new ManagementObjectSearcher(scope2, procQuery);
                foreach (ManagementObject queryObj in procSearch.Get())
                    proc += int.Parse(queryObj["NumberOfLogicalProcessors"].ToString());

                // Calcular a quantidade de Processos para cada Processador
                return Convert.ToDouble(vm) / Convert.ToDouble(proc);
            }
            catch (COMException)
            {
                return -1;
            }
        }
    }
}
