using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace XwaInstallerLib
{
    /// <summary>
    /// The installer's own file, the game folders and the related-game settings kept in the
    /// X-Wing Alliance folder.
    /// </summary>
    static class XwaSettings
    {
        public const string XwaExeFileName = "XWINGALLIANCE.EXE";
        private const string XWingExeFileName = "XWING95.EXE";
        private const string TieFighterExeFileName = "TIE95.EXE";
        private const string XWingVsTieFighterExeFileName = "Z_XVT__.EXE";

        /// <summary>
        /// The length of the version 2.02 XWINGALLIANCE.EXE.
        /// </summary>
        private const long XwaExeVersion202Length = 3276800;

        private const string XwaRegistryKey = @"SOFTWARE\LucasArts Entertainment Company LLC\X-Wing Alliance\v1.0";
        private const string XwaRegistryValue = "Install Path";

        /// <summary>
        /// A plain text file in the X-Wing Alliance folder with a "Key = value" line per game.
        /// </summary>
        private const string SettingsFileName = "XwaInstallerSettings.txt";
        private const string XWingDirectoryKey = "XWingDirectory";
        private const string TieFighterDirectoryKey = "TieFighterDirectory";
        private const string XWingVsTieFighterDirectoryKey = "XWingVsTieFighterDirectory";

        /// <summary>
        /// The running installer executable: the host process's own file.
        /// </summary>
        public static string GetInstallerPath()
        {
            return Process.GetCurrentProcess().MainModule.FileName;
        }

        public static long GetInstallerLength()
        {
            return new FileInfo(GetInstallerPath()).Length;
        }

        /// <summary>
        /// The uncompressed size of the packages "Key.zip" of the current directory. An item with
        /// an empty key or without its zip is skipped.
        /// </summary>
        public static long GetInstallerExtractedLength(List<Tuple<string, string>> items)
        {
            long length = 0;

            foreach (var item in items)
            {
                string filePath = item.Item1 + ".zip";

                if (string.IsNullOrEmpty(item.Item1) || !File.Exists(filePath))
                {
                    continue;
                }

                using (ZipArchive archive = ZipFile.OpenRead(filePath))
                {
                    length += archive.Entries.Sum(entry => entry.Length);
                }
            }

            return length;
        }

        private static bool HasFile(string folder, string fileName)
        {
            return !string.IsNullOrEmpty(folder) && File.Exists(Path.Combine(folder, fileName));
        }

        public static bool IsXWADirectory(string folder)
        {
            return HasFile(folder, XwaExeFileName);
        }

        public static bool IsXWAExeVersion202(string folder)
        {
            return IsXWADirectory(folder) && new FileInfo(Path.Combine(folder, XwaExeFileName)).Length == XwaExeVersion202Length;
        }

        public static bool IsXWingDirectory(string folder)
        {
            return HasFile(folder, XWingExeFileName);
        }

        public static bool IsTieFighterDirectory(string folder)
        {
            return HasFile(folder, TieFighterExeFileName);
        }

        public static bool IsXWingVsTieFighterDirectory(string folder)
        {
            return HasFile(folder, XWingVsTieFighterExeFileName);
        }

        /// <summary>
        /// The folder that the installer runs from, when it is an X-Wing Alliance 2.02 folder.
        /// </summary>
        public static string ReadDestinationFolderFromCurrentDirectory()
        {
            string folder = Path.GetDirectoryName(GetInstallerPath());
            return IsXWAExeVersion202(folder) ? folder : null;
        }

        /// <summary>
        /// The installer's own folder comes first, then the folder that the registry records.
        /// </summary>
        public static string ReadDestinationFolder()
        {
            string folder = ReadDestinationFolderFromCurrentDirectory();

            if (folder != null)
            {
                return folder;
            }

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = baseKey.OpenSubKey(XwaRegistryKey))
            {
                return key?.GetValue(XwaRegistryValue) as string;
            }
        }

        private static string GetSettingKey(string line)
        {
            int index = line.IndexOf('=');
            return index == -1 ? null : line.Substring(0, index).Trim();
        }

        private static string ReadSetting(string xwaFolder, string key)
        {
            string path = Path.Combine(xwaFolder, SettingsFileName);

            if (!File.Exists(path))
            {
                return null;
            }

            string line = File.ReadAllLines(path).FirstOrDefault(t => GetSettingKey(t) == key);
            return line?.Substring(line.IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Writing one key keeps the file's other lines.
        /// </summary>
        private static void WriteSetting(string xwaFolder, string key, string value)
        {
            string path = Path.Combine(xwaFolder, SettingsFileName);
            var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            lines.RemoveAll(t => GetSettingKey(t) == key);
            lines.Add(key + " = " + value);
            File.WriteAllLines(path, lines);
        }

        public static void WriteXWingSettings(string xwaFolder, string xwingFolder)
        {
            WriteSetting(xwaFolder, XWingDirectoryKey, xwingFolder);
        }

        public static void WriteTieFighterSettings(string xwaFolder, string tieFighterFolder)
        {
            WriteSetting(xwaFolder, TieFighterDirectoryKey, tieFighterFolder);
        }

        public static void WriteXWingVsTieFighterSettings(string xwaFolder, string xwingVsTieFighterFolder)
        {
            WriteSetting(xwaFolder, XWingVsTieFighterDirectoryKey, xwingVsTieFighterFolder);
        }

        public static string ReadXWingDirectorySetting(string xwaFolder)
        {
            return ReadSetting(xwaFolder, XWingDirectoryKey);
        }

        public static string ReadTieFighterDirectorySetting(string xwaFolder)
        {
            return ReadSetting(xwaFolder, TieFighterDirectoryKey);
        }

        public static string ReadXWingVsTieFighterDirectorySetting(string xwaFolder)
        {
            return ReadSetting(xwaFolder, XWingVsTieFighterDirectoryKey);
        }

        public static bool DoesXWADirectoryReferenceValidXWingDirectory(string xwaFolder)
        {
            return IsXWingDirectory(ReadXWingDirectorySetting(xwaFolder));
        }

        public static bool DoesXWADirectoryReferenceValidTieFighterDirectory(string xwaFolder)
        {
            return IsTieFighterDirectory(ReadTieFighterDirectorySetting(xwaFolder));
        }

        public static bool DoesXWADirectoryReferenceValidXWingVsTieFighterDirectory(string xwaFolder)
        {
            return IsXWingVsTieFighterDirectory(ReadXWingVsTieFighterDirectorySetting(xwaFolder));
        }
    }
}
