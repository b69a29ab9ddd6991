/*
 * Value converter that maps a wizard step's state to one of three control templates supplied at
 * construction: unaccessible, accessible or fulfilled. Any input that is not a WizardStepState,
 * including null, gives null. A state outside those three throws. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Norrorel.Framework.Frontend.Classes.Wizard;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Wizard
{
    public class WizardProgressStepToTemplateConverter : IValueConverter
    {
        private readonly ControlTemplate _unaccessibleItemTemplate;
        private readonly ControlTemplate _accessibleItemTemplate;
        private readonly ControlTemplate _fulfilledItemTemplate;

        public WizardProgressStepToTemplateConverter(
            ControlTemplate unaccessibleItemTemplate,
            ControlTemplate accessibleItemTemplate,
            ControlTemplate fulfilledItemTemplate)
        {
            // Null templates are rejected here, so Convert never returns null for one of the three
            // known states.
            _unaccessibleItemTemplate = unaccessibleItemTemplate ?? throw new ArgumentNullException(nameof(unaccessibleItemTemplate));
            _accessibleItemTemplate = accessibleItemTemplate ?? throw new ArgumentNullException(nameof(accessibleItemTemplate));
            _fulfilledItemTemplate = fulfilledItemTemplate ?? throw new ArgumentNullException(nameof(fulfilledItemTemplate));
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ControlTemplate template = null;
            // A value of any other type, or null, skips the switch and returns null.
            if (value is WizardStepState)
            {
                WizardStepState status = (WizardStepState)value;
                switch (status)
                {
                    case WizardStepState.Unaccessible:
                        template = _unaccessibleItemTemplate;
                        break;
                    case WizardStepState.Accessible:
                        template = _accessibleItemTemplate;
                        break;
                    case WizardStepState.Fulfilled:
                        template = _fulfilledItemTemplate;
                        break;
                    // An enum value without a case throws, so any new WizardStepState member needs
                    // its own case here.
                    default:
                        throw new NotImplementedException(nameof(WizardStepState) + " " + status);
                }
            }
            return template;
        }

        /// <summary>
        /// One-way only; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
