/*
 * Runs an install wizard and shows its progress in a scrolling log. The constructor loads
 * Package.json into the Package* properties, swaps in optional header and wizard bitmaps, and may
 * turn the cancel button into a relaunch button. Window_Loaded does nothing unless
 * IsSelectedResultSet and the selection and path properties were set beforehand. When they were,
 * it writes log files and game settings, then installs each selected zip on a background task
 * while closing is blocked, and finally moves to the completed page. The Log* methods run through
 * the Dispatcher, so they can be called from those background tasks.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace XwaInstallerLib
{
    /// <summary>
    /// Interaction logic for ConsoleWindow.xaml
    /// </summary>
    public partial class ConsoleWindow : Window
    {
        private const string ModernHeaderImageFilePath = "modern-header.bmp";
        private const string ModernWizardImageFilePath = "modern-wizard.bmp";

        private const string PackageConfigFilePath = "Package.json";

        /// <summary>
        /// Single-byte ISO-8859-1 encoding used for both appended log files.
        /// </summary>
        private static readonly Encoding _encoding = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Each entry is a UI element: a wrapping TextBlock for text or a DockPanel for progress.
        /// The LogUpdateLast* and LogRemoveLastItem methods act only on the final entry.
        /// </summary>
        public ObservableCollection<object> Log { get; } = new ObservableCollection<object>();

        public ConsoleWindow()
        {
            InitializeComponent();

            // Order matters here: the Title line and InitWizard both read the properties that
            // SetPackageProperties fills, so it must run first.
            SetPackageProperties();
            LoadModernWizardImageResource();
            InitWizard();

            Title = PackageName + " " + PackageVersion + " " + PackageGuiText.SetupText;

            DataContext = this;
            // Subscribed after DataContext is set, so that every later append scrolls the list to
            // the bottom.
            Log.CollectionChanged += Log_CollectionChanged;
        }

        public bool IsSelectedResultSet { get; set; }

        public string SelectedInstallPath { get; set; }

        public string XWingInstallPath { get; set; }

        public string TieFighterInstallPath { get; set; }

        public string XWingVsTieFighterInstallPath { get; set; }

        /// <summary>
        /// Item1 is the zip path without its ".zip" extension, and it may be empty to install
        /// nothing. Item2 is the display name used in the log and the log files.
        /// </summary>
        public List<Tuple<string, string>> SelectedPackageItems { get; set; }

        public bool LogSelectedComponents { get; set; }

        public bool CreateDesktopShortcuts { get; set; }

        public bool ValidateXWingDirectory { get; set; }

        public bool ValidateTieFighterDirectory { get; set; }

        public bool ValidateXWingVsTieFighterDirectory { get; set; }

        public bool PackageDisableBackup { get; set; }

        public bool PackageEnableRelaunch { get; set; }

        public bool PackageRemoveTitlePage { get; set; }

        public bool PackageRemoveLicensePage { get; set; }

        public bool PackageRemoveInformationPage { get; set; }

        public string PackageCompany { get; set; }

        public string PackageName { get; set; }

        public string PackageNameShort { get; set; }

        public string PackageTitle { get; set; }

        public string PackageTitleCompleted { get; set; }

        public string PackageVersion { get; set; }

        public string PackageVersionDate { get; set; }

        public SetupGuiText PackageGuiText { get; set; }

        private void SetPackageProperties()
        {
            // The path is relative, so it resolves against the process's current directory. Values
            // are copied once, and later edits to the file have no effect.
            var config = Helpers.ReadJsonFile<SetupPackage>(PackageConfigFilePath);
            ValidateXWingDirectory = config.ValidateXWingDirectory;
            ValidateTieFighterDirectory = config.ValidateTieFighterDirectory;
            ValidateXWingVsTieFighterDirectory = config.ValidateXWingVsTieFighterDirectory;

            PackageDisableBackup = config.DisableBackup;
            PackageEnableRelaunch = config.EnableRelaunch;
            PackageRemoveTitlePage = config.RemoveTitlePage;
            PackageRemoveLicensePage = config.RemoveLicensePage;
            PackageRemoveInformationPage = config.RemoveInformationPage;

            PackageCompany = config.Company;
            PackageName = config.Name;
            PackageNameShort = config.NameShort;
            PackageTitle = config.Title;
            PackageTitleCompleted = config.TitleCompleted;
            PackageVersion = config.Version;
            PackageVersionDate = config.VersionDate;

            PackageGuiText = config.GuiText;
        }

        private void LoadModernWizardImageResource()
        {
            // Each image is optional; if its file is absent, the XAML default stays. The wizard
            // bitmap is applied twice: once to the modernwizardimage2 brush and once to the second
            // canvas of modernwizardimage.
            if (File.Exists(ModernWizardImageFilePath))
            {
                var modernWizardImage = Resources["modernwizardimage2"] as ImageBrush;
                var modernWizardImageSource = new BitmapImage(new Uri(ModernWizardImageFilePath, UriKind.Relative));
                modernWizardImage.ImageSource = modernWizardImageSource;
                // Freezing happens after assignment because a frozen brush or image can no longer
                // be changed.
                modernWizardImage.ImageSource.Freeze();
                // The viewport takes the bitmap's pixel size. For example, a 164×314 image gives
                // Rect(0, 0, 164, 314).
                modernWizardImage.Viewport = new Rect(0, 0, modernWizardImageSource.PixelWidth, modernWizardImageSource.PixelHeight);
                modernWizardImage.Freeze();
            }

            if (File.Exists(ModernHeaderImageFilePath))
            {
                // This expects modernwizardimage to be a VisualBrush whose Visual is a StackPanel,
                // with the header canvas at child 0 and the wizard canvas at child 1.
                var canvasHeader = ((Resources["modernwizardimage"] as VisualBrush).Visual as StackPanel).Children[0] as Canvas;
                if (canvasHeader != null)
                {
                    var modernHeaderImageSource = new BitmapImage(new Uri(ModernHeaderImageFilePath, UriKind.Relative));
                    // Width and Height are in device-independent units, so they follow the
                    // bitmap's DPI rather than PixelWidth.
                    canvasHeader.Width = modernHeaderImageSource.Width;
                    canvasHeader.Height = modernHeaderImageSource.Height;
                    var modernHeaderImage = canvasHeader.Background as ImageBrush;
                    if (modernHeaderImage != null)
                    {
                        modernHeaderImage.ImageSource = modernHeaderImageSource;
                        modernHeaderImage.ImageSource.Freeze();
                        modernHeaderImage.Freeze();
                    }
                }
            }

            if (File.Exists(ModernWizardImageFilePath))
            {
                var canvasWizard = ((Resources["modernwizardimage"] as VisualBrush).Visual as StackPanel).Children[1] as Canvas;
                if (canvasWizard != null)
                {
                    var modernWizardImageSource = new BitmapImage(new Uri(ModernWizardImageFilePath, UriKind.Relative));
                    canvasWizard.Width = modernWizardImageSource.Width;
                    canvasWizard.Height = modernWizardImageSource.Height;
                    var modernWizardImage = canvasWizard.Background as ImageBrush;
                    if (modernWizardImage != null)
                    {
                        modernWizardImage.ImageSource = modernWizardImageSource;
                        modernWizardImage.ImageSource.Freeze();
                        modernWizardImage.Freeze();
                    }
                }
            }
        }

        private void InitWizard()
        {
            // Relaunch is offered only when a destination folder can be read from the current
            // directory and the package enables relaunching. Hiding the button on the completed
            // page keeps Relaunch off that page.
            if (!string.IsNullOrEmpty(XwaSettings.ReadDestinationFolderFromCurrentDirectory())
                && PackageEnableRelaunch)
            {
                wizard.CancelButtonContent = "Relaunch";
                wizard.Cancel += Wizard_Relaunch;
                completedPage.CancelButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Hidden;
            }
        }

        private void Wizard_Relaunch(object sender, RoutedEventArgs e)
        {
            // Starts the installer again with the "skipreadme" argument, without closing this
            // window.
            Process.Start(XwaSettings.GetInstallerPath(), "skipreadme");
        }

        private void Log_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The list's template may not be applied before the first item arrives, so the visual
            // tree is checked first. Its first child's first child is taken to be the
            // ScrollViewer.
            if (VisualTreeHelper.GetChildrenCount(logList) > 0)
            {
                (VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(logList, 0), 0) as ScrollViewer).ScrollToBottom();
            }
        }

        private static FrameworkElement CreateLogText(string text)
        {
            return new TextBlock() { Text = text, TextWrapping = TextWrapping.Wrap };
        }

        private static void UpdateLogText(TextBlock item,
            string text)
        {
            item.Text = text;
        }

        private static FrameworkElement CreateLogProgress(string left, int position, int count)
        {
            var item = new DockPanel()
            {
                Children =
                {
                    new TextBlock() { Text = left + ":" }
                }
            };

            // With DockPanel's default LastChildFill, the progress bar added last fills the space
            // between the left label and the right percentage.
            DockPanel.SetDock(item.Children[0], Dock.Left);

            // For example, position 3 of count 8 gives " 37.5 % [3/8]". The float division does
            // not throw when count is 0; it formats NaN or infinity instead.
            item.Children.Add(new TextBlock() { Text = string.Format(" {0:F1} % [{1}/{2}]", (position * 100.0f) / count, position, count) });

            DockPanel.SetDock(item.Children[1], Dock.Right);

            item.Children.Add(new ProgressBar() { Value = position, Minimum = 0, Maximum = count, Margin = new Thickness(5, 0, 5, 0) });

            return item;
        }

        private static void UpdateLogProgress(DockPanel item,
            string left, int position, int count)
        {
            // Each child is updated only if it has the type that CreateLogProgress gave it at that
            // index.
            if (item.Children[0] is TextBlock text0)
            {
                text0.Text = left + ":";
            }

            if (item.Children[1] is TextBlock text1)
            {
                text1.Text = string.Format(" {0:F1} % [{1}/{2}]", (position * 100.0f) / count, position, count);
            }

            if (item.Children[2] is ProgressBar progress)
            {
                progress.Value = position;
                progress.Maximum = count;
            }
        }

        public void LogAddText(string text)
        {
            Dispatcher.Invoke(() =>
            {
                Log.Add(CreateLogText(text));
            });
        }

        public void LogAddProgress(string left, int position, int count)
        {
            Dispatcher.Invoke(() =>
            {
                Log.Add(CreateLogProgress(left, position, count));
            });
        }

        /// <summary>
        /// If the last entry is a TextBlock, it is edited in place, which raises no
        /// CollectionChanged and so no scroll. Otherwise it is replaced. Log must be non-empty, or
        /// the indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public void LogUpdateLastText(string text)
        {
            Dispatcher.Invoke(() =>
            {
                if (Log[Log.Count - 1] is TextBlock item)
                {
                    UpdateLogText(item, text);
                }
                else
                {
                    Log[Log.Count - 1] = CreateLogText(text);
                }
            });
        }

        public void LogUpdateLastProgress(string left, int position, int count)
        {
            Dispatcher.Invoke(() =>
            {
                // Works like LogUpdateLastText: a DockPanel is updated in place, any other entry
                // is replaced, and an empty Log throws.
                if (Log[Log.Count - 1] is DockPanel item)
                {
                    UpdateLogProgress(item, left, position, count);
                }
                else
                {
                    Log[Log.Count - 1] = CreateLogProgress(left, position, count);
                }
            });
        }

        public void LogRemoveLastItem()
        {
            Dispatcher.Invoke(() =>
            {
                // Log must be non-empty; an empty Log makes RemoveAt(-1) throw.
                Log.RemoveAt(Log.Count - 1);
            });
        }

        /// <summary>
        /// While true, Window_Closing cancels every close request.
        /// </summary>
        private bool _isRunning;

        public void DisableClose()
        {
            _isRunning = true;
        }

        public void EnableClose()
        {
            _isRunning = false;
        }

        public void SetIsBusy(bool isBusy)
        {
            // Not marshalled through the Dispatcher, so callers must already be on the UI thread.
            busyIndicator.IsBusy = isBusy;
        }

        public void SetBusyStep(int step)
        {
            busyIndicator.BusyContent = string.Format("Please wait while initialising {0}. Step {1}...", PackageGuiText.SetupTextLower, step);
        }

        public void SetBusyStep(int step, long length)
        {
            // Same message as the single-argument overload, with the length appended after
            // formatting by Helpers.StrFormatByteSize.
            busyIndicator.BusyContent = string.Format("Please wait while initialising {0}. Step {1} Length {2}...", PackageGuiText.SetupTextLower, step, Helpers.StrFormatByteSize(length));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = _isRunning;
        }

        /// <summary>
        /// An async void handler: each await returns to the UI thread, so the wizard and the log
        /// are touched only there.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsSelectedResultSet)
            {
                return;
            }

            if (LogSelectedComponents)
            {
                WriteSelectedComponentsLog();
            }
            // Runs whenever a result was selected, unlike the component log.
            WriteInstalledExeLog();

            if (ValidateXWingDirectory)
            {
                XwaSettings.WriteXWingSettings(SelectedInstallPath, XWingInstallPath);
            }

            if (ValidateTieFighterDirectory)
            {
                XwaSettings.WriteTieFighterSettings(SelectedInstallPath, TieFighterInstallPath);
            }

            if (ValidateXWingVsTieFighterDirectory)
            {
                XwaSettings.WriteXWingVsTieFighterSettings(SelectedInstallPath, XWingVsTieFighterInstallPath);
            }

            // Closing stays blocked from here until EnableClose, after installer.Close has
            // finished.
            DisableClose();

            LogAddText(PackageGuiText.InstallText + " Path: " + SelectedInstallPath);

            // Both sizes are only reported; nothing stops installation when space is short.
            long extractedLength = XwaSettings.GetInstallerExtractedLength(SelectedPackageItems);
            long availableSpace = IOHelpers.GetDirectoryAvailableSpace(SelectedInstallPath);
            LogAddText("Required space: " + Helpers.StrFormatByteSize(extractedLength) + " Available space: " + Helpers.StrFormatByteSize(availableSpace));

            var installer = new PackageInstaller(this, PackageNameShort, SelectedInstallPath, PackageDisableBackup)
            {
                CreateDesktopShortcuts = CreateDesktopShortcuts
            };

            for (int itemIndex = 0; itemIndex < SelectedPackageItems.Count; itemIndex++)
            {
                var item = SelectedPackageItems[itemIndex];
                LogAddText(string.Format("[{0}/{1}] {2} {3}...",
                    itemIndex + 1, SelectedPackageItems.Count, PackageGuiText.InstallingText, item.Item2));

                // The zip is installed on the thread pool. For example, Item1 "Mod" installs
                // Mod.zip. An empty Item1 or a missing zip is skipped, yet the line below still
                // reports the item as installed.
                await Task.Run(() =>
                {
                    if (!string.IsNullOrEmpty(item.Item1))
                    {
                        string filePath = item.Item1 + ".zip";
                        if (File.Exists(filePath))
                        {
                            installer.InstallPackage(filePath);
                        }
                    }
                });

                // This rewrites whatever entry is last in Log, which is the item's header line
                // unless other entries were added during the install.
                LogUpdateLastText(string.Format("[{0}/{1}] {2}... {3}.",
                    itemIndex + 1, SelectedPackageItems.Count, item.Item2, PackageGuiText.InstalledTextLower));
            }

            LogAddText("Completing " + PackageGuiText.InstallTextLower + "...");

            // Close also runs off the UI thread, and the log only reports completion once it has
            // returned.
            await Task.Run(() =>
            {
                installer.Close();
            });

            LogAddText("Completed.");

            EnableClose();

            // The installing page must allow the next page before the wizard can be moved to the
            // completed page.
            installingPage.CanSelectNextPage = true;
            wizard.CurrentPage = completedPage;
        }

        private void WriteSelectedComponentsLog()
        {
            string installerPath = XwaSettings.GetInstallerPath();
            if (string.IsNullOrEmpty(installerPath))
            {
                return;
            }

            // Appends to a file beside the installer with a .log extension, for example setup.exe
            // gives setup.log. Each run adds a timestamp, the installer name, the path, one line
            // per item and a blank separator.
            using (var stream = new StreamWriter(System.IO.Path.ChangeExtension(installerPath, "log"), true, _encoding))
            {
                // Invariant culture keeps the timestamp format the same whatever the machine's
                // locale.
                stream.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture));
                stream.WriteLine(System.IO.Path.GetFileName(installerPath));

                stream.WriteLine(PackageGuiText.InstallText + " Path: " + SelectedInstallPath);

                foreach (var item in SelectedPackageItems)
                {
                    stream.WriteLine(item.Item2);
                }

                stream.WriteLine();
            }
        }

        private void WriteInstalledExeLog()
        {
            string installerPath = XwaSettings.GetInstallerPath();
            if (string.IsNullOrEmpty(installerPath))
            {
                return;
            }

            // Appends to install.log inside the install folder. It is skipped when the installer
            // path is empty, even though that path supplies only the file name written on the
            // second line.
            using (var stream = new StreamWriter(System.IO.Path.Combine(SelectedInstallPath, "install.log"), true, _encoding))
            {
                stream.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture));
                stream.WriteLine(System.IO.Path.GetFileName(installerPath));

                foreach (var item in SelectedPackageItems)
                {
                    stream.WriteLine(item.Item2);
                }

                stream.WriteLine();
            }
        }
    }
}
