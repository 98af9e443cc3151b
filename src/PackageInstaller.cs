using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace XwaInstallerLib
{
    /// <summary>
    /// Unzips the selected packages into the install folder. The original of each file that a
    /// package overwrites goes once into one backup zip for the run.
    /// </summary>
    class PackageInstaller
    {
        private const string BackupDirectoryName = "Backup";

        private readonly ConsoleWindow _consoleWindow;
        private readonly string _packageNameShort;
        private readonly string _installPath;
        private readonly bool _disableBackup;
        private readonly DateTime _startTime = DateTime.Now;

        /// <summary>
        /// Every file written in this run, so that a file written by an earlier package is not
        /// taken for an original.
        /// </summary>
        private readonly HashSet<string> _installedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private ZipArchive _backupArchive;
        private string _backupPath;

        public PackageInstaller(ConsoleWindow consoleWindow, string packageNameShort, string installPath, bool disableBackup)
        {
            _consoleWindow = consoleWindow;
            _packageNameShort = packageNameShort;
            _installPath = installPath;
            _disableBackup = disableBackup;
        }

        public bool CreateDesktopShortcuts { get; set; }

        public void InstallPackage(string zipPath)
        {
            string name = Path.GetFileName(zipPath);

            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                // Entries with an empty name are folders.
                var entries = archive.Entries.Where(entry => !string.IsNullOrEmpty(entry.Name)).ToList();
                _consoleWindow.LogAddProgress(name, 0, entries.Count);

                for (int index = 0; index < entries.Count; index++)
                {
                    ZipArchiveEntry entry = entries[index];
                    string filePath = Path.GetFullPath(Path.Combine(_installPath, entry.FullName));
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                    if (_installedFiles.Add(filePath) && !_disableBackup && File.Exists(filePath))
                    {
                        BackupFile(filePath, entry.FullName);
                    }

                    entry.ExtractToFile(filePath, true);
                    _consoleWindow.LogUpdateLastProgress(name, index + 1, entries.Count);
                }

                _consoleWindow.LogRemoveLastItem();
            }
        }

        /// <summary>
        /// The backup zip is created at the first file to back up.
        /// </summary>
        private void BackupFile(string filePath, string entryName)
        {
            if (_backupArchive == null)
            {
                string backupDirectory = Path.Combine(_installPath, BackupDirectoryName);
                Directory.CreateDirectory(backupDirectory);
                _backupPath = Path.Combine(backupDirectory, _packageNameShort + "_" + _startTime.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".zip");
                _backupArchive = ZipFile.Open(_backupPath, ZipArchiveMode.Create);
            }

            _backupArchive.CreateEntryFromFile(filePath, entryName);
        }

        public void Close()
        {
            if (_backupArchive != null)
            {
                _backupArchive.Dispose();
                _backupArchive = null;
                _consoleWindow.LogAddText("Backup: " + _backupPath);
            }

            if (CreateDesktopShortcuts)
            {
                string shortcutPath = CreateDesktopShortcut();
                _consoleWindow.LogAddText("Desktop shortcut: " + shortcutPath);
            }
        }

        /// <summary>
        /// A shortcut to the game in the install folder, made through the Windows Script Host
        /// shell object.
        /// </summary>
        private string CreateDesktopShortcut()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string shortcutPath = Path.Combine(desktop, _packageNameShort + ".lnk");

            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic shortcut = shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = Path.Combine(_installPath, XwaSettings.XwaExeFileName);
            shortcut.WorkingDirectory = _installPath;
            shortcut.Save();

            return shortcutPath;
        }
    }
}
