using System;
using System.IO;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DriverInstallHelper.Tests
{
    /// <summary>
    /// Each test starts from an empty HKEY_LOCAL_MACHINE, which Mono keeps in the folder that
    /// MONO_REGISTRY_PATH names, and may bring its own device tree for the SetupAPI stand-in.
    /// </summary>
    public abstract class RegistryTest : IDisposable
    {
        protected const string PRINTER = "{4d36e979-e325-11ce-bfc1-08002be10318}";
        protected const string IMAGE = "{6bdd1fc6-810f-11d0-bec7-08002be2092f}";
        protected const string PORTS = "{4d36e978-e325-11ce-bfc1-08002be10318}";
        protected const string USB = "{36fc9e60-c465-11cf-8056-444553540000}";

        private string treeFile;

        protected RegistryTest()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                throw new InvalidOperationException("MONO_REGISTRY_PATH must name a temporary folder.");
            }
            Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
        }

        /// <summary>
        /// Lines in the stand-in's format: id|parent|service|class|class GUID|hardware IDs|
        /// description|driver key|present[|description once installed again].
        /// </summary>
        protected void UseDeviceTree(params string[] lines)
        {
            treeFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".devices");
            File.WriteAllLines(treeFile, lines);
            Environment.SetEnvironmentVariable("DEVICE_TREE", treeFile);
        }

        public void Dispose()
        {
            if (treeFile != null)
            {
                File.Delete(treeFile);
            }
        }
    }
}
