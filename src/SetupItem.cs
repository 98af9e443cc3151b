namespace XwaInstallerLib
{
    /// <summary>
    /// A component; its Key names the package file Key.zip.
    /// </summary>
    class SetupItem
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsFixed { get; set; }

        public bool IsSelected { get; set; }
    }
}
