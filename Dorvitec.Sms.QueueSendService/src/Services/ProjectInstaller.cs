/*
 * Sets up the Windows service registration at install time, using the display name and service
 * name from ConfigData instead of the names fixed in the designer.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace Dorvitec.Services
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
            // Must come after InitializeComponent, because that call sets its own fixed names,
            // which these two lines replace.
            this.serviceInstaller1.DisplayName = Configure.ConfigData.InstallServiceDisplayName;
            this.serviceInstaller1.ServiceName = Configure.ConfigData.InstallServiceName;
        }
    }
}
