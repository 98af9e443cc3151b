/*
 * Polls the size of the package file being read once a second and shows it with the current step
 * in the wait window. ShowProgress starts the timer or points it at a new file, SetInitStep keeps
 * the step in sync with Main.InstallStep, and Stop disposes the timer so that a later ShowProgress
 * creates a new one.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Timers;

namespace XwaInstallerLib
{
    class PackageProgressService
    {
        private readonly ConsoleWindow _waitConsoleWindow = null;
        private int _initStep = 0;
        /// <summary>
        /// In milliseconds, so one size reading each second.
        /// </summary>
        private const double TimerInterval = 1000;

        private Timer _watcherTimer;
        private string _watcherFilename;

        public PackageProgressService(ConsoleWindow waitConsoleWindow)
        {
            _waitConsoleWindow = waitConsoleWindow;
        }

        public void SetInitStep(int initStep)
        {
            _initStep = initStep;
        }

        public void ShowProgress(string filename)
        {
            // An existing timer is reused: it is stopped while the target file changes and then
            // restarted.
            _watcherTimer?.Stop();

            if (_watcherTimer == null)
            {
                _watcherTimer = new Timer(TimerInterval);
                _watcherTimer.AutoReset = true;
                _watcherTimer.Elapsed += WatcherTimer_Elapsed;
            }

            _watcherFilename = filename;
            _watcherTimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the window update goes through the window's dispatcher;
        /// an unset or not yet existing file skips the tick.
        /// </summary>
        private void WatcherTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (string.IsNullOrEmpty(_watcherFilename)) return;
            if (!File.Exists(_watcherFilename)) return;

            var file = new FileInfo(_watcherFilename);

            _waitConsoleWindow?.Dispatcher.Invoke(new Action(() =>
            {
                _waitConsoleWindow.SetBusyStep(_initStep, file.Length);
            }));
        }

        public void Stop()
        {
            if (_watcherTimer != null)
            {
                _watcherTimer.Stop();
                _watcherTimer.Dispose();
                _watcherTimer = null;
            }

            // Cleared so a tick that is already running returns without updating the window.
            _watcherFilename = null;
        }
    }
}
