/*
 * Tests a shared Shell built with two setup statements: later runs see their variables, run fills
 * {0}-style placeholders from its arguments with doubled braces kept as literal braces, returned
 * objects keep their property types, and an error record makes run throw ShellException.
 */
using System.Linq;
using shell;
using Xunit;

namespace tests
{
    public class ShellTests
    {
        /// <summary>
        /// Static, so all four tests share this one shell and its setup variables.
        /// </summary>
        private static readonly Shell shell = new Shell("$greeting = 'hello'", "$count = 3");

        [Fact]
        public void SetupStateIsSeenByLaterRuns()
        {
            Assert.Equal(new[] { "hello", "3" }, shell.run("$greeting; $count").Select(o => o.ToString()));
        }

        [Fact]
        public void RunFormatsArgumentsAndDoubledBraces()
        {
            // Formatted, this becomes 1..3 | %{ $_ * 2 }, giving 2, 4, 6.
            Assert.Equal(new[] { "2", "4", "6" }, shell.run("1..{0} | %{{ $_ * {1} }}", "3", "2").Select(o => o.ToString()));
        }

        [Fact]
        public void PropertiesKeepTheirType()
        {
            var job = shell.run("[pscustomobject]@{{ State = 'Queued'; MinCores = {0} }}", "8").Single();
            Assert.Equal(8, (int) job.Properties["MinCores"].Value);
            Assert.Equal("Queued", job.Properties["State"].Value);
        }

        [Fact]
        public void ErrorRecordRaisesShellException()
        {
            var error = Assert.Throws<ShellException>(() => shell.run("Write-Error 'no such job'; 'after'"));
            Assert.Contains("no such job", error.Message);
        }
    }
}
