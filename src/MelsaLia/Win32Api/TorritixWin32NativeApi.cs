using System;
using System.Runtime.InteropServices;

namespace MelsaLia.Win32Api
{
    /// <summary>
    /// P/Invoke declarations for the pre-install hook library resolved by file name.
    /// </summary>
    public class TorritixWin32NativeApi
    {
        /// <summary>
        /// DllImport binds by this name, so the library must already be loaded from the setup
        /// folder or be found on the search path.
        /// </summary>
        public const String TORRITIX_PREINSTALL_HOOK = "torritix.dll";
        /// <summary>
        /// File name only; callers combine it with the bundle startup folder.
        /// </summary>
        public const String IPRODATA = "iProData.ini";

        // Validate Machine
        //
        //      iProDataPath (in) - iProData.ini path
        //      logFilePath (in) - log file name
        //      isMachineValidated (out) - will be set to TRUE if machine is validated, FALSE – on 
        //                                  validation failure or error  
        //
        [DllImport(TORRITIX_PREINSTALL_HOOK, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern UInt32 ValidateMachine([In, MarshalAs(UnmanagedType.LPWStr)] string iProDataPath, [In, MarshalAs(UnmanagedType.LPWStr)]  string logFilePath,
                                               ref bool isMachineValidated);
    }
}
