// Stand-in for the Extended.Wpf.Toolkit package: one page of a Wizard. The wizard draws the
// page's title, description and buttons, and follows these properties while the page is shown.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public enum WizardPageType
    {
        Exterior,
        Interior
    }

    public enum WizardPageButtonVisibility
    {
        Visible,
        Hidden
    }

    public class WizardPage : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = Register(nameof(Title), (string)null);
        public static readonly DependencyProperty DescriptionProperty = Register(nameof(Description), (string)null);
        public static readonly DependencyProperty PageTypeProperty = Register(nameof(PageType), WizardPageType.Interior);
        public static readonly DependencyProperty ExteriorPanelBackgroundProperty = Register(nameof(ExteriorPanelBackground), (Brush)null);
        public static readonly DependencyProperty CanSelectNextPageProperty = Register(nameof(CanSelectNextPage), true);
        public static readonly DependencyProperty CanSelectPreviousPageProperty = Register(nameof(CanSelectPreviousPage), true);
        public static readonly DependencyProperty CanFinishProperty = Register(nameof(CanFinish), false);
        public static readonly DependencyProperty NextPageProperty = Register(nameof(NextPage), (WizardPage)null);
        public static readonly DependencyProperty PreviousPageProperty = Register(nameof(PreviousPage), (WizardPage)null);
        public static readonly DependencyProperty CancelButtonVisibilityProperty = Register(nameof(CancelButtonVisibility), WizardPageButtonVisibility.Visible);

        /// <summary>
        /// Raised when any of the page's own properties changes; the wizard listens to the page it
        /// shows.
        /// </summary>
        internal event EventHandler Changed;

        private static DependencyProperty Register<T>(string name, T defaultValue)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(WizardPage),
                new PropertyMetadata(defaultValue, (d, e) => ((WizardPage)d).Changed?.Invoke(d, EventArgs.Empty)));
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public WizardPageType PageType
        {
            get { return (WizardPageType)GetValue(PageTypeProperty); }
            set { SetValue(PageTypeProperty, value); }
        }

        public Brush ExteriorPanelBackground
        {
            get { return (Brush)GetValue(ExteriorPanelBackgroundProperty); }
            set { SetValue(ExteriorPanelBackgroundProperty, value); }
        }

        public bool CanSelectNextPage
        {
            get { return (bool)GetValue(CanSelectNextPageProperty); }
            set { SetValue(CanSelectNextPageProperty, value); }
        }

        public bool CanSelectPreviousPage
        {
            get { return (bool)GetValue(CanSelectPreviousPageProperty); }
            set { SetValue(CanSelectPreviousPageProperty, value); }
        }

        public bool CanFinish
        {
            get { return (bool)GetValue(CanFinishProperty); }
            set { SetValue(CanFinishProperty, value); }
        }

        /// <summary>
        /// The page that Next goes to; when null, the page after this one in the wizard.
        /// </summary>
        public WizardPage NextPage
        {
            get { return (WizardPage)GetValue(NextPageProperty); }
            set { SetValue(NextPageProperty, value); }
        }

        /// <summary>
        /// The page that Back goes to; when null, the page before this one in the wizard.
        /// </summary>
        public WizardPage PreviousPage
        {
            get { return (WizardPage)GetValue(PreviousPageProperty); }
            set { SetValue(PreviousPageProperty, value); }
        }

        public WizardPageButtonVisibility CancelButtonVisibility
        {
            get { return (WizardPageButtonVisibility)GetValue(CancelButtonVisibilityProperty); }
            set { SetValue(CancelButtonVisibilityProperty, value); }
        }
    }
}
