/*
 * Managed wrapper over the native machine-validation entry point, exposed through an interface so
 * the bundle can be given a substitute implementation.
 */
using System;

namespace MelsaLia.Win32Api
{
    public interface ITorritixWin32ApiWrapper
    {
        UInt32 ValidateMachine(string iProDataPath, string logFilePath, ref bool isMachineValidated);
    }

    public class TorritixWin32ApiWrapper : ITorritixWin32ApiWrapper
    {
        public UInt32 ValidateMachine(string iProDataPath, string logFilePath, ref bool isMachineValidated)
        {
            isMachineValidated = false;
            UInt32 retVal = TorritixWin32NativeApi.ValidateMachine(iProDataPath, logFilePath, ref isMachineValidated);            
            // Any nonzero native code becomes an exception, so a normal return always yields zero.
            if (retVal != 0)
            {
                throw new ApplicationException("ValidateMachine failed, error code: " + retVal);
            }

            return retVal;
        }
    }
}
