using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace XwaInstallerLib
{
    public class SetupRequirement
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Paths relative to the game folder.
        /// </summary>
        public List<string> Files { get; set; } = new List<string>();

        /// <summary>
        /// The requirement is met when every file that it lists exists in the folder.
        /// </summary>
        public bool IsValid(string folder)
        {
            return Files.All(file => File.Exists(Path.Combine(folder, file)));
        }
    }
}
