// Stand-in for the framework's CommonUtils: a console logger, the XML document wrapper over System.Xml,
// LoadLibrary/FreeLibrary over dlopen/dlclose, and the signature check (see WinTrust).
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace CommonUtils.OsDebugLog
{
    public enum LogLevel
    {
        Trace,
        Error
    }

    public class Logger
    {
        public static Logger Instance { get; } = new Logger();

        public void Log(LogLevel level, string message)
        {
            Console.WriteLine("[{0}] {1}", level, message);
        }

        public void Log(LogLevel level, Exception exception)
        {
            Log(level, exception.ToString());
        }
    }
}

namespace CommonUtils.OsFiles.XmlDocumentWrapper
{
    public interface IXmlDocumentWrapper
    {
        XmlNode SelectSingleNode(string xpath);
    }

    public class XmlDocumentWrapper : XmlDocument, IXmlDocumentWrapper
    {
    }

    public class XmlDocumentWrapperProvider
    {
        public IXmlDocumentWrapper Load(string path)
        {
            var document = new XmlDocumentWrapper();
            document.Load(path);
            return document;
        }
    }
}

namespace CommonUtils.OsSystem
{
    public class Win32ApiWrapper
    {
        private const int RTLD_NOW = 2;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern int dlclose(IntPtr handle);

        public IntPtr LoadLibrary(string fileName)
        {
            return dlopen(fileName, RTLD_NOW);
        }

        public bool FreeLibrary(IntPtr handle)
        {
            return dlclose(handle) == 0;
        }
    }

    public enum WinVerifyTrustResult
    {
        Success = 0
    }

    /// <summary>
    /// Plain stand-in: this machine has no WinVerifyTrust, and the hook library stand-in is no signed
    /// PE file, so every file is answered Success.
    /// </summary>
    public static class WinTrust
    {
        public static WinVerifyTrustResult VerifyEmbeddedSignature(string fileName)
        {
            return WinVerifyTrustResult.Success;
        }
    }
}
