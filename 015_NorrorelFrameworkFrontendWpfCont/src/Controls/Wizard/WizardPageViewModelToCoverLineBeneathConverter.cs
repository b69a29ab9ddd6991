/*
 * Multi-value converter that decides whether the line beneath a wizard page is shown. It uses the
 * wizard context passed in at construction to get the page count.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Norrorel.Framework.Frontend.Classes.Wizard;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Wizard
{
    public class WizardPageViewModelToCoverLineBeneathConverter : IMultiValueConverter
    {
        private readonly IWizardContext _wizardContext;

        public WizardPageViewModelToCoverLineBeneathConverter(IWizardContext wizardContext)
        {
            _wizardContext = wizardContext;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only values[0] is read, and it must be an IWizardPage or the cast throws.
            IWizardPage wizardPage = (IWizardPage)values[0];

            Visibility visibility = Visibility.Collapsed;
            // Visible only if the page is not the last one and its step is either not required or
            // its view model is a finisher; with 4 pages, index 3 always stays Collapsed.
            if (wizardPage.PageIndex < _wizardContext.Pages.Count - 1)
            {
                if (!wizardPage.ProgressStep.IsRequired || wizardPage.ViewModel.IsFinisher)
                {
                    visibility = Visibility.Visible;
                }
            }

            return visibility;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
