// Stand-in for the Extended.Wpf.Toolkit package: a wizard that holds its pages in XAML order,
// shows the current page under its title and description, and moves between pages with Back,
// Next, Finish and Cancel buttons.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.Core;

namespace Xceed.Wpf.Toolkit
{
    public class Wizard : ItemsControl
    {
        private readonly DockPanel _root = new DockPanel();
        private readonly Border _exteriorPanel = new Border() { Width = 164 };
        private readonly Border _header = new Border() { Padding = new Thickness(10), BorderBrush = Brushes.Gray };
        private readonly TextBlock _titleText = new TextBlock() { FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock _descriptionText = new TextBlock() { TextWrapping = TextWrapping.Wrap };
        private readonly ContentPresenter _pagePresenter = new ContentPresenter() { Margin = new Thickness(10) };
        private readonly Button _backButton = CreateButton("< Back");
        private readonly Button _nextButton = CreateButton("Next >");
        private readonly Button _finishButton = CreateButton("Finish");
        private readonly Button _cancelButton = CreateButton("Cancel");
        private WizardPage _currentPage;

        public Wizard()
        {
            // The control draws its own tree instead of a template; the pages stay its logical
            // children through Items, so they take its DataContext and name scope.
            Template = null;

            var buttonBar = new Border()
            {
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(0, 1, 0, 0),
                Child = new StackPanel()
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(5),
                    Children = { _backButton, _nextButton, _finishButton, _cancelButton }
                }
            };

            _header.Child = new StackPanel() { Children = { _titleText, _descriptionText } };

            DockPanel.SetDock(buttonBar, Dock.Bottom);
            DockPanel.SetDock(_exteriorPanel, Dock.Left);
            DockPanel.SetDock(_header, Dock.Top);
            _root.Children.Add(buttonBar);
            _root.Children.Add(_exteriorPanel);
            _root.Children.Add(_header);
            _root.Children.Add(_pagePresenter);
            AddVisualChild(_root);

            _backButton.Click += (sender, e) => CurrentPage = GetPreviousPage();
            _nextButton.Click += (sender, e) => CurrentPage = GetNextPage();
            _finishButton.Click += FinishButton_Click;
            _cancelButton.Click += CancelButton_Click;
        }

        public event CancelRoutedEventHandler Finish;

        public event RoutedEventHandler Cancel;

        public bool FinishButtonClosesWindow { get; set; }

        public object CancelButtonContent
        {
            get { return _cancelButton.Content; }
            set { _cancelButton.Content = value; }
        }

        /// <summary>
        /// The page shown; it starts at the first page.
        /// </summary>
        public WizardPage CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                if (_currentPage != null)
                {
                    _currentPage.Changed -= CurrentPage_Changed;
                }

                _currentPage = value;
                _pagePresenter.Content = value;

                if (_currentPage != null)
                {
                    _currentPage.Changed += CurrentPage_Changed;
                }

                UpdatePage();
            }
        }

        private static Button CreateButton(string content)
        {
            return new Button() { Content = content, MinWidth = 75, Margin = new Thickness(5, 0, 0, 0), Padding = new Thickness(10, 2, 10, 2) };
        }

        private WizardPage GetPageAt(int index)
        {
            return index >= 0 && index < Items.Count ? Items[index] as WizardPage : null;
        }

        private WizardPage GetNextPage()
        {
            return _currentPage.NextPage ?? GetPageAt(Items.IndexOf(_currentPage) + 1);
        }

        private WizardPage GetPreviousPage()
        {
            return _currentPage.PreviousPage ?? GetPageAt(Items.IndexOf(_currentPage) - 1);
        }

        private void CurrentPage_Changed(object sender, EventArgs e)
        {
            UpdatePage();
        }

        private void UpdatePage()
        {
            WizardPage page = _currentPage;

            if (page == null)
            {
                return;
            }

            bool isExterior = page.PageType == WizardPageType.Exterior;
            _exteriorPanel.Visibility = isExterior ? Visibility.Visible : Visibility.Collapsed;
            _exteriorPanel.Background = page.ExteriorPanelBackground;
            _header.BorderThickness = new Thickness(0, 0, 0, isExterior ? 0 : 1);
            _titleText.Text = page.Title;
            _descriptionText.Text = page.Description;

            _backButton.IsEnabled = page.CanSelectPreviousPage && GetPreviousPage() != null;
            _nextButton.IsEnabled = page.CanSelectNextPage && GetNextPage() != null;
            _finishButton.IsEnabled = page.CanFinish;
            _cancelButton.Visibility = page.CancelButtonVisibility == WizardPageButtonVisibility.Hidden ? Visibility.Hidden : Visibility.Visible;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            if (_currentPage == null)
            {
                CurrentPage = GetPageAt(0);
            }
            else
            {
                UpdatePage();
            }
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            var args = new CancelRoutedEventArgs();
            Finish?.Invoke(this, args);

            if (!args.Cancel && FinishButtonClosesWindow)
            {
                Window.GetWindow(this)?.Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Cancel?.Invoke(this, new RoutedEventArgs());

            // The window's own Closing handler may refuse.
            Window.GetWindow(this)?.Close();
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _root;

        protected override Size MeasureOverride(Size constraint)
        {
            _root.Measure(constraint);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
