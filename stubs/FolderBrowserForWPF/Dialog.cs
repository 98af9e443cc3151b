// Stand-in for the FolderBrowserForWPF package: a folder picker that hands on to the
// Windows Forms folder browser.
using System.Windows.Forms;

namespace FolderBrowserForWPF
{
    public class Dialog
    {
        public string Title { get; set; }

        /// <summary>
        /// The folder the dialog starts at, then the folder the user chose.
        /// </summary>
        public string FileName { get; set; }

        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog() { Description = Title, SelectedPath = FileName })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }

                FileName = dialog.SelectedPath;
                return true;
            }
        }
    }
}
