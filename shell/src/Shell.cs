using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;

namespace shell
{
    public class Shell
    {
        /// <summary>
        /// One runspace shared by the constructor and every run call, so variables, functions and
        /// modules set by the config scripts stay visible to later commands.
        /// </summary>
        private Runspace runspace;

        public Shell(params string[] config)
        {
            this.runspace = RunspaceFactory.CreateRunspace(InitialSessionState.CreateDefault());
            this.runspace.Open();

            PowerShell shell = PowerShell.Create();
            shell.Runspace = this.runspace;

            foreach (string cmd in config)
            {
                // All config scripts go into one pipeline and run in the single Invoke below.
                shell.AddScript(cmd);
            }
            shell.Invoke();
        }

        public Collection<PSObject> run(string cmd, params string[] args)
        {
            PowerShell shell = PowerShell.Create();
            shell.Runspace = this.runspace;

            Collection<PSObject> results = null;

            // cmd is a format string: "Get-Item {0}" with args ["a.txt"] gives "Get-Item a.txt";
            // literal braces, as in script blocks, must be doubled or Format throws
            // FormatException.
            string newCmd = String.Format(cmd, args);
            shell.AddScript(newCmd);

            try
            {
                results = shell.Invoke();

                // The first error-stream record throws, so later errors and the results are not
                // returned.
                foreach (var error in shell.Streams.Error)
                {
                    throw new ShellException(String.Format("PowerShell Error: {0} on command \"{1}\"", error, newCmd));
                }
            }
            catch (RuntimeException ex)
            {
                throw ex;
            }

            return results;
        }
    }

    public class ShellException : Exception
    {
        public ShellException(String Message) : base(Message)
        {

        }
    }
}
