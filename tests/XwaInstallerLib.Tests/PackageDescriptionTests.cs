/*
 * Tests the package description in two ways. The sample Package.json beside the test assembly must
 * load into a SetupPackage with its groups and items. A SetupRequirement must hold only when all
 * of its files exist under a given folder.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace XwaInstallerLib.Tests
{
    public class PackageDescriptionTests
    {
        [Fact]
        public void SamplePackageLoadsAsWritten()
        {
            var package = Helpers.ReadJsonFile<SetupPackage>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "payload", "Package.json"));

            Assert.Equal("Example Craft Pack", package.Name);
            Assert.Equal("ExampleCraftPack", package.NameShort);
            Assert.Equal("install", package.GuiText.InstallTextLower);
            Assert.Equal("installed", package.GuiText.InstalledTextLower);
            Assert.True(package.ShowCreateDesktopShortcutsButton);
            Assert.False(package.DisableBackup);

            // Left out of the file, the requirements load as an empty list.
            Assert.Empty(package.Requirements);

            // The first group is a plain group whose items keep their selection from the file. The
            // second is a switch group whose VisibilityKey is Craft, the key of an item in the
            // first group.
            Assert.Equal(new[] { "Craft", "Cockpit" }, package.Groups.Select(t => t.Name));
            Assert.False(package.Groups[0].IsSwitch);
            Assert.Equal(new[] { "Craft", "Sounds" }, package.Groups[0].Items.Select(t => t.Key));
            Assert.Equal(new[] { true, false }, package.Groups[0].Items.Select(t => t.IsSelected));

            SetupGroup switchGroup = package.Groups[1];
            Assert.True(switchGroup.IsSwitch);
            Assert.Equal("Craft", switchGroup.VisibilityKey);
            Assert.Equal(new[] { "CockpitHigh", "CockpitLow" }, switchGroup.Items.Select(t => t.Key));
            Assert.Equal("High detail cockpit", switchGroup.Items[0].Name);
        }

        [Fact]
        public void RequirementHoldsOnlyWhenEveryFileIsInTheFolder()
        {
            using (var folder = new TemporaryFolder())
            {
                // The collection initializer adds both paths to the Files list the requirement
                // already holds. One path is relative and reaches into a subfolder, which
                // WriteFile creates.
                var requirement = new SetupRequirement() { Files = { Path.Combine("Resdata", "Patch.dat"), "Hook.dll" } };
                folder.WriteFile(Path.Combine("Resdata", "Patch.dat"));

                // Only one of the two files exists yet, so the requirement fails.
                Assert.False(requirement.IsValid(folder.Path));

                folder.WriteFile("Hook.dll");

                Assert.True(requirement.IsValid(folder.Path));
            }
        }
    }
}
