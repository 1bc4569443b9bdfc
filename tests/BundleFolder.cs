using System;
using System.IO;

namespace TorsaZo.Tests
{
    /// <summary>
    /// A temporary bundle folder of the test's own, holding copies of the given files.
    /// </summary>
    public sealed class BundleFolder : IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public BundleFolder(params string[] files)
        {
            Directory.CreateDirectory(Folder);
            foreach (string file in files)
            {
                File.Copy(file, this[Path.GetFileName(file)]);
            }
        }

        public string this[string name]
        {
            get { return Path.Combine(Folder, name); }
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
