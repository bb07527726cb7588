/*
 * Installer picked up by installation tooling through RunInstaller(true); it registers the service
 * as LocalSystem with automatic start, replacing the designer defaults with names and description
 * from OptionsSettings.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace Dorvitec.Sms.SendService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
            OptionsSettings os = new OptionsSettings();
            serviceInstaller1.DisplayName = os.ServiceDisplayName;
            serviceInstaller1.ServiceName = os.ServiceName;
            serviceInstaller1.Description = os.ServiceDescription;
        }
    }
}
