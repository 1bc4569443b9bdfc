// Stand-in for the bootstrapper framework's base application (BootstrapperUX): it creates the services,
// asks the engine to detect, then evaluates the model's launch conditions and quits with their code.
using BootstrapperUX.Models;
using CommonUtils.OsDebugLog;
using CommonUtils.OsFiles.XmlDocumentWrapper;
using CommonUtils.OsSystem;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using UWDBootstrapper_Common;

namespace BootstrapperUX
{
    public abstract class UWDBootstrapper : BootstrapperApplication, IUWDBootstrapper
    {
        protected Logger m_logger;
        protected object m_cmdParser;
        protected object m_fileSystem;
        protected XmlDocumentWrapperProvider m_xmlDocumentWrapperProvider;
        protected object m_registryKeyWrapperProvider;
        protected object m_osSystem;
        protected object m_pnpDevice;
        protected Win32ApiWrapper m_win32ApiWrapper;
        protected object m_notificationPopupProvider;

        public IEngineWrapper EngineWrapper { get; set; }
        public object CommandWrapper { get; set; }
        public IUWDInstallBundle Model { get; set; }

        public virtual void InitTest(IUWDInstallBundle installBundle, IUWDBootstrapperContext uwdBootstrapperContext)
        {
            UWDBootstrapperContext context = (UWDBootstrapperContext)uwdBootstrapperContext;
            Model = installBundle;
            EngineWrapper = context.EngineWrapper;
            CommandWrapper = context.CommandWrapper;
            m_logger = context.Logger;
            m_cmdParser = context.CommandLineParser;
            m_fileSystem = context.FileSystem;
            m_xmlDocumentWrapperProvider = context.XmlDocumentWrapperProvider;
            m_registryKeyWrapperProvider = context.RegistryKeyWrapperProvider;
            m_osSystem = context.OsSystem;
            m_pnpDevice = context.PnPDevice;
            m_win32ApiWrapper = context.Win32ApiWrapper;
            m_notificationPopupProvider = context.NotificationPopupProvider;
        }

        protected abstract void InitializeModel();

        protected override void OnStartup(StartupEventArgs args)
        {
            m_logger = Logger.Instance;
            EngineWrapper = new EngineWrapper(Engine);
            m_xmlDocumentWrapperProvider = new XmlDocumentWrapperProvider();
            m_win32ApiWrapper = new Win32ApiWrapper();
            base.OnStartup(args);
        }

        protected override void Run()
        {
            EngineWrapper.Detect();
        }

        protected override void OnDetectBegin(DetectBeginEventArgs args)
        {
            Model.IsInstalled = args.Installed;
        }

        protected override void OnDetectComplete(DetectCompleteEventArgs args)
        {
            InitializeModel();
            bool launch = Model.EvaluateLaunchConditions();
            m_logger.Log(launch ? CommonUtils.OsDebugLog.LogLevel.Trace : CommonUtils.OsDebugLog.LogLevel.Error,
                string.Format("EvaluateLaunchConditions() = {0} {1}", launch, Model.ResultMessage));
            EngineWrapper.Quit(launch ? 0 : (int)Model.ReturnCode);
        }
    }
}
