using System.Collections.Generic;

namespace XwaInstallerLib
{
    /// <summary>
    /// A group of components. A group whose VisibilityKey names an item is shown only while that
    /// item is checked; a switch group lets one item be chosen.
    /// </summary>
    class SetupGroup
    {
        public string Name { get; set; }

        public string VisibilityKey { get; set; }

        public bool IsSwitch { get; set; }

        public List<SetupItem> Items { get; set; } = new List<SetupItem>();
    }
}
