// Stand-in for the WiX Burn engine, a native Windows program: it creates the bootstrapper application that
// App.config names, starts it, and delivers its Detect and Quit requests on the main thread. Of the
// engine's calls (IBootstrapperEngine) it serves Detect, Quit, Log and GetVariableString.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnHost
{
    /// <summary>
    /// Command stays at its default values in this stub, whereas Burn fills it from the bundle's
    /// command line (action, display and the like) before creating the application.
    /// </summary>
    public class BurnHost : RealProxy
    {
        private const int E_MOREDATA = unchecked((int)0x800700EA);

        private readonly Dictionary<string, string> m_variables = new Dictionary<string, string>();
        private readonly Queue<Action> m_requests = new Queue<Action>();
        private IBootstrapperApplication m_application;
        private int? m_exitCode;

        private BurnHost() : base(typeof(IBootstrapperEngine))
        {
        }

        public static int Main()
        {
            return new BurnHost().Run();
        }

        private int Run()
        {
            string bundleFolder = AppDomain.CurrentDomain.BaseDirectory;
            m_variables["WixBundleLog"] = Path.Combine(bundleFolder, "BurnHost.log");
            m_variables["WixBundleOriginalSourceFolder"] = bundleFolder;

            Command command = new Command();
            m_application = new BootstrapperApplicationFactory().Create((IBootstrapperEngine)GetTransparentProxy(), ref command);
            m_application.OnStartup();
            while (m_exitCode == null)
            {
                Action request;
                lock (m_requests)
                {
                    while (m_requests.Count == 0)
                    {
                        Monitor.Wait(m_requests);
                    }
                    request = m_requests.Dequeue();
                }
                request();
            }

            Console.WriteLine("Quit({0})", m_exitCode);
            return m_exitCode.Value;
        }

        private void Post(Action request)
        {
            lock (m_requests)
            {
                m_requests.Enqueue(request);
                Monitor.Pulse(m_requests);
            }
        }

        /// <summary>
        /// Serves the application's call of an IBootstrapperEngine member.
        /// </summary>
        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            object[] args = call.Args;
            object result = null;
            switch (call.MethodName)
            {
                case "Detect":
                    Post(() =>
                    {
                        // Detect in this stub always reports the bundle as not installed with zero
                        // packages and then completes with status 0, without looking at the
                        // machine; Burn reports what it detected and calls the per-package
                        // callbacks in between.
                        m_application.OnDetectBegin(false, 0);
                        m_application.OnDetectComplete(0);
                    });
                    break;
                case "Quit":
                    Post(() => m_exitCode = (int)args[0]);
                    break;
                case "Log":
                    Console.WriteLine(args[1]);
                    break;
                case "GetVariableString":
                    string value = m_variables[(string)args[0]];
                    int capacity = (int)args[2];
                    args[2] = value.Length;
                    result = E_MOREDATA;
                    if (capacity > value.Length)
                    {
                        Marshal.Copy((value + "\0").ToCharArray(), 0, (IntPtr)args[1], value.Length + 1);
                        result = 0;
                    }
                    break;
                default:
                    throw new NotSupportedException(call.MethodName);
            }

            return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
        }
    }
}
