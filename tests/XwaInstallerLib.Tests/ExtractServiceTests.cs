/*
 * Checks that the extract service copies the known installer files from the current directory into
 * its extract directory and leaves any other file behind. The source folder is made the current
 * directory, and the output folder is a separate temporary one.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace XwaInstallerLib.Tests
{
    public class ExtractServiceTests
    {
        [Fact]
        public void ExtractCopiesTheInstallerFilesPresent()
        {
            using (var workFolder = new TemporaryFolder(isCurrentDirectory: true))
            using (var outputFolder = new TemporaryFolder())
            {
                // Each file holds its own name as text, so the content check below can tell which
                // source file was copied.
                foreach (string fileName in new[] { "Package.json", "Readme.rtf", "Craft.zip", "Sounds.zip", "Other.txt" })
                {
                    workFolder.WriteFile(fileName, fileName);
                }

                var service = new ExtractService() { ExtractDirectory = Path.Combine(outputFolder.Path, "Installer") };
                service.CreateDirectory();
                service.ExtractConfigFiles();
                service.ExtractPackages();

                // Sorting the names keeps the comparison independent of the order GetFiles
                // returns, and Other.txt must be absent.
                var extracted = Directory.GetFiles(service.ExtractDirectory).Select(Path.GetFileName).OrderBy(t => t);
                Assert.Equal(new[] { "Craft.zip", "Package.json", "Readme.rtf", "Sounds.zip" }, extracted);
                Assert.Equal("Readme.rtf", File.ReadAllText(Path.Combine(service.ExtractDirectory, "Readme.rtf")));
            }
        }
    }
}
