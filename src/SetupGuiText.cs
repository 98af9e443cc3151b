namespace XwaInstallerLib
{
    /// <summary>
    /// The words that the windows use for the kind of setup, for example "Setup", "Install",
    /// "Installing" and "installed".
    /// </summary>
    public class SetupGuiText
    {
        public string SetupText { get; set; }

        public string SetupTextLower { get; set; }

        public string InstallText { get; set; }

        public string InstallTextLower { get; set; }

        public string InstallingText { get; set; }

        public string InstalledTextLower { get; set; }
    }
}
