/*
 * Builds a replace dialog for an enumerated column whose choices depend on which rows are
 * targeted. The caller supplies one value list for all rows and one for the selected rows, and
 * ListValues returns whichever matches the current NorrorelReplaceRowSelection. OnInitialized adds
 * a required-value rule unless null is allowed, and it preselects the first entry of the current
 * list. BuildFormContext lays out the action picker plus old- and new-value combos that read
 * ListValues through a delegate. ReplaceRowSelectionChanged signals the list switch and clears a
 * new value that the newly active list lacks.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Validation;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.Replace
{
    /// <summary>
    /// Generic over the enum type so one dialog serves any enumerated column; TEnum must derive
    /// from NorrorelEnum for DisplayValue.
    /// </summary>
    [Norrorel.Framework.Frontend.Attributes.UseViewFrom(typeof(BestmixReplaceDialogBaseViewModel<>))]
    public class ReplaceCompositionTypeDialogViewModel<TEnum> : BestmixReplaceDialogBaseViewModel<ReplaceInputFields> where TEnum : NorrorelEnum
    {
        private List<TEnum> _allRowListValues;
        private List<TEnum> _selectedRowListValues;
        /// <summary>
        /// _allowNull drives both the validation rule and the new-value combo, deciding whether
        /// that combo is required, whether it accepts null and whether it preselects its first
        /// entry.
        /// </summary>
        private readonly bool _allowNull;

        /// <summary>
        /// The all-rows or selected-rows choice is enabled in the base through
        /// showAllOrSelectedRowsOption, together with selectedRowCount. IsAllRowsEnabled is
        /// assigned only after the base constructor has run.
        /// </summary>
        public ReplaceCompositionTypeDialogViewModel(
            NorrorelTranslateToken columnDisplayToken,
            Func<ReplaceInputFields, Task> replaceMethod,
            List<TEnum> allRowsListValues,
            List<TEnum> selectedRowsListValues,
            bool allowNull = false,
            int selectedRowCount = 0,
            bool isAllRowsEnabled = true) : base(columnDisplayToken,
               NorrorelReplaceDialogOption.GetReplaceWith(),
               ReplaceInputType.Composition,
               replaceMethod,
               new Validator<ReplaceInputFields>(null),
               showAllOrSelectedRowsOption: true,
               selectedRowCount: selectedRowCount)
        {
            _allRowListValues = allRowsListValues;
            _selectedRowListValues = selectedRowsListValues;
            _allowNull = allowNull;
            IsAllRowsEnabled = isAllRowsEnabled;
        }

        public List<TEnum> ListValues
        {
            get
            {
                // Any selection other than AllRows falls through to the selected-rows list. Either
                // list may be null, and the callers below guard against that with a null test or
                // ?.
                if (NorrorelReplaceRowSelection == NorrorelReplaceRowSelection.AllRows)
                    return _allRowListValues;
                else
                    return _selectedRowListValues;
            }
        }

        public async override Task OnInitialized()
        {
            await base.OnInitialized();
            // NewValue is required here unless _allowNull is set; otherwise a null choice fails
            // validation.
            _validator.AddRule(x => x.NewValue, x => _allowNull || x.NewValue != null, new (NorrorelTranslateToken.RequiredValue));
            // ListValues is read once, after base initialization, so the list for the row
            // selection at that moment supplies the default. An empty list makes FirstOrDefault
            // return null, which the rule above rejects unless _allowNull is set.
            var compositionListValues = ListValues;
            if (compositionListValues != null)
            {
                InputFields.NewValue = compositionListValues.FirstOrDefault();
            }
        }

        public async override Task<NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>>> BuildFormContext()
        {

            NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>> norrorelFormContext = new(this)
            {
                BoundParentPath = nameof(InputFields),
                NoValidationRequired = false
            };

            var replaceOptionsGridContext = GridContextBuilder.CreateComboBoxContext(_replaceOptions, selectedItemChanged: null, displaymember: x => x.DisplayToken.TokenTranslatedValue, valuemember: x => x.Name);



            norrorelFormContext.AddFieldLookupedit(NorrorelTranslateToken.Field_Action, x => x.InputFields.SelectedReplaceOptionName, replaceOptionsGridContext, DisplayWidth.Normal, true, OnReplaceOptionChanged)
                .WithHideClear(true)
                .WithIsOneWayBinding(false)
                .WithAllowNullInput(false);

            // The list is handed over as a delegate, not as a fixed list, so each read yields the
            // list for the current row selection. The value member is the enum instance itself, so
            // OldValue and NewValue hold TEnum objects.
            INorrorelGridContext compositionValueContext = GridContextBuilder.CreateComboBoxContext<TEnum>(() => ListValues, selectedItemChanged: null, displaymember: x => x.DisplayValue, valuemember: x => x);
            compositionValueContext.AlternateRowColor = NorrorelColor.Grid_AlternateRow;
            // The old-value and new-value combos share this one grid context, so both offer the
            // same list.
            norrorelFormContext.AddFieldLookupedit(NorrorelTranslateToken.Field_OldValue, x => x.InputFields.OldValue, (INorrorelGridContext)compositionValueContext, DisplayWidth.Normal)
                .WithHideClear(true)
                .WithIsOneWayBinding(false)
                .WithAllowNullInput(false)
                .WithDynamicIsVisible(() => IsOldValueVisible);

            // With _allowNull false the field is required, rejects null and SetFirstValue is on.
            // With _allowNull true all three settings flip.
            norrorelFormContext.AddFieldLookupedit(NorrorelTranslateToken.Field_NewValue, x => x.InputFields.NewValue, compositionValueContext, DisplayWidth.Normal, !_allowNull)
                .WithHideClear(true)
                .WithAllowNullInput(_allowNull)
                .WithIsOneWayBinding(false)
                .WithDynamicIsVisible(() => IsNewValueVisible)
                .SetFirstValue = !_allowNull;


            return norrorelFormContext;
        }

        /// <summary>
        /// Base handling runs first so NorrorelReplaceRowSelection is updated before ListValues is
        /// read.
        /// </summary>
        public async override Task ReplaceRowSelectionChanged(NorrorelReplaceRowSelection replaceRowOption)
        {
            await base.ReplaceRowSelectionChanged(replaceRowOption);
            // Raised after the base update, so anything bound to ListValues re-reads the list that
            // now applies.
            NotifyOfPropertyChange(() => ListValues);
            // Comparing with != true also clears the value when ListValues is null, because ?.
            // then yields null. For example, switching to selected rows whose list lacks the
            // current NewValue sets NewValue to null.
            if (ListValues?.Contains((TEnum)InputFields.NewValue) != true)
            {
                InputFields.NewValue = null;
            }
        }
    }
}
