namespace HpcClusterController
{
    partial class ProjectInstaller
    {
        /// <summary> 
        /// Description for field "components".
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Description for method "Dispose".
        /// </summary>
        /// <remarks> 
        /// Clean that resources being used.
        /// </remarks>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
        if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Description for method "InitializeComponent".
        /// </summary>
        /// <remarks>
        /// Required method for Designer support, using code editor does not modifiy it;
        /// use Designer instead.
        /// </remarks>
        private void InitializeComponent()
        {
            this.serviceProcessInstallerHpcDaltaVex = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstallerHpcDaltaVex = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstallerHpcDaltaVex
            // 
            this.serviceProcessInstallerHpcDaltaVex.Password = null;
            this.serviceProcessInstallerHpcDaltaVex.Username = null;
            // 
            // serviceInstallerHpcDaltaVex
            // 
            this.serviceInstallerHpcDaltaVex.ServiceName = "DaltaVex HPC Service";
            this.serviceInstallerHpcDaltaVex.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
        // 
        // ProjectInstaller
        // 
        this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstallerHpcDaltaVex,
            this.serviceInstallerHpcDaltaVex});
        }

        #endregion

        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstallerHpcDaltaVex;
        private System.ServiceProcess.ServiceInstaller serviceInstallerHpcDaltaVex;
    }
}
