/*
 * Tests the static XwaSettings helpers. They tell each game's folder by the executable it
 * contains, recognise version 2.02 of the XWA executable by its exact length, store and read the
 * related games' folders for an XWA folder, and sum the extracted size of selected zips. Each test
 * uses fresh temporary folders holding only the files it writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace XwaInstallerLib.Tests
{
    public class XwaSettingsTests
    {
        [Fact]
        public void EachGameFolderIsToldByItsOwnExecutable()
        {
            // Each executable name maps to the check that should accept it, so every check can be
            // run against every folder.
            var checks = new Dictionary<string, Func<string, bool>>()
            {
                ["XWINGALLIANCE.EXE"] = XwaSettings.IsXWADirectory,
                ["XWING95.EXE"] = XwaSettings.IsXWingDirectory,
                ["TIE95.EXE"] = XwaSettings.IsTieFighterDirectory,
                ["Z_XVT__.EXE"] = XwaSettings.IsXWingVsTieFighterDirectory
            };

            using (var emptyFolder = new TemporaryFolder())
            {
                foreach (string exeName in checks.Keys)
                {
                    // A fresh folder per executable holds that one empty file only. Each check
                    // must pass for its own name and fail for the other three, so the file's
                    // presence is what counts, not its content.
                    using (var folder = new TemporaryFolder())
                    {
                        folder.WriteFile(exeName);

                        foreach (var check in checks)
                        {
                            Assert.Equal(check.Key == exeName, check.Value(folder.Path));
                        }
                    }
                }

                // A folder with no executable, a null path and an empty path are refused by all
                // four checks.
                foreach (var check in checks.Values)
                {
                    Assert.False(check(emptyFolder.Path));
                    Assert.False(check(null));
                    Assert.False(check(string.Empty));
                }
            }
        }

        [Fact]
        public void Version202IsToldByTheExecutableLength()
        {
            using (var folder = new TemporaryFolder())
            {
                Assert.False(XwaSettings.IsXWAExeVersion202(folder.Path));

                string exePath = folder.WriteFile("XWINGALLIANCE.EXE");

                // Only the exact length 3276800 counts, and one byte less or more must fail.
                // SetLength truncates or extends the same file in place for each case.
                foreach (long length in new long[] { 3276800 - 1, 3276800, 3276800 + 1 })
                {
                    using (var stream = File.OpenWrite(exePath))
                    {
                        stream.SetLength(length);
                    }

                    Assert.Equal(length == 3276800, XwaSettings.IsXWAExeVersion202(folder.Path));
                }
            }
        }

        [Fact]
        public void RelatedGameSettingsRoundTrip()
        {
            using (var xwaFolder = new TemporaryFolder())
            using (var xwingFolder = new TemporaryFolder())
            using (var tieFighterFolder = new TemporaryFolder())
            {
                Assert.Null(XwaSettings.ReadXWingDirectorySetting(xwaFolder.Path));

                xwingFolder.WriteFile("XWING95.EXE");
                // Writing twice shows that the later X-Wing setting replaces the earlier one.
                XwaSettings.WriteXWingSettings(xwaFolder.Path, "old");
                XwaSettings.WriteXWingSettings(xwaFolder.Path, xwingFolder.Path);
                XwaSettings.WriteTieFighterSettings(xwaFolder.Path, tieFighterFolder.Path);

                // The read returns the saved path as written. The X-Wing vs TIE Fighter setting
                // was never written, so it reads back as null.
                Assert.Equal(xwingFolder.Path, XwaSettings.ReadXWingDirectorySetting(xwaFolder.Path));
                Assert.Equal(tieFighterFolder.Path, XwaSettings.ReadTieFighterDirectorySetting(xwaFolder.Path));
                Assert.Null(XwaSettings.ReadXWingVsTieFighterDirectorySetting(xwaFolder.Path));

                Assert.True(XwaSettings.DoesXWADirectoryReferenceValidXWingDirectory(xwaFolder.Path));
                // A saved path counts as valid only once its folder holds the game's executable.
                // The TIE Fighter folder has none yet and turns valid after TIE95.EXE is written.
                Assert.False(XwaSettings.DoesXWADirectoryReferenceValidTieFighterDirectory(xwaFolder.Path));
                Assert.False(XwaSettings.DoesXWADirectoryReferenceValidXWingVsTieFighterDirectory(xwaFolder.Path));

                tieFighterFolder.WriteFile("TIE95.EXE");

                Assert.True(XwaSettings.DoesXWADirectoryReferenceValidTieFighterDirectory(xwaFolder.Path));
            }
        }

        [Fact]
        public void ExtractedLengthSumsTheEntriesOfTheSelectedZips()
        {
            using (new TemporaryFolder(isCurrentDirectory: true))
            {
                using (ZipArchive archive = ZipFile.Open("Craft.zip", ZipArchiveMode.Create))
                {
                    foreach (string text in new[] { "abc", "hello" })
                    {
                        using (var writer = new StreamWriter(archive.CreateEntry("Folder/" + text + ".txt").Open()))
                        {
                            writer.Write(text);
                        }
                    }
                }

                var items = new List<Tuple<string, string>>()
                {
                    Tuple.Create("Craft", "Craft - Models"),
                    Tuple.Create(string.Empty, "Craft - Nothing"),
                    Tuple.Create("Missing", "Craft - Missing")
                };

                // 8 is 3 bytes of abc plus 5 of hello, the uncompressed entry sizes in Craft.zip.
                // The item with an empty key and the one whose Missing.zip does not exist add
                // nothing.
                Assert.Equal(8, XwaSettings.GetInstallerExtractedLength(items));
            }
        }
    }
}
