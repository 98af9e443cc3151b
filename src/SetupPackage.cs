using System.Collections.Generic;

namespace XwaInstallerLib
{
    /// <summary>
    /// The package description read from Package.json. The lists start empty, so that a
    /// description that leaves one out still loads.
    /// </summary>
    class SetupPackage
    {
        public bool ValidateXWingDirectory { get; set; }

        public bool ValidateTieFighterDirectory { get; set; }

        public bool ValidateXWingVsTieFighterDirectory { get; set; }

        public bool DisableBackup { get; set; }

        public bool EnableRelaunch { get; set; }

        public bool RemoveTitlePage { get; set; }

        public bool RemoveLicensePage { get; set; }

        public bool RemoveInformationPage { get; set; }

        public bool ShowCreateDesktopShortcutsButton { get; set; }

        public bool ShowComponentsLogButton { get; set; }

        public string Company { get; set; }

        public string Name { get; set; }

        public string NameShort { get; set; }

        public string Title { get; set; }

        public string TitleCompleted { get; set; }

        public string Version { get; set; }

        public string VersionDate { get; set; }

        public SetupGuiText GuiText { get; set; }

        public List<SetupRequirement> Requirements { get; set; } = new List<SetupRequirement>();

        public List<SetupGroup> Groups { get; set; } = new List<SetupGroup>();
    }
}
