/*
 * Runs the built BurnHost as a separate mono process in a fresh bundle folder, with an
 * iProData.ini that lists this machine's host name, and expects exit code 0 and a validated
 * machine.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Xunit;

// Mono crashed now and then with both test classes running at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorsaZo.Tests
{
    public class StartTests
    {
        [Fact]
        public void BurnHostStartsTheApplicationAndQuitsWithZeroForThisMachine()
        {
            // Finds the host's build output by swapping tests/bin for stubs/Burn/bin in this
            // test's own output path.
            string hostFolder = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("stubs", "Burn", "bin"));
            using (var bundle = new BundleFolder(Directory.GetFiles(hostFolder)))
            {
                File.WriteAllText(bundle["iProData.ini"], "[Machines]\nMachine=" + Dns.GetHostName() + "\n");
                var start = new ProcessStartInfo("mono", "BurnHost.exe") { WorkingDirectory = bundle.Folder, UseShellExecute = false, RedirectStandardOutput = true };
                using (Process host = Process.Start(start))
                {
                    string output = host.StandardOutput.ReadToEnd();
                    host.WaitForExit();
                    Assert.True(host.ExitCode == 0, output);
                }
                // The log name follows from the WixBundleLog that BurnHost sets to BurnHost.log in
                // its base folder.
                Assert.Contains("is validated", File.ReadAllText(bundle["BurnHost_PreInstallHook.log"]));
            }
        }
    }
}
