/*
 * Offers a replace dialog for the text values of a grid column, built on the shared replace dialog
 * with a text input type. BuildFormContext builds the form: an action combo box, old and new value
 * fields, and an expression lookup loaded from the API. Each of the last three is shown according
 * to a visibility flag from the base class. Confirm adds a step for the expression action, which
 * evaluates the chosen expression against the given rows and grid field before the base
 * confirmation runs. If that check fails, the user decides in a Yes/No box whether the dialog
 * still confirms.
 */
using System.Collections;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common.Replace;

[UseViewFrom(typeof(BestmixReplaceDialogBaseViewModel<>))]
public class ReplaceTextDialogViewModel : BestmixReplaceDialogBaseViewModel<ReplaceInputFields>
{
    /// <summary>
    /// The rows and the grid field are used only by ValidateAndSetExpressionResults in Confirm.
    /// </summary>
    private readonly IList _rows;
    private readonly NorrorelGridField _gridField;

    public ReplaceTextDialogViewModel(NorrorelTranslateToken columnDisplayToken,
        Func<ReplaceInputFields, Task> replaceMethod, IList rows, NorrorelGridField gridField) : base(columnDisplayToken,
        NorrorelReplaceDialogOption.GetReplaceText(), ReplaceInputType.Text, replaceMethod, new Validator<ReplaceInputFields>(), null)
    {
        _gridField = gridField;
        _rows = rows;
    }

    public override async Task<NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>>>
        BuildFormContext()
    {
        var ctx = new NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>>(this)
            { BoundParentPath = nameof(InputFields) };

        // The combo box shows each option's translated token and stores the option's Name in
        // SelectedReplaceOptionName.
        var replaceOptionContext = GridContextBuilder.CreateComboBoxContext(_replaceOptions, null,
            x => x.DisplayToken.TokenTranslatedValue, x => x.Name);

        // Because clearing is hidden and null input is not allowed, an action stays selected, and
        // OnReplaceOptionChanged runs when the action changes.
        ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Action, x => x.InputFields.SelectedReplaceOptionName,
                replaceOptionContext, DisplayWidth.W300, true, OnReplaceOptionChanged)
            .WithHideClear(true)
            .WithAllowNullInput(false)
            .WithIsOneWayBinding(false);

        // Visibility is read from IsOldValueVisible each time it is checked rather than fixed at
        // build time.
        ctx.AddFieldText(NorrorelTranslateToken.Field_OldValue, x => x.InputFields.OldValue, DisplayWidth.W300, false)
            .WithDynamicIsVisible(() => IsOldValueVisible);
        ctx.AddFieldText(NorrorelTranslateToken.Field_NewValue, x => x.InputFields.NewValue, DisplayWidth.W300, false)
            .WithDynamicIsVisible(() => IsNewValueVisible);

        // Expressions are fetched every time the form is built, and only those with
        // HasReadPermission are kept.
        var expressions = (await ApiClient.GetListObjects<ListExpression>()).Where(x => x.HasReadPermission).ToList();
        var expressionsGridContext =
            GridContextBuilder.CreateLookupEditContext(typeof(ListExpression), expressions);
        // With Id as the value member, ExpressionId holds the expression's Id rather than the
        // expression object.
        expressionsGridContext.LookupValueMember = nameof(ListExpression.Id);
        ctx.AddFieldLookupedit(BestmixToken.Field_Expression, x => x.InputFields.ExpressionId, expressionsGridContext,
                DisplayWidth.W300)
            .WithIsOneWayBinding(false)
            .WithDynamicIsVisible(() => IsExpressionVisible);

        return ctx;
    }

    public override async Task<bool> Confirm()
    {
        if (InputFields.SelectedReplaceOption == NorrorelReplaceDialogOption.Expression)
        {
            // If the expression action has no expression chosen, this step is skipped and
            // base.Confirm runs.
            if (InputFields.ExpressionId is not null)
            {
                var success = false;
                using (WaitCursor.CreateWaitCursor())
                    using (new BusyIndicator(this))
                        success = await ValidateAndSetExpressionResults(InputFields, _rows, _gridField);

                if (!success)
                {
                    // A Yes answer (true) confirms the dialog without calling base.Confirm, and
                    // any other result returns false.
                    if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ExpressionInvalidForThisColumn,
                            BestmixToken.MsgBox_ExpressionInvalidForThisColumnTitle, MsgBoxButton.YesNo,
                            MsgBoxImage.Error) == true)
                    {
                        return true;
                    }

                    return false;
                }
            }
        }

        // Reached for every other action and for an expression that evaluated successfully.
        return await base.Confirm();
    }
}
