// Example host: stands in for the installer program that loads XwaInstallerLib. It lays out a
// payload folder in a temporary work folder the way the installer does, and calls the library's
// entry points in the installer's order. Its command-line words reach the library unchanged.
using System;
using System.IO;
using System.Linq;

namespace Host
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            string payloadFolder = Path.GetFullPath(args[0]);
            string workFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(workFolder);

            foreach (string path in Directory.GetFiles(payloadFolder).Where(t => !t.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)))
            {
                File.Copy(path, Path.Combine(workFolder, Path.GetFileName(path)));
            }

            Directory.SetCurrentDirectory(workFolder);

            int code = XwaInstallerLib.Main.Config();

            if (code != 0)
            {
                return code;
            }

            foreach (string zipPath in Directory.GetFiles(payloadFolder, "*.zip"))
            {
                string path = Path.Combine(workFolder, Path.GetFileName(zipPath));
                XwaInstallerLib.Main.InstallStep();
                XwaInstallerLib.Main.ProgressPackage(path);
                File.Copy(zipPath, path);
            }

            XwaInstallerLib.Main.ProgressStop();

            return XwaInstallerLib.Main.Install();
        }
    }
}
