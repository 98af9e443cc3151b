using System.Collections.Generic;
using System.Linq;
using Xceed.Wpf.Toolkit;

namespace XwaInstallerLib
{
    static class WizardHelpers
    {
        /// <summary>
        /// Takes the page out of the wizard and keeps the chain whole: the pages that led on or
        /// back to it are led to where it led.
        /// </summary>
        public static void RemovePage(Wizard wizard, WizardPage page)
        {
            var pages = wizard.Items.OfType<WizardPage>().ToList();
            WizardPage nextPage = GetNextPage(pages, page);
            WizardPage previousPage = GetPreviousPage(pages, page);

            foreach (WizardPage item in pages.Where(t => t != page))
            {
                if (GetNextPage(pages, item) == page)
                {
                    item.NextPage = nextPage;
                }

                if (GetPreviousPage(pages, item) == page)
                {
                    item.PreviousPage = previousPage;
                }
            }

            if (wizard.CurrentPage == page)
            {
                wizard.CurrentPage = nextPage;
            }

            wizard.Items.Remove(page);
        }

        /// <summary>
        /// A page's way on is its NextPage, or else the page after it.
        /// </summary>
        private static WizardPage GetNextPage(List<WizardPage> pages, WizardPage page)
        {
            return page.NextPage ?? pages.ElementAtOrDefault(pages.IndexOf(page) + 1);
        }

        /// <summary>
        /// A page's way back is its PreviousPage, or else the page before it.
        /// </summary>
        private static WizardPage GetPreviousPage(List<WizardPage> pages, WizardPage page)
        {
            return page.PreviousPage ?? pages.ElementAtOrDefault(pages.IndexOf(page) - 1);
        }
    }
}
