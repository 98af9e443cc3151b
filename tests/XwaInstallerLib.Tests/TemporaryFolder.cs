using System;
using System.IO;
using Xunit;

// Some tests change the current directory, which the whole process shares.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XwaInstallerLib.Tests
{
    /// <summary>
    /// A new empty folder, optionally made the current directory, deleted at the end of a test.
    /// </summary>
    sealed class TemporaryFolder : IDisposable
    {
        private readonly string _previousDirectory;

        public TemporaryFolder(bool isCurrentDirectory = false)
        {
            Directory.CreateDirectory(Path);

            if (isCurrentDirectory)
            {
                _previousDirectory = Directory.GetCurrentDirectory();
                Directory.SetCurrentDirectory(Path);
            }
        }

        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

        public string WriteFile(string relativePath, string text = "")
        {
            string path = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            if (_previousDirectory != null)
            {
                Directory.SetCurrentDirectory(_previousDirectory);
            }

            Directory.Delete(Path, true);
        }
    }
}
