/*
 * Builds the replace dialog for a boolean column. The constructor fixes the action list to the
 * single ReplaceWith option and the input type to CheckBox, and passes the caller's replace
 * callback to the base class. BuildFormContext lays out an action picker and one check box, with
 * field bindings relative to InputFields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.Replace
{
    [Norrorel.Framework.Frontend.Attributes.UseViewFrom(typeof(BestmixReplaceDialogBaseViewModel<>))]
    public class ReplaceBoolDialogViewModel : BestmixReplaceDialogBaseViewModel<ReplaceBoolInputFields>
    {
        /// <summary>
        /// Only ReplaceWith is passed as an option, so the action combo has exactly one entry and
        /// no old-value field is needed.
        /// </summary>
        public ReplaceBoolDialogViewModel(NorrorelTranslateToken columnDisplayToken, Func<ReplaceBoolInputFields, Task> replaceMethod) :
               base(columnDisplayToken,
               [NorrorelReplaceDialogOption.ReplaceWith],
               ReplaceInputType.CheckBox,
               replaceMethod, new Validator<ReplaceBoolInputFields>(null))
        {
        }

        public override async Task<NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceBoolInputFields>>> BuildFormContext()
        {

            NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceBoolInputFields>> norrorelFormContext = new(this)
            {
                BoundParentPath = nameof(InputFields)
            };

            // The combo shows each option's translated display token but stores its Name, which is
            // the value SelectedReplaceOptionName holds.
            var replaceOptionsGridContext = GridContextBuilder.CreateComboBoxContext<NorrorelReplaceDialogOption>(_replaceOptions, null!, x => x.DisplayToken.TokenTranslatedValue, x => x.Name);

            // A change of action calls OnReplaceOptionChanged. A hidden clear button, two-way
            // binding and a ban on null input stop the user from emptying the chosen action.
            norrorelFormContext.AddFieldLookupedit(NorrorelTranslateToken.Field_Action, x => x.InputFields.SelectedReplaceOptionName, replaceOptionsGridContext, DisplayWidth.Normal, true, OnReplaceOptionChanged)
                .WithHideClear(true)
                .WithIsOneWayBinding(false)
                .WithAllowNullInput(false);

            // Unlike the value fields in the date and composition dialogs, this check box has no
            // dynamic visibility rule.
            norrorelFormContext.AddFieldCheckBox(NorrorelTranslateToken.Field_NewValue, x => x.InputFields.NewValue);
            return norrorelFormContext;
        }

    }
}
