/*
 * Bootstrapper application that plugs the Torritix install bundle into the shared UWD
 * bootstrapper. OnStartup builds the real native wrapper and the TorritixUWDInstallBundle model,
 * while InitTest lets a test context supply the wrapper instead. InitializeModel then hands that
 * wrapper, with the base services, to the model through a TorritixUWDInstallBundleContext.
 */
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
    /// Exported through MEF as IUWDBootstrapper, and registered as the WiX bootstrapper application
    /// by the assembly attribute above.
    /// </summary>
    [Export(typeof(IUWDBootstrapper))]
    public class MelsaLia : UWDBootstrapper
    {
        /// <summary>
        /// Whatever this holds when InitializeModel runs is what the model receives, null included.
        /// </summary>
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
            TorritixUWDInstallBundleContext bundleContext = new TorritixUWDInstallBundleContext();
            bundleContext.InteractionService = this;
            bundleContext.EngineWrapper = EngineWrapper;
            bundleContext.CommandWrapper = CommandWrapper;
            bundleContext.Logger = m_logger;
            bundleContext.CommandLineParser = m_cmdParser;
            bundleContext.FileSystem = m_fileSystem;
            bundleContext.XmlDocumentWrapperProvider = m_xmlDocumentWrapperProvider;
            bundleContext.RegistryKeyWrapperProvider = m_registryKeyWrapperProvider;
            bundleContext.OsSystem = m_osSystem;
            bundleContext.PnPDevice = m_pnpDevice;
            bundleContext.Win32ApiWrapper = m_win32ApiWrapper;
            bundleContext.TorritixWin32ApiWrapper = m_torritixWin32ApiWrapper;
            bundleContext.NotificationPopupProvider = m_notificationPopupProvider;

            Model.Init(bundleContext);
        }
        #endregion

        #region BootstrapperApplication callbacks overrides
        protected override void OnStartup(StartupEventArgs args)
        {
            base.OnStartup(args);
            // Set here on the normal startup path; InitTest assigns it instead under test.
            m_torritixWin32ApiWrapper = new TorritixWin32ApiWrapper();

            // Choosing this model is what makes Model.Init require the Torritix context built in
            // InitializeModel.
            Model = new TorritixUWDInstallBundle();
        }
        #endregion
    }
}
