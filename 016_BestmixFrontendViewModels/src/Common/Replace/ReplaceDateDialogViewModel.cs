/*
 * Builds the replace dialog for a date column, offering the options from GetReplaceWith with the
 * Date input type. BuildFormContext adds the action picker and then old- and new-value editors.
 * The showTime flag, set at construction and true by default, decides whether those editors take a
 * time as well as a date. The visibility of each value editor is tied through delegates to
 * IsOldValueVisible and IsNewValueVisible.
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
    public class ReplaceDateDialogViewModel : BestmixReplaceDialogBaseViewModel<ReplaceInputFields>
    {
        /// <summary>
        /// _showTime is read only in BuildFormContext, so changing the editor kind requires
        /// building a new dialog.
        /// </summary>
        private readonly bool _showTime;
        public ReplaceDateDialogViewModel(NorrorelTranslateToken columnDisplayToken, Func<ReplaceInputFields, Task> replaceMethod, bool showTime = true) :
               base(columnDisplayToken,
               NorrorelReplaceDialogOption.GetReplaceWith(),
               ReplaceInputType.Date,
               replaceMethod, new Validator<ReplaceInputFields>(null))
        {
            _showTime = showTime;
        }

        public override async Task<NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>>> BuildFormContext()
        {

            NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>> norrorelFormContext = new(this)
            {
                BoundParentPath = nameof(InputFields)
            };

            // The combo shows translated option names and stores each option's Name in
            // SelectedReplaceOptionName.
            var replaceOptionsGridContext = GridContextBuilder.CreateComboBoxContext<NorrorelReplaceDialogOption>(_replaceOptions, null!, x => x.DisplayToken.TokenTranslatedValue, x => x.Name);

            // A change of action calls OnReplaceOptionChanged. The user cannot clear the action,
            // because the clear button is hidden and null input is refused.
            norrorelFormContext.AddFieldLookupedit(NorrorelTranslateToken.Field_Action, x => x.InputFields.SelectedReplaceOptionName, replaceOptionsGridContext, DisplayWidth.Normal, true, OnReplaceOptionChanged)
                .WithHideClear(true)
                .WithIsOneWayBinding(false)
                .WithAllowNullInput(false);


            // With _showTime true both value fields use AddFieldDateTime at Auto width. With false
            // they use AddFieldDate and pass no width argument.
            if (_showTime)
            {
                // Visibility is supplied as a delegate, so it is re-evaluated rather than fixed
                // when the form is built.
                norrorelFormContext.AddFieldDateTime(NorrorelTranslateToken.Field_OldValue, x => x.InputFields.OldValue, DisplayWidth.Auto)
                    .WithDynamicIsVisible(() => IsOldValueVisible);

                norrorelFormContext.AddFieldDateTime(NorrorelTranslateToken.Field_NewValue, x => x.InputFields.NewValue, DisplayWidth.Auto)
                    .WithDynamicIsVisible(() => IsNewValueVisible);
            }
            else
            {
                norrorelFormContext.AddFieldDate(NorrorelTranslateToken.Field_OldValue, x => x.InputFields.OldValue)
                    .WithDynamicIsVisible(() => IsOldValueVisible);

                norrorelFormContext.AddFieldDate(NorrorelTranslateToken.Field_NewValue, x => x.InputFields.NewValue)
                    .WithDynamicIsVisible(() => IsNewValueVisible);
            }
            return norrorelFormContext;
        }


    }
}
