/*
 * Install bundle context extended with the Torritix wrapper that TorritixUWDInstallBundle.Init
 * requires.
 */
using BootstrapperUX.Models;
using MelsaLia.Win32Api;

namespace TorsaZo.Models
{
    public class TorritixUWDInstallBundleContext : UWDInstallBundleContext
    {
        public ITorritixWin32ApiWrapper TorritixWin32ApiWrapper { get; set; }
    }
}
