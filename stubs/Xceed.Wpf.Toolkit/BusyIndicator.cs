// Stand-in for the Extended.Wpf.Toolkit package: a content control that, while busy, disables
// its content and covers it with a panel showing BusyContent.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        private readonly Grid _root = new Grid();
        private readonly ContentPresenter _contentPresenter = new ContentPresenter();
        private readonly ContentPresenter _busyContentPresenter = new ContentPresenter();
        private readonly Border _busyPanel;

        public BusyIndicator()
        {
            // The control draws its own tree instead of a template.
            Template = null;

            _busyPanel = new Border()
            {
                Background = new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF)),
                Visibility = Visibility.Collapsed,
                Child = new Border()
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Background = Brushes.White,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(15),
                    Child = new StackPanel()
                    {
                        Children =
                        {
                            _busyContentPresenter,
                            new ProgressBar() { IsIndeterminate = true, Height = 15, Margin = new Thickness(0, 10, 0, 0) }
                        }
                    }
                }
            };

            _root.Children.Add(_contentPresenter);
            _root.Children.Add(_busyPanel);
            AddVisualChild(_root);
        }

        public bool IsBusy
        {
            get
            {
                return _busyPanel.Visibility == Visibility.Visible;
            }
            set
            {
                _busyPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                _contentPresenter.IsEnabled = !value;
            }
        }

        public object BusyContent
        {
            get { return _busyContentPresenter.Content; }
            set { _busyContentPresenter.Content = value; }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            _contentPresenter.Content = newContent;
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
