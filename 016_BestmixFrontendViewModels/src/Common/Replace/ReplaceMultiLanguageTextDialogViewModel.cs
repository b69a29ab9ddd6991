/*
 * Shows a replace dialog for a multi-language text column and checks an expression choice against
 * the caller's rows before confirming. BuildFormContext lays out an action combo box, old and new
 * multi-language value fields and an expression lookup, all bound to InputFields. The lookup's
 * choices come from the API when the form is built. Which fields are visible is driven by
 * properties read through lambdas. Confirm runs the expression check only when the Expression
 * action is selected and an expression is chosen, and otherwise hands straight over to the base
 * dialog.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Validation;
using Norrorel.Framework.Frontend.WpfControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.Replace
{
    [UseViewFrom(typeof(BestmixReplaceDialogBaseViewModel<>))]
    public class ReplaceMultiLanguageTextDialogViewModel : BestmixReplaceDialogBaseViewModel<ReplaceInputFields>
    {
        /// <summary>
        /// Kept only so Confirm can pass the caller's rows and grid field to
        /// ValidateAndSetExpressionResults.
        /// </summary>
        private readonly IList _rows;
        private readonly NorrorelGridField _gridField;

        /// <summary>
        /// Options come from GetReplaceText, and a plain Validator&lt;ReplaceInputFields&gt; is
        /// passed. The rows and grid field are stored unchanged for later use in Confirm.
        /// </summary>
        public ReplaceMultiLanguageTextDialogViewModel(
            NorrorelTranslateToken columnDisplayToken,
            Func<ReplaceInputFields, Task> replaceMethod,
            IList rows,
            NorrorelGridField gridField)
            : base(columnDisplayToken, NorrorelReplaceDialogOption.GetReplaceText(), ReplaceInputType.MultilanguageText, replaceMethod, new Validator<ReplaceInputFields>(), null)
        {
            _gridField = gridField;
            _rows = rows;
        }

        public override async Task<NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>>> BuildFormContext()
        {
            var viewModelFormContext = new NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>>(this) { BoundParentPath = nameof(InputFields) };
            // Items are shown by their translated display token and keyed by Name, so a choice is
            // stored as the option's name string in SelectedReplaceOptionName.
            var replaceOptionsGridContext = GridContextBuilder.CreateComboBoxContext(_replaceOptions, null, x => x.DisplayToken.TokenTranslatedValue, x => x.Name);

            // The action can be neither cleared nor set to null, so an option stays selected.
            // OnReplaceOptionChanged runs when the selection changes.
            viewModelFormContext.AddFieldLookupedit(
                NorrorelTranslateToken.Field_Action,
                x => x.InputFields.SelectedReplaceOptionName,
                replaceOptionsGridContext,
                DisplayWidth.x300,
                true,
                OnReplaceOptionChanged)
                .WithHideClear(true)
                .WithAllowNullInput(false)
                .WithIsOneWayBinding(false);
            viewModelFormContext.AddFieldMultiLanguage(
                NorrorelTranslateToken.Field_OldValue,
                x => x.InputFields.OldValue,
                DisplayWidth.x300,
                false)
                .WithDynamicIsVisible(() => IsOldValueVisible);
            viewModelFormContext.AddFieldMultiLanguage(
                NorrorelTranslateToken.Field_NewValue,
                x => x.InputFields.NewValue,
                DisplayWidth.x300,
                false)
                .WithDynamicIsVisible(() => IsNewValueVisible);

            // The API is queried each time the form is built. Only expressions with read
            // permission are offered, and ToList fixes the filtered set for the lookup.
            var allListExpressions = (await this.ApiClient.GetListObjects<ListExpression>())
                .Where(x => x.HasReadPermission)
                .ToList();
            var expressionGridContext = GridContextBuilder.CreateLookupEditContext(typeof(ListExpression), allListExpressions);

            // Makes the lookup write the chosen expression's Id into ExpressionId rather than the
            // whole list object.
            expressionGridContext.LookupValueMember = nameof(ListExpression.Id);

            viewModelFormContext.AddFieldLookupedit(
                BestmixToken.Field_Expression,
                x => x.InputFields.ExpressionId,
                expressionGridContext,
                DisplayWidth.x300,
                false)
                .WithIsOneWayBinding(false)
                .WithDynamicIsVisible(() => IsExpressionVisible);

            return viewModelFormContext;
        }

        public override async Task<bool> Confirm()
        {
            if (this.InputFields.SelectedReplaceOption == NorrorelReplaceDialogOption.Expression)
            {
                if (InputFields.ExpressionId.HasValue)
                {
                    bool isValid;

                    // Both using blocks dispose the wait cursor and busy indicator once validation
                    // finishes, also when it throws.
                    using (WaitCursor.CreateWaitCursor())
                    using (new BusyIndicator(this))
                        isValid = await ValidateAndSetExpressionResults(this.InputFields, _rows, _gridField);

                    if (isValid == false)
                    {
                        // GetValueOrDefault turns a null result from the message box into false,
                        // so it counts the same as Cancel.
                        var proceedShrink = DialogProvider.ShowMessageBox(
                            this,
                            BestmixToken.MsgBox_ExpressionInvalidForThisColumn,
                            BestmixToken.MsgBox_ExpressionInvalidForThisColumnTitle,
                            MsgBoxButton.OkCancel,
                            MsgBoxImage.Warning).GetValueOrDefault();
                        // After OK, true is returned at once, without base.Confirm. After Cancel,
                        // false is returned.
                        if (proceedShrink) return true;
                        return false;
                    }
                }
            }
            // Reached when the action is not Expression, when no expression is selected, or when
            // the expression passed validation.
            return await base.Confirm();
        }
    }
}
