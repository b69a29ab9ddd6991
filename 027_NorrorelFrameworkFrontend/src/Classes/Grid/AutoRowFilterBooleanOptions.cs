/*
 * Supplies the two-entry true/false option list for a boolean row filter, and a grid context that
 * shows it as a lookup. Each entry pairs a bool with a translated checked or unchecked label. The
 * grid context shows that label in one star-width column and returns the bool as the lookup value.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public class AutoRowFilterBooleanSelectionValue : PropertyChangedBase
    {
        private bool _value;

        public AutoRowFilterBooleanSelectionValue(bool value)
        {
            Value = value;
            // The label is fixed here from the initial value, so a later change to Value does not
            // update it.
            DisplayValue = value ? NorrorelTranslateToken.UILabel_Checked! : NorrorelTranslateToken.UILabel_UnChecked;
        }

        public bool Value
        {
            get => _value;
            set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public string? DisplayValue { get; }
    }

    public class AutoRowFilterBooleanOptions : List<AutoRowFilterBooleanSelectionValue>
    {
        public AutoRowFilterBooleanOptions()
        {
            Clear();

            // The order is fixed: the checked entry comes first and the unchecked entry second.
            Add(new AutoRowFilterBooleanSelectionValue(true));
            Add(new AutoRowFilterBooleanSelectionValue(false));
        }

        public static INorrorelGridContext CreateOptionsGridContext()
        {
            var result = new NorrorelGridContext<AutoRowFilterBooleanSelectionValue>();
            result.
                AddFieldLabel(NorrorelTranslateToken.Value, x => x.DisplayValue).
                WithWidthInStars(1);

            result.Items = new AutoRowFilterBooleanOptions();

            // The lookup displays the label text but yields the bool Value, so a selection maps
            // back to true or false.
            result.LookupDisplayMember = nameof(AutoRowFilterBooleanSelectionValue.DisplayValue);
            result.LookupValueMember = nameof(AutoRowFilterBooleanSelectionValue.Value);
            result.ApplyDefaultsForLookUp(true); //must be done on all gridContexts

            return result;
        }
    }
}
