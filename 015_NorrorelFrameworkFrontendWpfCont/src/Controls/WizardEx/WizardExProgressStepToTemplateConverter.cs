/*
 * Converts a WizardExStepState into one of three control templates supplied through the
 * constructor: unaccessible, accessible or fulfilled. Every template is required, and a null
 * argument throws ArgumentNullException. Values that are not a WizardExStepState, null included,
 * produce null. A state value outside the three known cases throws NotImplementedException.
 * ConvertBack also throws, so the converter supports only one-way bindings.
 */
using Norrorel.Framework.Frontend.Classes.WizardEx;
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.WizardEx
{
    public class WizardExProgressStepToTemplateConverter : IValueConverter
    {
        private readonly ControlTemplate _unaccessibleItemTemplate;
        private readonly ControlTemplate _accessibleItemTemplate;
        private readonly ControlTemplate _fulfilledItemTemplate;

        public WizardExProgressStepToTemplateConverter(ControlTemplate unaccessibleItemTemplate,
            ControlTemplate accessibleItemTemplate,
            ControlTemplate fulfilledItemTemplate)
        {
            _unaccessibleItemTemplate = unaccessibleItemTemplate ?? throw new ArgumentNullException("unaccessibleItemTemplate");
            _accessibleItemTemplate = accessibleItemTemplate ?? throw new ArgumentNullException("accessibleItemTemplate");
            _fulfilledItemTemplate = fulfilledItemTemplate ?? throw new ArgumentNullException("fulfilledItemTemplate");
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ControlTemplate result = null;
            // A null or non-state value skips the switch and returns null, so the target template
            // stays unset.
            if (value is WizardExStepState)
            {
                WizardExStepState wizardExStepState = (WizardExStepState)value;
                switch (wizardExStepState)
                {
                    case WizardExStepState.Unaccessible:
                        result = _unaccessibleItemTemplate;
                        break;
                    case WizardExStepState.Accessible:
                        result = _accessibleItemTemplate;
                        break;
                    case WizardExStepState.Fulfilled:
                        result = _fulfilledItemTemplate;
                        break;
                    default:
                        // Reached only by an enum value other than the three handled states, such
                        // as a number cast to WizardExStepState.
                        throw new NotImplementedException($"{nameof(WizardExStepState)} {wizardExStepState}");
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
