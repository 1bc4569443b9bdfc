/*
 * Drives the bundle's launch-condition check without Burn. Run writes Setup.xml into a fresh
 * temporary bundle folder and points a substitute engine's variables at that folder. It then hands
 * the model and services to the application through InitTest, raises DetectBegin and
 * DetectComplete itself, and returns the code the application gave to Quit. The substitute hook
 * records the paths it is called with and answers with a verdict the test chooses, so each test
 * checks the exit code, the model's message and result, and whether the hook ran at all. xUnit
 * creates a new instance for every test, so each test has its own folder, bundle and hook, and
 * Dispose deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommonUtils.OsDebugLog;
using CommonUtils.OsFiles.XmlDocumentWrapper;
using CommonUtils.OsSystem;
using MelsaLia.Models;
using MelsaLia.Win32Api;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using TorsaZo.Models;
using UWDBootstrapper_Common;
using Xunit;

namespace TorsaZo.Tests
{
    /// <summary>
    /// The launch conditions through MelsaLia.InitTest, with substitutes for the engine and the hook library,
    /// and the hook library's wrapper.
    /// </summary>
    public class LaunchConditionTests : IDisposable
    {
        // Only the first PreInstallHookDLL counts: the second names no file.
        private const string SETUP = "<UWDInstallerSettings><SetupFlags><PreInstallHookDLL>torritix.dll</PreInstallHookDLL>"
            + "<PreInstallHookDLL>missing.dll</PreInstallHookDLL></SetupFlags></UWDInstallerSettings>";

        /// <summary>
        /// Copies torritix.dll from the test output folder into the new folder, so the first
        /// PreInstallHookDLL in SETUP names a file that exists there.
        /// </summary>
        private readonly BundleFolder m_folder = new BundleFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "torritix.dll"));
        /// <summary>
        /// The bundle is a field rather than a local in Run, so a test can set FCode before Run and
        /// read ResultMessage and Result after it.
        /// </summary>
        private readonly TorritixUWDInstallBundle m_bundle = new TorritixUWDInstallBundle();
        private readonly SubstituteHook m_hook = new SubstituteHook();

        private class SubstituteEngine : IEngineWrapper
        {
            public Dictionary<string, string> Variables = new Dictionary<string, string>();
            public int? ExitCode;

            public string GetStringVariable(string name)
            {
                return Variables[name];
            }

            /// <summary>
            /// Does nothing, because Run raises the detect callbacks itself.
            /// </summary>
            public void Detect()
            {
            }

            public void Quit(int exitCode)
            {
                ExitCode = exitCode;
            }
        }

        private class SubstituteHook : ITorritixWin32ApiWrapper
        {
            /// <summary>
            /// Defaults to validating the machine. The hook-failure test swaps in a throw carrying
            /// the same message that the real wrapper's exception has in the last test, and then
            /// isMachineValidated is never set.
            /// </summary>
            public Func<bool> Verdict = () => true;
            public string IProDataPath;
            public string LogFilePath;

            /// <summary>
            /// Records both paths before asking Verdict, so they are kept even when Verdict throws;
            /// a null IProDataPath after Run shows the hook was never called.
            /// </summary>
            public UInt32 ValidateMachine(string iProDataPath, string logFilePath, ref bool isMachineValidated)
            {
                IProDataPath = iProDataPath;
                LogFilePath = logFilePath;
                isMachineValidated = Verdict();
                return 0;
            }
        }

        /// <summary>
        /// log is relative to the bundle folder and may name a subfolder; the first theory relies
        /// on that.
        /// </summary>
        private int Run(string setupXml, bool installed = false, string log = "Bundle.log")
        {
            // Setup.xml is rewritten on each call in the folder that WixBundleOriginalSourceFolder
            // names, which is where UWDInstallBundle.Init looks for it.
            File.WriteAllText(m_folder["Setup.xml"], setupXml);
            var engine = new SubstituteEngine();
            engine.Variables["WixBundleLog"] = m_folder[log];
            engine.Variables["WixBundleOriginalSourceFolder"] = m_folder.Folder;
            var application = new MelsaLia();
            application.InitTest(m_bundle, new MelsaLiaContext
            {
                EngineWrapper = engine,
                Logger = Logger.Instance,
                XmlDocumentWrapperProvider = new XmlDocumentWrapperProvider(),
                Win32ApiWrapper = new Win32ApiWrapper(),
                TorritixWin32ApiWrapper = m_hook
            });
            // Through the interface these calls reach the protected OnDetectBegin and
            // OnDetectComplete overrides, which in UWDBootstrapper set Model.IsInstalled from
            // installed and then evaluate the launch conditions and call Quit.
            IBootstrapperApplication burnView = application;
            burnView.OnDetectBegin(installed, 0);
            burnView.OnDetectComplete(0);
            // ExitCode.Value throws InvalidOperationException when Quit was never called, so a
            // path that ends without quitting fails the test instead of returning a code.
            return engine.ExitCode.Value;
        }

        public void Dispose()
        {
            m_folder.Dispose();
        }

        /// <summary>
        /// The hook log is the bundle log's name without its extension plus "_PreInstallHook.log",
        /// in the same folder: "Bundle.log" gives "Bundle_PreInstallHook.log". "v1.0/Bundle" gives
        /// "v1.0/Bundle_PreInstallHook.log", so the dot in the folder name must not be taken as the
        /// extension.
        /// </summary>
        [Theory]
        [InlineData("Bundle.log", "Bundle_PreInstallHook.log")]
        [InlineData("v1.0/Bundle", "v1.0/Bundle_PreInstallHook.log")]
        public void ValidatedMachineLaunchesAndTheFirstHookGetsTheBundlePaths(string log, string hookLog)
        {
            Assert.Equal(0, Run(SETUP, log: log));
            // iProData.ini is expected in the bundle folder although no test writes it, which is
            // fine here because the substitute hook never reads it.
            Assert.Equal(m_folder["iProData.ini"], m_hook.IProDataPath);
            Assert.Equal(m_folder[hookLog], m_hook.LogFilePath);
        }

        [Fact]
        public void BlockedMachineQuitsWith1625()
        {
            // A plain false verdict, with no exception, gives 1625
            // (ReturnCode.System32ConfigFile), while the throwing verdict in the next test gives
            // 1603 instead.
            m_hook.Verdict = () => false;
            Assert.Equal(1625, Run(SETUP));
            Assert.Equal(m_bundle.GetLocalizedString("Error_1625"), m_bundle.ResultMessage);
            Assert.Equal(InstallBundleResult.Error, m_bundle.Result);
        }

        [Fact]
        public void HookFailureQuitsWith1603()
        {
            // The exception carries the same message that the real wrapper produces in the last
            // test.
            m_hook.Verdict = () => { throw new ApplicationException("ValidateMachine failed, error code: 2"); };
            Assert.Equal(1603, Run(SETUP));
            Assert.Equal(m_bundle.GetLocalizedString("Error_1603"), m_bundle.ResultMessage);
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void InstalledOrFCodeSkipsTheHook(bool installed, bool fCode)
        {
            // The two cases are installed with FCode off and not installed with FCode on; in both
            // the launch still succeeds with 0, but the hook is never called.
            m_bundle.FCode = fCode;
            Assert.Equal(0, Run(SETUP, installed));
            Assert.Null(m_hook.IProDataPath);
        }

        [Fact]
        public void MissingSetupFlagsStopsTheInstall()
        {
            // A root with no SetupFlags element makes loading the settings fail, and 1603 is
            // ReturnCode.InstallFailure.
            Assert.Equal(1603, Run("<UWDInstallerSettings />"));
            Assert.Equal(m_bundle.GetLocalizedString("IDS_SETUP_XML_MISSING_SETUP_FLAGS"), m_bundle.ResultMessage);
        }

        [Fact]
        public void EmptyHookNameStopsTheInstall()
        {
            // Emptying the text of the first PreInstallHookDLL stops the install even though a
            // second entry follows it. The message fills {MissingInformation} with the element
            // name.
            Assert.Equal(1603, Run(SETUP.Replace("torritix.dll", "")));
            Assert.Equal(m_bundle.GetLocalizedString("IDS_SETUP_XML_MISSING_INFO", new Dictionary<string, string>() { { "MissingInformation", "PreInstallHookDLL" } }), m_bundle.ResultMessage);
            Assert.Null(m_hook.IProDataPath);
        }

        [Fact]
        public void HookLibraryWithoutIProDataFailsWithItsCode()
        {
            // As the bundle does: the library is loaded by full path, then the DllImport binds to it.
            var win32ApiWrapper = new Win32ApiWrapper();
            IntPtr libHandle = win32ApiWrapper.LoadLibrary(m_folder["torritix.dll"]);
            // Starting from true lets the last assertion show that the wrapper sets the flag to
            // false when the library fails.
            bool isMachineValidated = true;
            // No iProData.ini is written to the folder in this test, and the library's failure
            // code comes back inside the exception message.
            var exception = Assert.Throws<ApplicationException>(() => new TorritixWin32ApiWrapper().ValidateMachine(m_folder["iProData.ini"], m_folder["hook.log"], ref isMachineValidated));
            Assert.Equal("ValidateMachine failed, error code: 2", exception.Message);
            Assert.False(isMachineValidated);
            win32ApiWrapper.FreeLibrary(libHandle);
        }
    }
}
