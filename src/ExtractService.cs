using System;
using System.IO;
using System.Runtime.InteropServices;

namespace XwaInstallerLib
{
    /// <summary>
    /// The extract mode: copies the installer's files to a folder beside the installer instead of
    /// installing them.
    /// </summary>
    class ExtractService
    {
        private static readonly string[] ConfigFilePaths = { "Package.json", "License.rtf", "Readme.rtf", "modern-header.bmp", "modern-wizard.bmp" };

        [DllImport("kernel32.dll")]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll")]
        private static extern bool FreeConsole();

        public ExtractService()
        {
            string installerPath = XwaSettings.GetInstallerPath();
            ExtractDirectory = Path.Combine(Path.GetDirectoryName(installerPath), Path.GetFileNameWithoutExtension(installerPath));
        }

        public string ExtractDirectory { get; set; }

        /// <summary>
        /// The installer is a windowed program, so this mode gives it a console for its output.
        /// </summary>
        public void Start()
        {
            AllocConsole();
            Console.WriteLine("Extract to " + ExtractDirectory);
        }

        public void End()
        {
            Console.WriteLine("Extraction completed.");
            Console.WriteLine("Press any key to continue...");
            Console.ReadKey(true);
            FreeConsole();
        }

        public void CreateDirectory()
        {
            Directory.CreateDirectory(ExtractDirectory);
        }

        public void ExtractConfigFiles()
        {
            foreach (string path in ConfigFilePaths)
            {
                if (File.Exists(path))
                {
                    CopyFile(path);
                }
            }
        }

        public void ExtractPackages()
        {
            foreach (string path in Directory.GetFiles(Directory.GetCurrentDirectory(), "*.zip"))
            {
                CopyFile(path);
            }
        }

        private void CopyFile(string path)
        {
            string fileName = Path.GetFileName(path);
            Console.WriteLine("Extract " + fileName);
            File.Copy(path, Path.Combine(ExtractDirectory, fileName));
        }
    }
}
