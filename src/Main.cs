/*
 * Runs an installer in two calls from an outside host: Config runs first and Install runs second,
 * while InstallStep, ProgressPackage and ProgressStop are called in between. The static
 * constructor hooks assembly resolution and reads the command-line switches once. In extract mode
 * both steps hand their work to ExtractService, and the callbacks do little or nothing. Otherwise
 * Config checks TEMP space, shows the wizard, keeps its choices in static fields and starts a wait
 * console on its own UI thread. Install closes that console and shows the install console with the
 * stored choices, while PackageProgressService shares the wait window and the step count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
namespace XwaInstallerLib
{
    /// <summary>
    /// All state is static: Config writes it and Install and the callbacks read it, so Config must
    /// run first.
    /// </summary>
    public static class Main
    {
        // Command line args

        private static bool _commandLineExtractArg = false;
        private static bool _commandLineSkipReadmePageArg;

        // Passed from InstallerLib to install

        private static ExtractService _extractService;

        /// <summary>
        /// When true, Install checks free space in the selected install path before opening the
        /// install window.
        /// </summary>
        private static bool _isSelectedResultSet = false;
        private static string _selectedInstallPath = null;
        private static string _xwingInstallPath = null;
        private static string _tieFighterInstallPath = null;
        private static string _xwingVsTieFighterInstallPath = null;
        /// <summary>
        /// Stays null when the wizard returns no selection; Config then returns 1 and none of these
        /// fields are set.
        /// </summary>
        private static List<Tuple<string, string>> _selectedPackageItems = null;
        private static bool _logSelectedComponents;
        private static bool _createDesktopShortcuts;

        /// <summary>
        /// Created on the wait thread and polled for non-null by Config; Install sets it back to
        /// null once the window is closed.
        /// </summary>
        private static ConsoleWindow _waitConsoleWindow = null;
        private static PackageProgressService _progressService;
        /// <summary>
        /// Counts InstallStep calls; it starts at 0, so the first call reports step 1.
        /// </summary>
        private static int _initStep;

        /// <summary>
        /// Runs once before the first member is used, so the resolver is in place and the switches
        /// are read before Config runs.
        /// </summary>
        static Main()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            ParseCommandLineArgs();
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var assemblyName = args.Name.Substring(0, args.Name.IndexOf(','));

            try
            {
                // The dependencies are looked for beside this assembly, whatever the current
                // directory is.
                return Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(typeof(Main).Assembly.Location), assemblyName + ".dll"));
            }
            catch (FileNotFoundException)
            {
                // Returning null lets the runtime report its own load failure; other exceptions
                // from LoadFrom are not caught here.
                return null;
            }
        }

        private static void ParseCommandLineArgs()
        {
            // The switches match whole arguments only and ignore case, so "EXTRACT" counts but
            // "-extract" does not.
            string[] args = Environment.GetCommandLineArgs();

            _commandLineExtractArg = args.Contains("extract", StringComparer.OrdinalIgnoreCase);
            _commandLineSkipReadmePageArg = args.Contains("skipreadme", StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Step 1: Show wizard UI
        /// </summary>
        public static int Config()
        {
            // Extract mode skips the wizard: here it creates the extract directory and writes the
            // config files, and package extraction is left to Install.
            if (_commandLineExtractArg)
            {
                _extractService = new ExtractService();

                // An existing directory is refused rather than reused, and -1 is returned before
                // Start is called.
                if (Directory.Exists(_extractService.ExtractDirectory))
                {
                    MessageBox.Show("The directory " + _extractService.ExtractDirectory + " already exist.", "XwaInstallerLib Extract Error - Press Ctrl + C to copy the text");
                    return -1;
                }

                _extractService.Start();
                _extractService.CreateDirectory();
                _extractService.ExtractConfigFiles();

                return 0;
            }

            try
            {
                // Compares the installer length with free space in TEMP; e.g. 500 MB required and
                // 300 MB available shows both sizes and returns -1.
                long requiredSpace = XwaSettings.GetInstallerLength();
                string tempDir = Path.GetTempPath();
                long actualSpace = IOHelpers.GetDirectoryAvailableSpace(tempDir);

                if (requiredSpace > actualSpace)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Not enough free space in the TEMP folder.");
                    sb.Append("Required: "); sb.AppendLine(Helpers.StrFormatByteSize(requiredSpace));
                    sb.Append("Available: "); sb.AppendLine(Helpers.StrFormatByteSize(actualSpace));
                    sb.Append("TEMP folder: "); sb.AppendLine(tempDir);

                    MessageBox.Show(sb.ToString(), "XwaInstallerLib Config Error - Press Ctrl + C to copy the text");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                // A failure while measuring also stops Config with -1 and shows the full exception
                // text.
                MessageBox.Show(ex.ToString(), "XwaInstallerLib Config Error - Press Ctrl + C to copy the text");
                return -1;
            }

            try
            {
                WizardWindow wizardWindow = new WizardWindow()
                {
                    SkipReadmePage = _commandLineSkipReadmePageArg
                };
                
                // Blocks until the wizard closes.
                wizardWindow.ShowDialog();

                // A null selection counts as a cancel and returns 1, which differs from the -1
                // error code; no wait window is started.
                if (wizardWindow.SelectedPackageItems == null)
                {
                    return 1;
                }
                else
                {
                    // The choices are copied into statics because Install is a separate call that
                    // builds its window from them.
                    _isSelectedResultSet = wizardWindow.IsSelectedResultSet;
                    _selectedInstallPath = wizardWindow.SelectedInstallPath;
                    _xwingInstallPath = wizardWindow.XWingInstallPath;
                    _tieFighterInstallPath = wizardWindow.TieFighterInstallPath;
                    _xwingVsTieFighterInstallPath = wizardWindow.XWingVsTieFighterInstallPath;
                    _selectedPackageItems = wizardWindow.SelectedPackageItems;
                    _logSelectedComponents = wizardWindow.LogSelectedComponents;
                    _createDesktopShortcuts = wizardWindow.CreateDesktopShortcuts;

                    // The wait window gets its own STA thread and dispatcher loop, so it stays
                    // responsive while the host works between Config and Install.
                    Thread waitThread = new Thread(() =>
                    {
                        _waitConsoleWindow = new ConsoleWindow();
                        // Closing the window shuts down this thread's dispatcher, which ends
                        // Dispatcher.Run and so the thread.
                        _waitConsoleWindow.Closed += (s, e) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                        // The user cannot close it; Install enables closing again just before it
                        // closes the window.
                        _waitConsoleWindow.DisableClose();
                        _waitConsoleWindow.SetIsBusy(true);
                        _waitConsoleWindow.Show();
                        Dispatcher.Run();
                    });

                    waitThread.SetApartmentState(ApartmentState.STA);
                    // As a background thread it does not keep the process alive.
                    waitThread.IsBackground = true;
                    waitThread.Start();

                    // Polls every 100 ms until the thread has assigned the window, so the progress
                    // service is built with a window.
                    while (_waitConsoleWindow == null)
                    {
                        Thread.Sleep(100);
                    }

                    // The service shares this window and later shows file sizes in it.
                    _progressService = new PackageProgressService(_waitConsoleWindow);

                    return 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "XwaInstallerLib Config Error - Press Ctrl + C to copy the text");
                return -1;
            }
        }

        /// <summary>
        /// CALLBACK - increase the current step.
        /// </summary>
        public static void InstallStep()
        {
            // In extract mode there is no wait window, so steps are not counted.
            if (_commandLineExtractArg)
            {
                return;
            }

            _initStep++;

            // Invoke runs the update on the window's own thread and waits for it; once Install has
            // cleared the field, this does nothing.
            _waitConsoleWindow?.Dispatcher.Invoke(new Action(() =>
            {
                _waitConsoleWindow.SetBusyStep(_initStep);
            }));

            // Passed on so that each later timer tick reports against the current step.
            _progressService?.SetInitStep(_initStep);
        }

        /// <summary>
        /// CALLBACK - show the progress of reading a package.
        /// </summary>
        /// <param name="filename"></param>
        public static void ProgressPackage([MarshalAs(UnmanagedType.LPWStr)] string filename)
        {
            if (_commandLineExtractArg)
            {
                // Extract mode has no window, so each package name is written to the console.
                System.Console.WriteLine("Read " + filename);
                return;
            }

            // Starts polling this file's size, or moves polling to it if another file was being
            // watched.
            _progressService?.ShowProgress(filename);
        }

        /// <summary>
        /// CALLBACK - stop the reading.
        /// </summary>
        public static void ProgressStop()
        {
            if (_commandLineExtractArg)
            {
                return;
            }

            _progressService?.Stop();
        }

        /// <summary>
        /// Step 2: Show console UI
        /// </summary>
        public static int Install()
        {
            // Relies on Config having created _extractService in the same mode.
            if (_commandLineExtractArg)
            {
                _extractService.ExtractPackages();
                _extractService.End();

                return 0;
            }

            // Only a selected result is checked against the space the chosen packages need once
            // extracted.
            if (_isSelectedResultSet)
            {
                try
                {
                    long requiredSpace = XwaSettings.GetInstallerExtractedLength(_selectedPackageItems);
                    long actualSpace = IOHelpers.GetDirectoryAvailableSpace(_selectedInstallPath);

                    if (requiredSpace > actualSpace)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("Not enough free space in the INSTALL folder.");
                        sb.Append("Required: "); sb.AppendLine(Helpers.StrFormatByteSize(requiredSpace));
                        sb.Append("Available: "); sb.AppendLine(Helpers.StrFormatByteSize(actualSpace));
                        sb.Append("INSTALL folder: "); sb.AppendLine(_selectedInstallPath);

                        MessageBox.Show(sb.ToString(), "XwaInstallerLib Install Error - Press Ctrl + C to copy the text");
                        return -1;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString(), "XwaInstallerLib Install Error - Press Ctrl + C to copy the text");
                    return -1;
                }
            }

            try
            {
                // The close runs on the wait thread; its Closed handler set in Config then stops
                // that thread's dispatcher.
                _waitConsoleWindow?.Dispatcher.Invoke(new Action(() =>
                {
                    _waitConsoleWindow.SetIsBusy(false);
                    _waitConsoleWindow.EnableClose();
                    _waitConsoleWindow.Close();
                }));
                // From here on InstallStep no longer updates the closed window.
                _waitConsoleWindow = null;

                ConsoleWindow installWindow = new ConsoleWindow()
                {
                    IsSelectedResultSet = _isSelectedResultSet,
                    SelectedInstallPath = _selectedInstallPath,
                    XWingInstallPath = _xwingInstallPath,
                    TieFighterInstallPath = _tieFighterInstallPath,
                    XWingVsTieFighterInstallPath = _xwingVsTieFighterInstallPath,
                    SelectedPackageItems = _selectedPackageItems,
                    LogSelectedComponents = _logSelectedComponents,
                    CreateDesktopShortcuts = _createDesktopShortcuts
                };

                // Blocks until the install window closes; 0 is returned whatever happened inside
                // it.
                installWindow.ShowDialog();

                return 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "XwaInstallerLib Install Error - Press Ctrl + C to copy the text");
                return -1;
            }
        }
    }
}
