// Stand-in for the bootstrapper framework's common contracts (UWDBootstrapper_Common): the interfaces,
// the service context, the return codes and the engine wrapper over WiX's Engine that src/ uses.
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using CommonUtils.OsDebugLog;
using CommonUtils.OsFiles.XmlDocumentWrapper;
using CommonUtils.OsSystem;

namespace UWDBootstrapper_Common
{
    public interface IUWDBootstrapper
    {
        void InitTest(IUWDInstallBundle installBundle, IUWDBootstrapperContext uwdBootstrapperContext);
    }

    public interface IUWDInstallBundle
    {
        bool IsInstalled { get; set; }
        ReturnCode ReturnCode { get; }
        string ResultMessage { get; }
        void Init(IUWDInstallBundleContext uwdInstallBundleContext);
        bool EvaluateLaunchConditions();
    }

    public interface IUWDBootstrapperContext
    {
    }

    public interface IUWDInstallBundleContext
    {
    }

    public class UWDBootstrapperContext : IUWDBootstrapperContext
    {
        public IEngineWrapper EngineWrapper { get; set; }
        public object CommandWrapper { get; set; }
        public Logger Logger { get; set; }
        public object CommandLineParser { get; set; }
        public object FileSystem { get; set; }
        public XmlDocumentWrapperProvider XmlDocumentWrapperProvider { get; set; }
        public object RegistryKeyWrapperProvider { get; set; }
        public object OsSystem { get; set; }
        public object PnPDevice { get; set; }
        public Win32ApiWrapper Win32ApiWrapper { get; set; }
        public object NotificationPopupProvider { get; set; }
    }

    public enum ReturnCode
    {
        Success = 0,
        InstallFailure = 1603,
        System32ConfigFile = 1625
    }

    public enum InstallBundleResult
    {
        Success,
        Error
    }

    /// <summary>
    /// The engine requests the bootstrapper makes; a test hands a substitute to InitTest.
    /// </summary>
    public interface IEngineWrapper
    {
        string GetStringVariable(string name);
        void Detect();
        void Quit(int exitCode);
    }

    public class EngineWrapper : IEngineWrapper
    {
        private readonly Engine m_engine;

        public EngineWrapper(Engine engine)
        {
            m_engine = engine;
        }

        public string GetStringVariable(string name)
        {
            return m_engine.StringVariables[name];
        }

        public void Detect()
        {
            m_engine.Detect();
        }

        public void Quit(int exitCode)
        {
            m_engine.Quit(exitCode);
        }
    }
}
