/*
 * Install bundle model that gates launch on a pre-install hook DLL. Init takes the native wrapper
 * from a TorritixUWDInstallBundleContext, and InitBundleSettings swaps in
 * TorritixUWDBundleSettings so the hook name is parsed from setup XML. Before the base launch
 * conditions, PreInstallHookValidation finds the DLL beside the bundle, checks its embedded
 * signature, loads it and asks the native side to validate the machine. A failure sets ReturnCode,
 * ResultMessage and Result and stops launch.
 */
using System;
using System.IO;
using BootstrapperUX.Models;
using CommonUtils.OsDebugLog;
using MelsaLia.Models;
using MelsaLia.Win32Api;
using UWDBootstrapper_Common;

namespace TorsaZo.Models
{
    public class TorritixUWDInstallBundle : UWDInstallBundle
    {
        #region Data Members

        /// <summary>
        /// Assigned in Init; a null value surfaces as an exception inside the hook check and is
        /// reported as Error_1603.
        /// </summary>
        public ITorritixWin32ApiWrapper TorritixWin32ApiWrapper;

        #endregion

        #region UWDInstallBundle members

        protected override void InitBundleSettings()
        {
            BundleSettings = new TorritixUWDBundleSettings(this);
        }

        public override void Init(IUWDInstallBundleContext uwdInstallBundleContext)
        {
            TorritixUWDInstallBundleContext torritixBundleContext = uwdInstallBundleContext as TorritixUWDInstallBundleContext;
            // A null context or one of any other type is rejected before the base initialization
            // runs.
            if (torritixBundleContext == null)
            {
                throw new ArgumentNullException("torritixBundleContext");
            }

            TorritixWin32ApiWrapper = torritixBundleContext.TorritixWin32ApiWrapper;
            base.Init(uwdInstallBundleContext);
        }

        private bool PreInstallHookValidation()
        {
            bool bRes = true;

            IntPtr libHandle = IntPtr.Zero;
            try
            {
                Logger.Log(LogLevel.Trace, "PreInstallHookValidation()");
                var torritixBundleSettings = BundleSettings as TorritixUWDBundleSettings;
                if (torritixBundleSettings == null)
                {
                    throw new ArgumentNullException("torritixBundleSettings");
                }

                // Retrieve DLL path from bundle settings
                String libPath = torritixBundleSettings.PreInstallHookDLL;
				
                // When no hook DLL is configured or the product is already installed, nothing is
                // checked and the method returns true.
                if (!String.IsNullOrEmpty(libPath) && !IsInstalled)
                {
                    libPath = libPath.Trim();

                    String iProData = TorritixWin32NativeApi.IPRODATA.Trim();

                    // Both files resolve against the startup folder, e.g. "hook.dll" becomes
                    // "<StartupPath>\hook.dll"; an absolute setting is kept as is by Path.Combine.
                    libPath = Path.Combine(BundlePaths.StartupPath, libPath);
                    iProData = Path.Combine(BundlePaths.StartupPath, iProData);

                    Logger.Log(LogLevel.Trace, "iProData = " + iProData);

                    if (!File.Exists(libPath))
                    {
                        throw new Exception("DLL \"" + libPath + "\" doesn't exist");
                    }

                    Logger.Log(LogLevel.Trace, "Verifying PreInstallHook signature");

                    // The signature is checked before LoadLibrary, so a file that fails
                    // verification is not loaded.
                    CommonUtils.OsSystem.WinVerifyTrustResult vRes = CommonUtils.OsSystem.WinTrust.VerifyEmbeddedSignature(libPath);
                    if (vRes != CommonUtils.OsSystem.WinVerifyTrustResult.Success)
                    {
                        throw new Exception(string.Format("Couldn't verify the signature of \"{0}\", WinVerifyTrustResult = {1}", libPath, vRes));
                    }

                    // Keeps the verified DLL loaded during the native call; the finally block
                    // frees it whenever a handle was obtained.
                    libHandle = Win32ApiWrapper.LoadLibrary(libPath);

                    // A clean negative answer maps to System32ConfigFile and Error_1625, unlike
                    // exceptions, which map to Error_1603.
                    if (!ValidateMachine(iProData))
                    {
                        ReturnCode = ReturnCode.System32ConfigFile;
                        ResultMessage = GetLocalizedString("Error_1625");

                        Logger.Log(LogLevel.Error,
                            string.Format("Forcing ReturnCode to {0} due to OEM DLL block.", ReturnCode));

                        Result = InstallBundleResult.Error;
                        bRes = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends here as an install failure: a nonzero code thrown by the
                // wrapper, a missing file or a failed signature check.
                ReturnCode = ReturnCode.InstallFailure;
                ResultMessage = GetLocalizedString("Error_1603");

                Logger.Log(LogLevel.Error, e);
                Result = InstallBundleResult.Error;
                bRes = false;
            }
            finally
            {
                if (libHandle != IntPtr.Zero)
                {
                    Win32ApiWrapper.FreeLibrary(libHandle);
                }
            }

            return bRes;
        }
		
        private bool ValidateMachine(string iProData)
        {
            bool result = false;
            Logger.Log(LogLevel.Trace, "ValidateMachine(" + iProData + ")");

             Logger.Log(LogLevel.Trace, "Validating machine...");

            UInt32 retVal = 0;
            bool isMachineValidated = false;

            // Derives the hook log from the bundle log, e.g. "C:\logs\setup.log" becomes
            // "C:\logs\setup_PreInstallHook.log"; a name with no extension simply gets the
            // suffix appended.
            string logFile = EngineWrapper.GetStringVariable("WixBundleLog");
            // HasExtension keeps a dot in a folder name from being taken as the extension, e.g.
            // "C:\my.logs\setup" gets the suffix appended.
            int extensionPos = Path.HasExtension(logFile) ? logFile.LastIndexOf(".") : -1;
            if (extensionPos != -1)
            {
                logFile = logFile.Substring(0, extensionPos) + "_PreInstallHook.log";
            }
            else
            {
                logFile += "_PreInstallHook.log";
            }

            retVal = TorritixWin32ApiWrapper.ValidateMachine(iProData, logFile, ref isMachineValidated);

            Logger.Log(LogLevel.Trace, string.Format("retVal = {0}", retVal));
            Logger.Log(LogLevel.Trace, string.Format("isMachineValidated = {0}", isMachineValidated));

            // True only when the call succeeds and the native side reports the machine as
            // validated.
            if ((retVal == 0) && (isMachineValidated))
            {
                result = true;
            }

        
            return result;
        }

        public override bool EvaluateLaunchConditions()
        {
            // When FCode is set, the hook check is skipped; a failed check returns false without
            // evaluating the base conditions.
            if (!FCode)
            {
                if (!PreInstallHookValidation())
                {
                    return false;
                }
            }
        

            return base.EvaluateLaunchConditions();
        }

        #endregion
    }
}
