/*
 * Writes the NIC chosen during setup into the installed service's configuration file, then warns
 * the installing user about their account. After the base install, the path of the assembly's
 * .config file comes from the installer context, and the document is walked down from
 * configuration to appSettings to the entry keyed NIC, whose value attribute is replaced and
 * saved. Each step happens only if the node before it was found, so a missing section leaves the
 * file untouched.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;
using System.Xml;
using System.Windows.Forms;

namespace HpcClusterController
{
    /// <summary> 
    /// Represents the installer class for the HpcClusterController.
    /// </summary>
    [RunInstaller (true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary> 
        /// Prepare, Install and Configure NIC specified by the setup.
        /// </summary>        
        /// <param name="savedState">IDictionary containing the state 
        /// of the computer before installation.
        /// </param>
        public override void  Install (IDictionary savedState)
        {
            //Install the service
            base.Install (savedState);

            try 
            {
                string NIC = Context.Parameters["NICVAL"];
                // The installer context supplies the service executable's path in assemblypath,
                // and the config file sits beside it with .config appended.
                string configFilePath =  Context.Parameters["assemblypath"] + ".config";

                XmlDocument configFile = new XmlDocument ();
                configFile.XmlResolver = null;
                configFile.Load (configFilePath);
                XmlNode root = null; 
                // No break, so if several children match, the last one wins; the same holds for
                // the two loops below.
                foreach (XmlNode node in configFile.ChildNodes)
                    if (node.Name == "configuration")
                        root = node;

                if (root != null)
                {                     
                    XmlNode appSettings = null;
                    foreach (XmlNode node in root.ChildNodes)
                        if (node.Name == "appSettings")
                        appSettings = node;

                    if (appSettings != null)
                    {
                        XmlNode Net = null;
                        foreach (XmlNode node in appSettings.ChildNodes)
                            if (node.Attributes?["key"] != null)
                                if (node.Attributes["key"].Value == "NIC")
                                  Net = node;

                        if (Net != null)
                        {
                            XmlAttribute modify = Net.Attributes["value"];
                            modify.Value = NIC;
                            configFile.Save (configFilePath);
                        }
                                                        
                    }
                }
            }
            catch (Exception exp)
            {
                // Errors are shown and swallowed, so installation still succeeds; the config keeps
                // its previous NIC, and the service logs an unspecified interface if that is empty
                // or 0.0.0.0.
                MessageBox.Show (exp.Message, exp.Source);
            }

            // Only these two exact spellings avoid the warning; the check never stops the install.
            if (Environment.UserName != "Administrator" && Environment.UserName != "administrator")
            {
              MessageBox.Show ("Warning:\nYou are installing DaltaVex Failover Controller with an user different from Administrator.\nBe sure that the user is part of the Domain Administrators Group");
            }

            // A domain name equal to the machine name means a local account.
            if (Environment.UserDomainName == Environment.MachineName)
            {
              MessageBox.Show ("Warning:\nYou are using a Local User, DaltaVex Failover Controller must be installed with Domain Administrator Privileges");
            }
                     

        }    
    }
}
