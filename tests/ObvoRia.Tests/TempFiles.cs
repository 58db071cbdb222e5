using System;
using System.IO;

namespace ObvoRia.Tests
{
    /// <summary>
    /// A test's own temporary folder, removed afterwards, and files of random bytes in it.
    /// </summary>
    public abstract class TempFiles : IDisposable
    {
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "obvoria-" + Guid.NewGuid().ToString("N"));

        protected TempFiles()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        protected string MakeFile(int length, string name = null)
        {
            string path = Path.Combine(dir, name ?? "file-" + length + ".bin");
            byte[] data = new byte[length];
            new Random(length).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }
    }
}
