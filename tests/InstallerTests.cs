/*
 * Runs ProjectInstaller as installutil does, against a service path in the temp folder, and checks
 * what it does with that service's .config. A config with an NIC entry in appSettings gets the
 * NICVAL value. A config without one is left byte for byte as it was. A missing config shows
 * exactly one captioned error box, and the install still finishes. The helper presses every box
 * the installer shows, so that Install can return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using HpcClusterController;
using Xunit;

namespace tests
{
    public class InstallerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own random service path
        /// and config file.
        /// </summary>
        private readonly string service = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".exe");

        /// <summary>
        /// Installs as installutil does, pressing OK on each box shown, as a user would. Returns
        /// the boxes' captions: the warnings have none, an error box has its exception's source.
        /// </summary>
        private List<string> install()
        {
            ProjectInstaller installer = new ProjectInstaller();
            installer.Context = new InstallContext();
            installer.Context.Parameters["NICVAL"] = "127.0.0.1";
            installer.Context.Parameters["assemblypath"] = service;
            Thread installing = new Thread(() => installer.Install(new Hashtable()));
            installing.Start();
            List<string> captions = new List<string>();
            HashSet<Form> pressed = new HashSet<Form>();
            // Install runs on its own thread because its boxes block it until pressed. The test
            // thread polls every 200 ms until that thread ends.
            while (!installing.Join(200))
            {
                // pressed.Add is false for a box already seen, so each box is clicked once. ToList
                // is needed because a clicked box leaves OpenForms while the loop runs.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(pressed.Add).ToList())
                    box.Invoke((MethodInvoker) (() =>
                    {
                        captions.Add(box.Text);
                        ((Button) box.AcceptButton).PerformClick();
                    }));
            }
            return captions;
        }

        [Fact]
        public void NicEntryOfTheConfigGetsTheValue()
        {
            // A comment among the entries is passed over.
            File.WriteAllText(service + ".config", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "HpcClusterController.exe.config")).Replace("<appSettings>", "<appSettings><!-- set by the installer -->"));
            // Captionless warnings are allowed here, but no error box.
            Assert.DoesNotContain(install(), caption => caption != "");
            Assert.Contains("<add key=\"NIC\" value=\"127.0.0.1\" />", File.ReadAllText(service + ".config"));
        }

        [Fact]
        public void ConfigWithoutNicIsLeftUnchanged()
        {
            const string config = "<configuration>\n<appSettings><add key=\"Other\" value=\"0.0.0.0\"/></appSettings>\n</configuration>";
            File.WriteAllText(service + ".config", config);
            Assert.DoesNotContain(install(), caption => caption != "");
            Assert.Equal(config, File.ReadAllText(service + ".config"));
        }

        [Fact]
        public void MissingConfigShowsTheErrorAndInstallCompletes()
        {
            // Exactly one captioned box, the error, and the install thread still ended, since
            // install() returned. No config is created.
            Assert.Single(install(), caption => caption != "");
            Assert.False(File.Exists(service + ".config"));
        }
    }
}
