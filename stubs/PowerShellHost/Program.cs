// Part of the Windows PowerShell stand-in (stubs/PowerShell.cs): the real PowerShell 7 that runs
// one runspace's scripts for the process that started it. Each line read is one invocation, its
// scripts in Base64 separated by spaces; the answer is a line an output object (O), property (P:
// name, value, .NET type), error record (E) or terminating error (T), then ".". It ends when its
// input closes, that is when its parent ends.
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;

static string Encode(string? text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));

var state = InitialSessionState.CreateDefault();
// PowerShell 7 has no snap-ins: Windows PowerShell's Add-PSSnapIn NAME imports module NAME.
state.Commands.Add(new SessionStateFunctionEntry("Add-PSSnapIn", "param([string[]] $Name) Import-Module $Name -Global"));
using var runspace = RunspaceFactory.CreateRunspace(state);
runspace.Open();
var answer = Console.Out;
Console.SetOut(TextWriter.Null);

string? line;
while ((line = Console.ReadLine()) != null)
{
    using var shell = PowerShell.Create();
    shell.Runspace = runspace;
    foreach (var script in line.Split(' '))
        shell.AddScript(Encoding.UTF8.GetString(Convert.FromBase64String(script)));
    try
    {
        foreach (var result in shell.Invoke())
        {
            if (result == null)
                continue;
            answer.WriteLine("O " + Encode(result.ToString()));
            foreach (var property in result.Properties)
            {
                object? value;
                try { value = property.Value; } catch (Exception) { continue; }
                answer.WriteLine($"P {Encode(property.Name)} {Encode(Convert.ToString(value, CultureInfo.InvariantCulture))} {value?.GetType().FullName}");
            }
        }
        foreach (var error in shell.Streams.Error)
            answer.WriteLine("E " + Encode(error.ToString()));
    }
    catch (RuntimeException e)
    {
        answer.WriteLine("T " + Encode(e.Message));
    }
    answer.WriteLine(".");
    answer.Flush();
}
