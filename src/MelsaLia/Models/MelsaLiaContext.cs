/*
 * Bootstrapper context that also carries the Torritix native API wrapper for injection.
 */
using MelsaLia.Win32Api;
using UWDBootstrapper_Common;

namespace MelsaLia.Models
{
    public class MelsaLiaContext : UWDBootstrapperContext
    {
        public ITorritixWin32ApiWrapper TorritixWin32ApiWrapper { get; set; }
    }
}
