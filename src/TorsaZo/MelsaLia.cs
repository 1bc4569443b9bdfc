using System.ComponentModel.Composition;
using BootstrapperUX;
using BootstrapperUX.Models;
using TorsaZo.Models;
using MelsaLia.Win32Api;
using UWDBootstrapper_Common;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(TorsaZo.MelsaLia))]

namespace TorsaZo
{
    /// <summary>
    /// Exported through MEF as the IUWDBootstrapper implementation for the host to discover.
    /// </summary>
    [Export(typeof(IUWDBootstrapper))]
    public class MelsaLia : UWDBootstrapper
    {
        private ITorritixWin32ApiWrapper m_torritixWin32ApiWrapper;

        #region UWDBootstrapper members
        public override void InitTest(IUWDInstallBundle installBundle, IUWDBootstrapperContext uwdBootstrapperContext)
        {
            base.InitTest(installBundle, uwdBootstrapperContext);
            // Test path: the wrapper comes from the supplied context and is null when that context
            // is not a MelsaLiaContext.
            m_torritixWin32ApiWrapper = (uwdBootstrapperContext as global::MelsaLia.Models.MelsaLiaContext)?.TorritixWin32ApiWrapper;
        }

        protected override void InitializeModel()
        {
            // Copies every shared service plus the hook wrapper into the context that Model.Init
            // expects, as TorritixUWDInstallBundle.Init rejects any other context type.
            TorritixUWDInstallBundleContext updatesContext = new TorritixUWDInstallBundleContext();
            updatesContext.InteractionService = this;
            updatesContext.EngineWrapper = EngineWrapper;
            updatesContext.CommandWrapper = CommandWrapper;
            updatesContext.Logger = m_logger;
            updatesContext.CommandLineParser = m_cmdParser;
            updatesContext.FileSystem = m_fileSystem;
            updatesContext.XmlDocumentWrapperProvider = m_xmlDocumentWrapperProvider;
            updatesContext.RegistryKeyWrapperProvider = m_registryKeyWrapperProvider;
            updatesContext.OsSystem = m_osSystem;
            updatesContext.PnPDevice = m_pnpDevice;
            updatesContext.Win32ApiWrapper = m_win32ApiWrapper;
            updatesContext.TorritixWin32ApiWrapper = m_torritixWin32ApiWrapper;
            updatesContext.NotificationPopupProvider = m_notificationPopupProvider;

            Model.Init(updatesContext);
        }
        #endregion

        #region BootstrapperApplication callbacks overrides
        protected override void OnStartup(StartupEventArgs args)
        {
            base.OnStartup(args);
            // Created before the model so InitializeModel can pass it on.
            m_torritixWin32ApiWrapper = new TorritixWin32ApiWrapper();

            Model = new TorritixUWDInstallBundle();
        }
        #endregion
    }
}
