// Stand-in for Windows PowerShell (System.Management.Automation), which Mono lacks: the members
// that shell.Shell calls. Each Runspace hands its scripts to one child process that runs the real
// PowerShell 7 (stubs/PowerShellHost) and lives as long as the runspace, so state persists.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation.Runspaces
{
    public class InitialSessionState
    {
        public static InitialSessionState CreateDefault()
        {
            return new InitialSessionState();
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(InitialSessionState state)
        {
            // The session state is ignored here. The host builds its own default state with
            // Add-PSSnapIn, while the real factory builds the runspace from the state passed in.
            return new Runspace();
        }
    }

    public class Runspace
    {
        private Process host;

        public void Open()
        {
            // The build writes where the host program is into this assembly.
            string path = typeof(Runspace).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(a => a.Key == "PowerShellHost").Value;
            host = Process.Start(new ProcessStartInfo("dotnet", "\"" + path + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
        }

        internal List<string> Invoke(List<string> scripts)
        {
            host.StandardInput.WriteLine(string.Join(" ", scripts.Select(s => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)))));
            List<string> lines = new List<string>();
            string line;
            while ((line = host.StandardOutput.ReadLine()) != ".")
            {
                if (line == null)
                    throw new InvalidOperationException("The PowerShell host ended.");
                lines.Add(line);
            }
            return lines;
        }
    }
}

namespace System.Management.Automation
{
    public class PSObject
    {
        private readonly string text;
        public readonly Dictionary<string, PSPropertyInfo> Properties = new Dictionary<string, PSPropertyInfo>(StringComparer.OrdinalIgnoreCase);

        internal PSObject(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class PSPropertyInfo
    {
        public object Value;
    }

    public class ErrorRecord
    {
        private readonly string text;

        internal ErrorRecord(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class PSDataStreams
    {
        public readonly Collection<ErrorRecord> Error = new Collection<ErrorRecord>();
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class PowerShell
    {
        private readonly List<string> scripts = new List<string>();
        public Runspace Runspace { get; set; }
        public PSDataStreams Streams { get; } = new PSDataStreams();

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            scripts.Add(script);
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            Collection<PSObject> results = new Collection<PSObject>();
            // A PowerShell whose Runspace was never set throws NullReferenceException here. The
            // real one creates a default runspace for the call.
            foreach (string line in Runspace.Invoke(scripts))
            {
                string[] field = line.Split(new[] { ' ' }, 4);
                switch (field[0])
                {
                    case "O":
                        results.Add(new PSObject(Decode(field[1])));
                        break;
                    case "P":
                        // Primitive values come back as their own .NET type, anything else as text.
                        Type type = field[3] == "" ? null : Type.GetType(field[3]);
                        string text = Decode(field[2]);
                        results[results.Count - 1].Properties[Decode(field[1])] = new PSPropertyInfo
                        {
                            Value = field[3] == "" ? null : type != null && type.IsPrimitive ? Convert.ChangeType(text, type, CultureInfo.InvariantCulture) : text
                        };
                        break;
                    case "E":
                        Streams.Error.Add(new ErrorRecord(Decode(field[1])));
                        break;
                    case "T":
                        // Every terminating error becomes a plain RuntimeException carrying only
                        // the message. The real Invoke throws the error's own exception type,
                        // often one derived from RuntimeException.
                        throw new RuntimeException(Decode(field[1]));
                }
            }
            return results;
        }

        private static string Decode(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
