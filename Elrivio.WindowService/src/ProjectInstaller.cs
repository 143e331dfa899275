/*
 * Registers both services with the installer run by the install and uninstall switches, under the
 * LocalSystem account set in InitializeComponent.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace Elrivio.WindowService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void serviceInstaller2_AfterInstall(object sender, InstallEventArgs e)
        {

        }

        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {

        }
    }
}
