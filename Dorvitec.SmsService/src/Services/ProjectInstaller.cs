/*
 * Registers the service for installation, replacing the designer's fixed names with the configured
 * ones.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Dorvitec.Services
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
            serviceInstaller1.DisplayName = Configure.ConfigData.InstallServiceDisplayName;
            serviceInstaller1.ServiceName = Configure.ConfigData.InstallServiceName;
        }
    }
}
