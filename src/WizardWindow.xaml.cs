/*
 * Runs a WPF setup wizard that reads Package.json when the window loads and builds the requirement
 * checks and component choices from it. It then validates the chosen X-Wing Alliance destination
 * folder and, when the package asks for them, the X-Wing, TIE Fighter and X-Wing vs TIE Fighter
 * folders. Assigning a folder text property validates it at once, sets its error text and its
 * can-go-next flag, and raises PropertyChanged for the bound controls. The destination setter also
 * fills in the other folders and rebuilds the requirements page. Wizard pages are linked at load
 * according to the package flags. On Finish the chosen folders and the checked visible items are
 * copied into read-only result properties for the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Core;
using Newtonsoft.Json;

namespace XwaInstallerLib
{
    public partial class WizardWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Each setter raises this only when the stored value actually changes, and the window sets
        /// itself as DataContext, so bindings see every validation result.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only builds the XAML elements. Package configuration is not read here;
        /// WizardWindow_Loaded does that, so the package properties stay at their defaults until
        /// then.
        /// </summary>
        public WizardWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Set by the caller before loading. It is read only in InitWizardCurrentDirectory, and
        /// only when the current directory already qualifies as the destination; then the license
        /// is marked accepted and the wizard opens on the components page.
        /// </summary>
        public bool SkipReadmePage { get; set; }

        #region Loaded

        //======================
        // WizardWindow_Loaded
        //======================

        private void WizardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The order matters. SetPackageProperties must come first because every later step
            // reads the Validate and Remove flags, PackageGuiText or SetupRequirements it copies.
            // SetPackageGroupsBinding needs the group boxes that SetPackageProperties builds. The
            // three folder defaults after SetDefaultDestinationFolder only act if the FolderText
            // setter did not already fill those folders.
            try
            {
                SetPackageProperties();
                SetPackageGroupsBinding();
                SetDefaultDestinationFolder();
                SetDefaultXWingFolder();
                SetDefaultTieFighterFolder();
                SetDefaultXWingVsTieFighterFolder();
                LoadModernWizardImageResource();
                LoadLicense();
                LoadReadme();
                InitWizard();

                // Set the window title after all the above calls so things show up correctly
                this.Title = PackageName + " " + PackageVersion + " " + PackageGuiText.SetupText;

                // Set the window databind context
                this.DataContext = this;
            }
            catch (Exception ex)
            {
                // Shows ex.ToString(), so the message includes the exception type and stack trace.
                // The window then closes with IsSelectedResultSet still false.
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.ToString(), "XwaInstallerLib Config Error - Press Ctrl + C to copy the text");
                this.Close();
            }
        }

        #endregion
        #region Variables

        #region Shared Setup Variables

        /// <summary>
        /// False until Wizard_Finish runs. The other result properties stay null or false before
        /// then, so a caller should test this first.
        /// </summary>
        public bool IsSelectedResultSet { get; private set; }
        public string SelectedInstallPath { get; private set; }
        public string XWingInstallPath { get; private set; }
        public string TieFighterInstallPath { get; private set; }
        public string XWingVsTieFighterInstallPath { get; private set; }
        /// <summary>
        /// Holds one (item key, display name) pair per checked item in a visible group. The display
        /// name is prefixed with the group name when the group has one.
        /// </summary>
        public List<Tuple<string, string>> SelectedPackageItems { get; private set; }
        public bool LogSelectedComponents { get; private set; }
        public bool CreateDesktopShortcuts { get; private set; }

        //======================
        // Package Config Variables
        //======================

        public bool ValidateXWingDirectory { get; set; }
        /// <summary>
        /// Each Validate flag copied from Package.json adds its folder page in InitWizardPages,
        /// turns on the default lookup for that folder, and adds a check in
        /// InitWizardCurrentDirectory.
        /// </summary>
        public bool ValidateTieFighterDirectory { get; set; }
        public bool ValidateXWingVsTieFighterDirectory { get; set; }
        /// <summary>
        /// When set, InitWizardRemovePages removes the matching page. LoadLicense and LoadReadme
        /// also skip loading text for removed pages.
        /// </summary>
        public bool RemoveTitlePage { get; set; }
        public bool RemoveLicensePage { get; set; }
        public bool RemoveInformationPage { get; set; }
        public string PackageCompany { get; set; }
        public string PackageName { get; set; }
        public string PackageNameShort { get; set; }
        public string PackageTitle { get; set; }
        public string PackageTitleCompleted { get; set; }
        public string PackageVersion { get; set; }
        public string PackageVersionDate { get; set; }
        /// <summary>
        /// Supplies the wording for the window title, the folder dialog titles and the version
        /// warning, so it must be set before any of those are built.
        /// </summary>
        public SetupGuiText PackageGuiText { get; set; }
        /// <summary>
        /// Every entry is evaluated against FolderText. InitWizardPages and
        /// InitWizardCurrentDirectory read its Count directly, so the package must supply a list.
        /// </summary>
        public List<SetupRequirement> SetupRequirements { get; set; }

        #endregion
        #region Destination Folder Setup Variables

        /// <summary>
        /// These relative paths are resolved by File.Exists and File.OpenRead against the process's
        /// current directory. A missing file leaves the XAML defaults in place.
        /// </summary>
        private const string ModernHeaderImageFilePath = "modern-header.bmp";
        private const string ModernWizardImageFilePath = "modern-wizard.bmp";
        private const string LicenseFilePath = "License.rtf";
        private const string ReadmeFilePath = "Readme.rtf";
        private const string PackageConfigFilePath = "Package.json";

        //======================
        // FolderText
        //======================

        private string _folderText;
        /// <summary>
        /// Validation happens inside the setter, so assigning from code, from a binding or from the
        /// folder dialog all produce the same error text and can-go-next state.
        /// </summary>
        public string FolderText
        {
            get
            {
                return _folderText;
            }
            set
            {
                if (value == _folderText)
                {
                    return;
                }

                // Cleared before anything else so every early return below leaves the destination
                // page blocked. Only the full success path turns it back on.
                FolderTextCanSelectNextPage = false;
                _folderText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderText)));

                // An empty folder is not an error, so no warning is shown. Next stays disabled
                // because the flag was already cleared.
                if (string.IsNullOrEmpty(value))
                {
                    FolderTextError = string.Empty;
                    return;
                }

                if (!XwaSettings.IsXWADirectory(value))
                {
                    FolderTextError = $"WARNING: Invalid X-Wing: Alliance Destination Folder!!\n\nX-Wing: Alliance has NOT been Detected in the Destination Folder you've selected.\n\nPlease select a valid X-Wing: Alliance Destination Folder or reinstall X-Wing: Alliance and try again.";
                    return;
                }

                // The version check runs only once the folder is known to be an X-Wing Alliance
                // folder. This way a wrong folder reports the folder warning rather than the
                // version one.
                if (!XwaSettings.IsXWAExeVersion202(value))
                {
                    FolderTextError = $"WARNING: Incorrect game version!!\n\nX-Wing: Alliance has not yet been updated to version 2.02.\n\nPlease install the xwaupd202.exe before attempting to {PackageGuiText.InstallTextLower} the {PackageName}.";
                    return;
                }

                FolderTextError = string.Empty;
                FolderTextCanSelectNextPage = true;

                // These fill only folders that are still empty, so a folder the user already chose
                // is kept when the destination changes.
                SetDefaultXWingFolder();
                SetDefaultTieFighterFolder();
                SetDefaultXWingVsTieFighterFolder();

                // Must follow setting the flag to true, because BuildPackageRequirementsPanel
                // returns early with an empty, blocked page while the flag is false.
                this.BuildPackageRequirementsPanel(this.SetupRequirements);
            }
        }

        //======================
        // FolderTextError
        //======================

        private string _folderTextError;
        /// <summary>
        /// An empty string means no problem. The Open button handler relies on this to decide
        /// whether to roll back the user's choice.
        /// </summary>
        public string FolderTextError
        {
            get
            {
                return _folderTextError;
            }
            set
            {
                if (value == _folderTextError)
                {
                    return;
                }

                _folderTextError = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderTextError)));
            }
        }

        //======================
        // FolderTextCanSelectNextPage
        //======================

        private bool _folderTextCanSelectNextPage;
        /// <summary>
        /// True only after the destination passes both the folder and the version checks.
        /// BuildPackageRequirementsPanel reads it as its gate.
        /// </summary>
        public bool FolderTextCanSelectNextPage
        {
            get
            {
                return _folderTextCanSelectNextPage;
            }
            set
            {
                if (value == _folderTextCanSelectNextPage)
                {
                    return;
                }

                _folderTextCanSelectNextPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderTextCanSelectNextPage)));
            }
        }

        #endregion
        #region X-Wing Folder Setup Variables

        //======================
        // XWingFolderText
        //======================

        private string _xwingFolderText;
        /// <summary>
        /// Uses the same pattern as FolderText with a single folder check. It does not update any
        /// other folder or the requirements page.
        /// </summary>
        public string XWingFolderText
        {
            get
            {
                return _xwingFolderText;
            }
            set
            {
                if (value == _xwingFolderText)
                {
                    return;
                }

                XWingFolderTextCanSelectNextPage = false;
                _xwingFolderText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(XWingFolderText)));

                if (string.IsNullOrEmpty(value))
                {
                    XWingFolderTextError = string.Empty;
                    return;
                }

                // A non-empty path that is not an X-Wing folder gets the warning and keeps the
                // page blocked.
                if (!XwaSettings.IsXWingDirectory(value))
                {
                    XWingFolderTextError = $"WARNING: Invalid X-Wing Folder!!\n\nX-Wing has NOT been Detected in the Folder you've selected.\n\nPlease select a valid X-Wing Folder or reinstall X-Wing and try again.";
                    return;
                }

                XWingFolderTextError = string.Empty;
                XWingFolderTextCanSelectNextPage = true;
            }
        }

        //======================
        // XWingFolderTextError
        //======================

        private string _xwingFolderTextError;
        /// <summary>
        /// Empty means valid or not yet chosen. XWingOpenButton_Click reads it right after
        /// assigning to decide whether to restore the previous path.
        /// </summary>
        public string XWingFolderTextError
        {
            get
            {
                return _xwingFolderTextError;
            }
            set
            {
                if (value == _xwingFolderTextError)
                {
                    return;
                }

                _xwingFolderTextError = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(XWingFolderTextError)));
            }
        }

        //======================
        // XWingFolderTextCanSelectNextPage
        //======================

        private bool _xwingFolderTextCanSelectNextPage;
        /// <summary>
        /// Reset to false at the start of every change to XWingFolderText. It is set back to true
        /// only when IsXWingDirectory accepts the path.
        /// </summary>
        public bool XWingFolderTextCanSelectNextPage
        {
            get
            {
                return _xwingFolderTextCanSelectNextPage;
            }
            set
            {
                if (value == _xwingFolderTextCanSelectNextPage)
                {
                    return;
                }

                _xwingFolderTextCanSelectNextPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(XWingFolderTextCanSelectNextPage)));
            }
        }

        #endregion
        #region TIE Fighter Folder Setup Variables

        //======================
        // TieFighterFolderText
        //======================

        private string _tieFighterFolderText;
        /// <summary>
        /// Uses the same validate-on-assign pattern as XWingFolderText, checking with
        /// IsTieFighterDirectory.
        /// </summary>
        public string TieFighterFolderText
        {
            get
            {
                return _tieFighterFolderText;
            }
            set
            {
                if (value == _tieFighterFolderText)
                {
                    return;
                }

                TieFighterFolderTextCanSelectNextPage = false;
                _tieFighterFolderText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TieFighterFolderText)));

                if (string.IsNullOrEmpty(value))
                {
                    TieFighterFolderTextError = string.Empty;
                    return;
                }

                if (!XwaSettings.IsTieFighterDirectory(value))
                {
                    TieFighterFolderTextError = $"WARNING: Invalid TIE Fighter Folder!!\n\nTIE Fighter has NOT been Detected in the Folder you've selected.\n\nPlease select a valid TIE Fighter Folder or reinstall TIE Fighter and try again.";
                    return;
                }

                TieFighterFolderTextError = string.Empty;
                TieFighterFolderTextCanSelectNextPage = true;
            }
        }

        //======================
        // TieFighterFolderTextError
        //======================

        private string _tieFighterFolderTextError;
        /// <summary>
        /// Empty means valid or not yet chosen. TieFighterOpenButton_Click uses it to roll back a
        /// rejected choice.
        /// </summary>
        public string TieFighterFolderTextError
        {
            get
            {
                return _tieFighterFolderTextError;
            }
            set
            {
                if (value == _tieFighterFolderTextError)
                {
                    return;
                }

                _tieFighterFolderTextError = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TieFighterFolderTextError)));
            }
        }

        //======================
        // TieFighterFolderTextCanSelectNextPage
        //======================

        private bool _tieFighterFolderTextCanSelectNextPage;
        /// <summary>
        /// True only while TieFighterFolderText holds a path accepted by IsTieFighterDirectory.
        /// </summary>
        public bool TieFighterFolderTextCanSelectNextPage
        {
            get
            {
                return _tieFighterFolderTextCanSelectNextPage;
            }
            set
            {
                if (value == _tieFighterFolderTextCanSelectNextPage)
                {
                    return;
                }

                _tieFighterFolderTextCanSelectNextPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TieFighterFolderTextCanSelectNextPage)));
            }
        }

        #endregion
        #region X-Wing vs TIE Fighter Folder Setup Variables

        //======================
        // XWingVsTieFighterFolderText
        //======================

        private string _xwingVsTieFighterFolderText;
        /// <summary>
        /// Uses the same validate-on-assign pattern, checking with IsXWingVsTieFighterDirectory.
        /// </summary>
        public string XWingVsTieFighterFolderText
        {
            get
            {
                return _xwingVsTieFighterFolderText;
            }
            set
            {
                if (value == _xwingVsTieFighterFolderText)
                {
                    return;
                }

                XWingVsTieFighterFolderTextCanSelectNextPage = false;
                _xwingVsTieFighterFolderText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(XWingVsTieFighterFolderText)));

                if (string.IsNullOrEmpty(value))
                {
                    XWingVsTieFighterFolderTextError = string.Empty;
                    return;
                }

                if (!XwaSettings.IsXWingVsTieFighterDirectory(value))
                {
                    XWingVsTieFighterFolderTextError = $"WARNING: Invalid X-Wing vs TIE Fighter Folder!!\n\nX-Wing vs TIE Fighter has NOT been Detected in the Folder you've selected.\n\nPlease select a valid X-Wing vs TIE Fighter Folder or reinstall X-Wing vs TIE Fighter and try again.";
                    return;
                }

                XWingVsTieFighterFolderTextError = string.Empty;
                XWingVsTieFighterFolderTextCanSelectNextPage = true;
            }
        }

        //======================
        // XWingVsTieFighterFolderTextError
        //======================

        private string _xwingVsTieFighterFolderTextError;
        /// <summary>
        /// Empty means valid or not yet chosen. XWingVsTieFighterOpenButton_Click uses it to roll
        /// back a rejected choice.
        /// </summary>
        public string XWingVsTieFighterFolderTextError
        {
            get
            {
                return _xwingVsTieFighterFolderTextError;
            }
            set
            {
                if (value == _xwingVsTieFighterFolderTextError)
                {
                    return;
                }

                _xwingVsTieFighterFolderTextError = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(XWingVsTieFighterFolderTextError)));
            }
        }

        //======================
        // XWingVsTieFighterFolderTextCanSelectNextPage
        //======================

        private bool _xwingVsTieFighterFolderTextCanSelectNextPage;
        /// <summary>
        /// True only while XWingVsTieFighterFolderText holds a path that passed its check.
        /// </summary>
        public bool XWingVsTieFighterFolderTextCanSelectNextPage
        {
            get
            {
                return _xwingVsTieFighterFolderTextCanSelectNextPage;
            }
            set
            {
                if (value == _xwingVsTieFighterFolderTextCanSelectNextPage)
                {
                    return;
                }

                _xwingVsTieFighterFolderTextCanSelectNextPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(XWingVsTieFighterFolderTextCanSelectNextPage)));
            }
        }

        #endregion
        #endregion
        #region Setup Gui Items

        /// <summary>
        /// Copies Package.json into the window's properties, then builds both dynamic panels.
        /// FolderText is still unset at this point, so the requirements panel only comes out
        /// cleared and blocked. Its real content appears once a valid destination is assigned.
        /// </summary>
        private void SetPackageProperties()
        {
            SetupPackage package = Helpers.ReadJsonFile<SetupPackage>(PackageConfigFilePath);

            this.ValidateXWingDirectory = package.ValidateXWingDirectory;
            this.ValidateTieFighterDirectory = package.ValidateTieFighterDirectory;
            this.ValidateXWingVsTieFighterDirectory = package.ValidateXWingVsTieFighterDirectory;
            this.RemoveTitlePage = package.RemoveTitlePage;
            this.RemoveLicensePage = package.RemoveLicensePage;
            this.RemoveInformationPage = package.RemoveInformationPage;
            this.PackageCompany = package.Company;
            this.PackageName = package.Name;
            this.PackageNameShort = package.NameShort;
            this.PackageTitle = package.Title;
            this.PackageTitleCompleted = package.TitleCompleted;
            this.PackageVersion = package.Version;
            this.PackageVersionDate = package.VersionDate;
            this.PackageGuiText = package.GuiText;
            this.SetupRequirements = package.Requirements;

            // Display setup requirements
            this.BuildPackageRequirementsPanel(this.SetupRequirements);

            // Display group settings
            this.BuildPackageGroupsPanel(package.Groups);

            // Hidden buttons are collapsed, but InitWizard still sets their IsChecked values, and
            // Wizard_Finish still reads both.
            this.createDesktopShortcutsButton.Visibility = package.ShowCreateDesktopShortcutsButton ? Visibility.Visible : Visibility.Collapsed;
            this.componentsLogButton.Visibility = package.ShowComponentsLogButton ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds the requirements page from scratch each time it is called. The page is disabled
        /// and the old boxes are removed first. Nothing is shown until the destination is valid.
        /// For example, with three requirements where only the second fails, three boxes appear,
        /// the second in red with its check box unticked, and the page stays blocked. An empty list
        /// leaves the page empty but allows Next.
        /// </summary>
        private void BuildPackageRequirementsPanel(List<SetupRequirement> requirements)
        {
            this.setupRequirementsPage.CanSelectNextPage = false;
            this.setupRequirementsPanel.Children.Clear();

            if (!this.FolderTextCanSelectNextPage)
            {
                return;
            }

            bool canSelectNextPage = true;

            // The loop does not stop at the first failure, so every requirement is displayed with
            // its own result.
            foreach (SetupRequirement requirement in requirements)
            {
                bool isValidFolder = requirement.IsValid(this.FolderText);

                if (!isValidFolder)
                {
                    canSelectNextPage = false;
                }

                var groupBox = new GroupBox();
                this.setupRequirementsPanel.Children.Add(groupBox);

                if (!isValidFolder)
                {
                    // The red foreground is inherited by the header and description, marking the
                    // failed requirement as a whole.
                    groupBox.Foreground = Brushes.Red;
                }

                if (!string.IsNullOrEmpty(requirement.Name))
                {
                    groupBox.Header = new Run() { Text = requirement.Name, FontWeight = FontWeights.Bold };
                }

                var dockPanel = new DockPanel();
                groupBox.Content = dockPanel;

                // The check box is disabled because it only reports the result of
                // requirement.IsValid and is not meant to be toggled.
                var checkbox = new CheckBox()
                {
                    Margin = new Thickness(10),
                    IsEnabled = false,
                    IsChecked = isValidFolder
                };
                // Docked right and added before the text, so the text block, as the last child of
                // the DockPanel, fills the remaining width.
                checkbox.SetValue(DockPanel.DockProperty, Dock.Right);
                dockPanel.Children.Add(checkbox);

                var textBlock = new TextBlock()
                {
                    Margin = new Thickness(10),
                    TextWrapping = TextWrapping.Wrap,
                    Text = requirement.Description
                };
                dockPanel.Children.Add(textBlock);
            }

            this.setupRequirementsPage.CanSelectNextPage = canSelectNextPage;
        }

        /// <summary>
        /// Appends one GroupBox per group and never clears the panel, so it is meant to run once.
        /// The group's VisibilityKey goes in the GroupBox Tag for SetPackageGroupsBinding. Each
        /// item's Key goes in its button's Tag, which Wizard_Finish reports.
        /// </summary>
        private void BuildPackageGroupsPanel(List<SetupGroup> groups)
        {
            foreach (SetupGroup group in groups)
            {
                var groupBox = new GroupBox() { Tag = group.VisibilityKey };
                this.packageGroupsPanel.Children.Add(groupBox);

                if (!string.IsNullOrEmpty(group.Name))
                {
                    groupBox.Header = new Run() { Text = group.Name, FontWeight = FontWeights.Bold };
                }

                var panel = new StackPanel();
                groupBox.Content = panel;

                foreach (SetupItem item in group.Items)
                {
                    var textBlock = new TextBlock()
                    {
                        Text = item.Name,
                        ToolTip = item.Description,
                        TextWrapping = TextWrapping.Wrap
                    };

                    // Fixed items are disabled buttons. Without this, their tooltips would not
                    // show.
                    ToolTipService.SetShowOnDisabled(textBlock, true);

                    if (group.IsSwitch)
                    {
                        // Radio buttons that share this StackPanel act as one exclusive set, which
                        // makes a switch group a single choice. Fixed entries are shown bold and
                        // disabled.
                        var radioButton = new RadioButton()
                        {
                            Tag = item.Key,
                            Content = textBlock,
                            ToolTip = item.Description,
                            IsEnabled = !item.IsFixed,
                            FontWeight = item.IsFixed ? FontWeights.Bold : FontWeights.Normal
                        };
                        ToolTipService.SetShowOnDisabled(radioButton, true);

                        panel.Children.Add(radioButton);
                        // Set after the button joins the panel, so checking it unchecks an earlier
                        // checked sibling. With several selected items in one switch group, the
                        // last one wins. Fixed radio items are never checked, so Wizard_Finish
                        // never reports them.
                        radioButton.IsChecked = !item.IsFixed ? item.IsSelected : false;
                    }
                    else
                    {
                        // Unlike fixed radio items, a fixed check box keeps IsSelected. A fixed,
                        // selected item is therefore checked, cannot be changed, and is always
                        // reported.
                        var checkBox = new CheckBox()
                        {
                            Tag = item.Key,
                            Content = textBlock,
                            ToolTip = item.Description,
                            IsChecked = item.IsSelected,
                            IsEnabled = !item.IsFixed
                        };
                        ToolTipService.SetShowOnDisabled(checkBox, true);

                        panel.Children.Add(checkBox);
                    }
                }
            }
        }

        /// <summary>
        /// Makes a group with a VisibilityKey depend on another item. Its Visibility is bound
        /// through CheckedVisibilityConverter to both that item's IsChecked and the Visibility of
        /// the item's own group, so dependencies can chain. A key matching no item leaves the group
        /// without a binding.
        /// </summary>
        private void SetPackageGroupsBinding()
        {
            foreach (GroupBox group in this.packageGroupsPanel.Children)
            {
                // The Tag holds the VisibilityKey stored by BuildPackageGroupsPanel. A group with
                // no key has a null Tag and is skipped.
                var key = (string)group.Tag;

                if (!string.IsNullOrEmpty(key))
                {
                    var item = this.GetItemBoxByTag(key);

                    if (item != null)
                    {
                        var itemGroup = this.GetItemBoxGroup(item);

                        var binding = new MultiBinding();
                        binding.Converter = CheckedVisibilityConverter.Default;
                        binding.Bindings.Add(new Binding() { Source = itemGroup, Path = new PropertyPath("Visibility") });
                        binding.Bindings.Add(new Binding() { Source = item, Path = new PropertyPath("IsChecked") });

                        group.SetBinding(VisibilityProperty, binding);
                    }
                }
            }
        }

        /// <summary>
        /// Searches all groups in panel order and returns the first button whose Tag equals the
        /// key, so with duplicate keys the earliest item wins. The foreach cast relies on the item
        /// panels holding only the radio buttons and check boxes added by BuildPackageGroupsPanel.
        /// </summary>
        private ToggleButton GetItemBoxByTag(string tag)
        {
            foreach (GroupBox group in this.packageGroupsPanel.Children)
            {
                var itemPanel = group.Content as StackPanel;

                if (itemPanel != null)
                {
                    foreach (ToggleButton toggleButton in itemPanel.Children)
                    {
                        if ((string)toggleButton.Tag == tag)
                        {
                            return toggleButton;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up two levels, from the button to its StackPanel and then to the GroupBox. It
        /// returns null for a button outside that layout.
        /// </summary>
        private GroupBox GetItemBoxGroup(ToggleButton itemBox)
        {
            var panel = itemBox.Parent as StackPanel;

            if (panel != null)
            {
                var group = panel.Parent as GroupBox;

                if (group != null)
                {
                    return group;
                }
            }

            return null;
        }

        #endregion
        #region Destination Folder Setup

        /// <summary>
        /// Find the default destination folder where XWA was installed.
        /// </summary>
        private void SetDefaultDestinationFolder()
        {
            // Reads the recorded destination folder. An empty result leaves FolderText unset, so
            // the destination page starts blocked and shows no error.
            string xwaFolder = XwaSettings.ReadDestinationFolder();

            if (string.IsNullOrEmpty(xwaFolder))
            {
                return;
            }

            // Goes through the setter, which runs the full validation and may fill the other
            // folders and the requirements page.
            this.FolderText = xwaFolder;
        }

        /// <summary>
        /// Find the default X-Wing folder from the XWA folder settings.
        /// </summary>
        private void SetDefaultXWingFolder()
        {
            // Does nothing when the package does not need an X-Wing folder, or when one is already
            // set, so a user's choice is never overwritten.
            if (!this.ValidateXWingDirectory)
            {
                return;
            }

            if (!string.IsNullOrEmpty(this.XWingFolderText))
            {
                return;
            }

            string xwaFolder = this.FolderText;

            if (string.IsNullOrEmpty(xwaFolder))
            {
                return;
            }

            // The X-Wing location is read from the settings of the chosen X-Wing Alliance folder,
            // which is why a destination is needed first.
            string xwingFolder = XwaSettings.ReadXWingDirectorySetting(xwaFolder);

            if (string.IsNullOrEmpty(xwingFolder))
            {
                return;
            }

            // A recorded path that fails the check is ignored rather than assigned. This keeps a
            // stale setting from showing a warning the user never caused.
            if (!XwaSettings.IsXWingDirectory(xwingFolder))
            {
                return;
            }

            this.XWingFolderText = xwingFolder;
        }

        /// <summary>
        /// Find the default TIE Fighter folder from the XWA folder settings.
        /// </summary>
        private void SetDefaultTieFighterFolder()
        {
            // Follows the same rules as SetDefaultXWingFolder, using the TIE Fighter setting
            // stored with the destination folder.
            if (!this.ValidateTieFighterDirectory)
            {
                return;
            }

            if (!string.IsNullOrEmpty(this.TieFighterFolderText))
            {
                return;
            }

            string xwaFolder = this.FolderText;

            if (string.IsNullOrEmpty(xwaFolder))
            {
                return;
            }

            string tieFighterFolder = XwaSettings.ReadTieFighterDirectorySetting(xwaFolder);

            if (string.IsNullOrEmpty(tieFighterFolder))
            {
                return;
            }

            if (!XwaSettings.IsTieFighterDirectory(tieFighterFolder))
            {
                return;
            }

            this.TieFighterFolderText = tieFighterFolder;
        }

        /// <summary>
        /// Find the default X-Wing vs TIE Fighter folder from the XWA folder settings.
        /// </summary>
        private void SetDefaultXWingVsTieFighterFolder()
        {
            // Follows the same rules as SetDefaultXWingFolder, using the X-Wing vs TIE Fighter
            // setting stored with the destination folder.
            if (!this.ValidateXWingVsTieFighterDirectory)
            {
                return;
            }

            if (!string.IsNullOrEmpty(this.XWingVsTieFighterFolderText))
            {
                return;
            }

            string xwaFolder = this.FolderText;

            if (string.IsNullOrEmpty(xwaFolder))
            {
                return;
            }

            string xwingVsTieFighterFolder = XwaSettings.ReadXWingVsTieFighterDirectorySetting(xwaFolder);

            if (string.IsNullOrEmpty(xwingVsTieFighterFolder))
            {
                return;
            }

            if (!XwaSettings.IsXWingVsTieFighterDirectory(xwingVsTieFighterFolder))
            {
                return;
            }

            this.XWingVsTieFighterFolderText = xwingVsTieFighterFolder;
        }

        /// <summary>
        /// Load the modern-header and modern-wizard images used by the pages.
        /// </summary>
        private void LoadModernWizardImageResource()
        {
            // Each block runs only when its image file exists. The brushes are frozen after the
            // image is set, so they cannot be changed again later.
            if (File.Exists(ModernWizardImageFilePath))
            {
                var iconModernWizardImage = this.Resources["modernwizardimage2"] as ImageBrush;
                var iconModernWizardImageSource = new BitmapImage(new Uri(ModernWizardImageFilePath, UriKind.Relative));
                iconModernWizardImage.ImageSource = iconModernWizardImageSource;
                iconModernWizardImage.ImageSource.Freeze();
                // The viewport is sized in the bitmap's pixel counts, while the canvases below are
                // sized in the image's device-independent Width and Height.
                iconModernWizardImage.Viewport = new Rect(0, 0, iconModernWizardImageSource.PixelWidth, iconModernWizardImageSource.PixelHeight);
                iconModernWizardImage.Freeze();
            }

            if (File.Exists(ModernHeaderImageFilePath))
            {
                var stackPanel = (this.Resources["modernwizardimage"] as VisualBrush).Visual as StackPanel;

                // The header canvas is taken to be the first child of the visual brush's
                // StackPanel, and the wizard canvas the second.
                var canvasHeader = stackPanel.Children[0] as Canvas;

                if (canvasHeader != null)
                {
                    var modernHeaderImageSource = new BitmapImage(new Uri(ModernHeaderImageFilePath, UriKind.Relative));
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
                var stackPanel = (this.Resources["modernwizardimage"] as VisualBrush).Visual as StackPanel;

                var canvasWizard = stackPanel.Children[1] as Canvas;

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

        /// <summary>
        /// Loads the RTF through the empty document's selection, so the file becomes the box's
        /// whole content. A missing file leaves the box unchanged.
        /// </summary>
        private void LoadLicense()
        {
            if (this.RemoveLicensePage)
            {
                return;
            }

            if (File.Exists(LicenseFilePath))
            {
                using (var stream = File.OpenRead(LicenseFilePath))
                {
                    this.licenseTextBox.Selection.Load(stream, DataFormats.Rtf);
                }
            }
        }

        /// <summary>
        /// Follows the same rules as LoadLicense, for the readme box and the information page.
        /// </summary>
        private void LoadReadme()
        {
            if (this.RemoveInformationPage)
            {
                return;
            }

            if (File.Exists(ReadmeFilePath))
            {
                using (var stream = File.OpenRead(ReadmeFilePath))
                {
                    this.readmeTextBox.Selection.Load(stream, DataFormats.Rtf);
                }
            }
        }

        #endregion
        #region Wizard

        /// <summary>
        /// The components log starts checked only when a destination folder can be read from the
        /// current directory. Pages are linked before InitWizardCurrentDirectory, which may relink
        /// the information page, and removal comes last, after all links are set.
        /// </summary>
        private void InitWizard()
        {
            this.componentsLogButton.IsChecked = XwaSettings.ReadDestinationFolderFromCurrentDirectory() != null;
            this.createDesktopShortcutsButton.IsChecked = false;
            this.InitWizardPages();
            this.InitWizardCurrentDirectory();
            this.InitWizardRemovePages();
        }

        /// <summary>
        /// Chains the optional pages between the destination and components pages in a fixed order.
        /// For example, with only ValidateXWingDirectory and a non-empty requirement list, the
        /// chain is destination, X-Wing folder, requirements, components, with the back links
        /// mirroring it. With none enabled, destination links straight to components.
        /// </summary>
        private void InitWizardPages()
        {
            var pages = new List<WizardPage>();

            if (this.ValidateXWingDirectory)
            {
                pages.Add(this.xwingFolderPage);
            }

            if (this.ValidateTieFighterDirectory)
            {
                pages.Add(this.tieFighterFolderPage);
            }

            if (this.ValidateXWingVsTieFighterDirectory)
            {
                pages.Add(this.xwingVsTieFighterFolderPage);
            }

            if (this.SetupRequirements.Count > 0)
            {
                pages.Add(this.setupRequirementsPage);
            }

            if (pages.Count == 0)
            {
                this.destinationFolderPage.NextPage = this.componentsPage;
                this.componentsPage.PreviousPage = this.destinationFolderPage;
                return;
            }

            this.destinationFolderPage.NextPage = pages[0];

            for (int i = 0; i < pages.Count; i++)
            {
                if (i == 0)
                {
                    pages[i].PreviousPage = this.destinationFolderPage;
                }
                else
                {
                    pages[i].PreviousPage = pages[i - 1];
                }

                if (i == pages.Count - 1)
                {
                    pages[i].NextPage = this.componentsPage;
                }
                else
                {
                    pages[i].NextPage = pages[i + 1];
                }
            }

            this.componentsPage.PreviousPage = pages[pages.Count - 1];
        }

        private void InitWizardCurrentDirectory()
        {
            // The current directory is used only when it passes every check that applies. Any
            // failure returns early and leaves the normal page chain untouched.
            string folderText = XwaSettings.ReadDestinationFolderFromCurrentDirectory();

            if (string.IsNullOrEmpty(folderText))
            {
                return;
            }

            // These checks use the game paths recorded in that folder, not the folder text
            // properties, which may not have been filled yet.
            if (this.ValidateXWingDirectory && !XwaSettings.DoesXWADirectoryReferenceValidXWingDirectory(folderText))
            {
                return;
            }

            if (this.ValidateTieFighterDirectory && !XwaSettings.DoesXWADirectoryReferenceValidTieFighterDirectory(folderText))
            {
                return;
            }

            if (this.ValidateXWingVsTieFighterDirectory && !XwaSettings.DoesXWADirectoryReferenceValidXWingVsTieFighterDirectory(folderText))
            {
                return;
            }

            if (this.SetupRequirements.Count > 0)
            {
                bool isValidFolder = true;

                // Every requirement is tested without stopping early. A single failure keeps the
                // normal page flow.
                foreach (SetupRequirement requirement in this.SetupRequirements)
                {
                    if (!requirement.IsValid(folderText))
                    {
                        isValidFolder = false;
                    }
                }

                if (!isValidFolder)
                {
                    return;
                }
            }

            // The folder the setup runs from already passes every folder check and requirement, so
            // it becomes the destination folder, the folder pages are bypassed and the information
            // page leads straight to the components page.
            this.FolderText = folderText;
            this.informationPage.NextPage = this.componentsPage;
            this.componentsPage.PreviousPage = this.informationPage;

            // Accepting the license here is needed because the wizard jumps past the license page
            // straight to components.
            if (SkipReadmePage)
            {
                this.licenseAcceptButton.IsChecked = true;
                this.wizard.CurrentPage = this.componentsPage;
            }
        }

        /// <summary>
        /// Runs after linking, so the links set earlier are in place when WizardHelpers.RemovePage
        /// removes a page.
        /// </summary>
        private void InitWizardRemovePages()
        {
            if (this.RemoveTitlePage)
            {
                WizardHelpers.RemovePage(this.wizard, this.titlePage);
            }

            if (this.RemoveLicensePage)
            {
                WizardHelpers.RemovePage(this.wizard, this.licensePage);
            }

            if (this.RemoveInformationPage)
            {
                WizardHelpers.RemovePage(this.wizard, this.informationPage);
            }
        }
        /// <summary>
        /// Collects checked items only from groups that are Visible, so items in groups collapsed
        /// by their visibility binding are left out even if checked. For example, the checked item
        /// "Cockpits" in the group "Textures" is recorded as its key with the name "Textures -
        /// Cockpits".
        /// </summary>
        private void Wizard_Finish(object sender, CancelRoutedEventArgs e)
        {
            var selectedPackageItems = new List<Tuple<string, string>>();

            foreach (GroupBox group in this.packageGroupsPanel.Children)
            {
                if (group.Visibility == Visibility.Visible)
                {
                    string groupName = string.Empty;
                    var groupHeader = group.Header as Run;

                    if (groupHeader != null)
                    {
                        groupName = groupHeader.Text;
                    }

                    var panel = group.Content as StackPanel;

                    if (panel != null)
                    {
                        // The cast holds because BuildPackageGroupsPanel adds only radio buttons
                        // and check boxes to these panels.
                        foreach (ToggleButton toggleButton in panel.Children)
                        {
                            if (toggleButton.IsChecked == true)
                            {
                                var key = (string)toggleButton.Tag;
                                // The content is the TextBlock built for the item, so the name
                                // comes from SetupItem.Name.
                                var name = ((TextBlock)toggleButton.Content).Text;

                                if (!string.IsNullOrEmpty(groupName))
                                {
                                    name = groupName + " - " + name;
                                }

                                selectedPackageItems.Add(Tuple.Create(key, name));
                            }
                        }
                    }
                }
            }

            // The folder texts are copied as they stand. A folder whose page was never part of the
            // chain stays null.
            this.SelectedInstallPath = this.FolderText;
            this.XWingInstallPath = this.XWingFolderText;
            this.TieFighterInstallPath = this.TieFighterFolderText;
            this.XWingVsTieFighterInstallPath = this.XWingVsTieFighterFolderText;
            this.SelectedPackageItems = selectedPackageItems;
            this.LogSelectedComponents = (bool)this.componentsLogButton.IsChecked;
            this.CreateDesktopShortcuts = (bool)this.createDesktopShortcutsButton.IsChecked;
            // Set last, so a caller that sees true also sees every result property already filled.
            this.IsSelectedResultSet = true;
        }
        #endregion
        #region Button Clicks

        /// <summary>
        /// Opens the dialog at the current destination when that folder exists. A cancelled dialog
        /// changes nothing.
        /// </summary>
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            string selectedPath = this.FolderText;

            var dialog = new FolderBrowserForWPF.Dialog();
            dialog.Title = "Select the folder to " + this.PackageGuiText.InstallTextLower + " the " + this.PackageName + " in:";

            if (Directory.Exists(selectedPath))
            {
                dialog.FileName = selectedPath;
            }

            bool? isSelected = dialog.ShowDialog();

            if (isSelected != true)
            {
                return;
            }

            // Assigning runs the setter's validation, so FolderTextError is up to date by the next
            // line.
            this.FolderText = dialog.FileName;

            if (!string.IsNullOrEmpty(this.FolderTextError))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(this, this.FolderTextError, this.Title);

                // Restoring the previous value runs validation again. If no folder was set before,
                // the destination becomes empty again.
                this.FolderText = selectedPath;
                return;
            }
        }

        /// <summary>
        /// Follows the same choose, validate and roll-back steps as OpenButton_Click, for the
        /// X-Wing folder.
        /// </summary>
        private void XWingOpenButton_Click(object sender, RoutedEventArgs e)
        {
            string selectedPath = this.XWingFolderText;

            var dialog = new FolderBrowserForWPF.Dialog();
            dialog.Title = "Select the folder in which X-Wing is " + this.PackageGuiText.InstalledTextLower + ":";

            if (Directory.Exists(selectedPath))
            {
                dialog.FileName = selectedPath;
            }

            bool? isSelected = dialog.ShowDialog();

            if (isSelected != true)
            {
                return;
            }

            this.XWingFolderText = dialog.FileName;

            if (!string.IsNullOrEmpty(this.XWingFolderTextError))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(this, this.XWingFolderTextError, this.Title);

                this.XWingFolderText = selectedPath;
                return;
            }
        }

        /// <summary>
        /// Follows the same choose, validate and roll-back steps as OpenButton_Click, for the TIE
        /// Fighter folder.
        /// </summary>
        private void TieFighterOpenButton_Click(object sender, RoutedEventArgs e)
        {
            string selectedPath = this.TieFighterFolderText;

            var dialog = new FolderBrowserForWPF.Dialog();
            dialog.Title = "Select the folder in which TIE Fighter is " + this.PackageGuiText.InstalledTextLower + ":";

            if (Directory.Exists(selectedPath))
            {
                dialog.FileName = selectedPath;
            }

            bool? isSelected = dialog.ShowDialog();

            if (isSelected != true)
            {
                return;
            }

            this.TieFighterFolderText = dialog.FileName;

            if (!string.IsNullOrEmpty(this.TieFighterFolderTextError))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(this, this.TieFighterFolderTextError, this.Title);

                this.TieFighterFolderText = selectedPath;
                return;
            }
        }

        /// <summary>
        /// Follows the same choose, validate and roll-back steps as OpenButton_Click, for the
        /// X-Wing vs TIE Fighter folder.
        /// </summary>
        private void XWingVsTieFighterOpenButton_Click(object sender, RoutedEventArgs e)
        {
            string selectedPath = this.XWingVsTieFighterFolderText;

            var dialog = new FolderBrowserForWPF.Dialog();
            dialog.Title = "Select the folder in which X-Wing vs TIE Fighter is " + this.PackageGuiText.InstalledTextLower + ":";

            if (Directory.Exists(selectedPath))
            {
                dialog.FileName = selectedPath;
            }

            bool? isSelected = dialog.ShowDialog();

            if (isSelected != true)
            {
                return;
            }

            this.XWingVsTieFighterFolderText = dialog.FileName;

            if (!string.IsNullOrEmpty(this.XWingVsTieFighterFolderTextError))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(this, this.XWingVsTieFighterFolderTextError, this.Title);

                this.XWingVsTieFighterFolderText = selectedPath;
                return;
            }
        }

        /// <summary>
        /// Runs only when the box becomes visible. Focus and a caret at the document start let the
        /// license or readme be read from the top and scrolled with the keyboard.
        /// </summary>
        private void RichTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var richTextBox = (System.Windows.Controls.RichTextBox)sender;
                richTextBox.Focus();
                Keyboard.Focus(richTextBox);
                richTextBox.CaretPosition = richTextBox.CaretPosition.DocumentStart;
            }
        }

        /// <summary>
        /// Passes the clicked link's URI to Process.Start, so it opens outside the installer with
        /// the system's handler for that kind of link.
        /// </summary>
        private void RichTextBox_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

        #endregion
    }
}
