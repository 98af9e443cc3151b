// Stand-in for the Extended.Wpf.Toolkit package: hands on to the WPF message box.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText, string caption)
        {
            return System.Windows.MessageBox.Show(messageText, caption);
        }

        public static MessageBoxResult Show(Window owner, string messageText, string caption)
        {
            return System.Windows.MessageBox.Show(owner, messageText, caption);
        }
    }
}
