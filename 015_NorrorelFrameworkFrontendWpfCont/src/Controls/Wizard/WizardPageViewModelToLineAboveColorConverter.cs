/*
 * Picks the brush for the line above a wizard page: transparent when there is no previous page,
 * otherwise the disabled or highlight brush given at construction, chosen by whether the previous
 * step is accessible.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Wizard
{
    public class WizardPageViewModelToLineAboveColorConverter : IMultiValueConverter
    {
        private readonly IWizardContext _wizardContext;
        private readonly SolidColorBrush _highlightBrush;
        private readonly SolidColorBrush _disabledBrush;

        public WizardPageViewModelToLineAboveColorConverter(IWizardContext wizardContext,
            SolidColorBrush highlightBrush, SolidColorBrush disabledBrush)
        {
            _wizardContext = wizardContext;
            _highlightBrush = highlightBrush;
            _disabledBrush = disabledBrush;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only values[0] is read, and it must be an IWizardPageViewModel or the cast throws.
            IWizardPageViewModel viewModel = (IWizardPageViewModel)values[0];
            if (!viewModel.HasPrevious)
            {
                // Creates a new transparent brush on each call instead of reusing one.
                return NorrorelColor.Transparent.ToSolidColorBrush();
            }

            // PageIndex indexes the context's Pages list, so it must be a valid position in that
            // list.
            if (!_wizardContext.Pages[viewModel.PageIndex].ProgressStep.IsPreviousStepAccessible)
            {
                return _disabledBrush;
            }

            return _highlightBrush;
        }

        /// <summary>
        /// One-way only; converting back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
