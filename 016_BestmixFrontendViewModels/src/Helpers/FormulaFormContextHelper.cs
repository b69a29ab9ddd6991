using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// Each formula type returns early when its statuses are switched off in settings. Rations and
/// Products check UseStatuses, and Recipes check UseRecipeStatuses.
/// </summary>
public static class FormulaFormContextHelper
{
    /// <summary>
    /// Adds the status field to any formula form context.
    /// Also applies permission filtering for Recipe statuses.
    /// </summary>
    public static async Task AddStatusField<TFormula, TViewModel>(
        this NorrorelFormContext<TFormula> formContext,
        ApplicationSettings appSettings,
        TViewModel viewModel,
        EntityPermission minimumRequiredPermission,
        bool isReadOnly,
        bool hideClear,
        string permissionVersionName,
        Func<Domain.ListObjects.ListStatus, Task>? statusWasChanged = null,
        bool isCalledFromCopy = false)
        where TFormula : Formula
        where TViewModel : ViewModelBase, IHasEntity<TFormula>
    {
        // Skip the status field when the statuses for this formula type are not active
        if ((typeof(TFormula) == typeof(Ration) || typeof(TFormula) == typeof(Product)) && !appSettings.UseStatuses ||
            typeof(TFormula) == typeof(Recipe) && !appSettings.UseRecipeStatuses)
            return;

        // Statuses are requested only for the entity's mapped domain type, so the lookup never
        // offers statuses that belong to another formula type.
        var statuses = await viewModel.ApiClient.GetListObjects<Domain.ListObjects.ListStatus>(
            ApiFilter.ForField("ForDomainTypeName", viewModel.Entity.GetMappedDomainType().Name));

        // Only Recipe statuses are filtered by permission. The entity's own PermissionVersionName
        // takes precedence, and the permissionVersionName parameter is used only when that is
        // null.
        if (typeof(TFormula) == typeof(Recipe))
            statuses = viewModel.Permissions.FilterForGivenDomainTypeSecurityProperty(statuses,
                viewModel.Entity.GetMappedDomainType(), "StatusId", minimumRequiredPermission,
                new HashSet<string> {viewModel.Entity.PermissionVersionName ?? permissionVersionName}, true);

        // Outside a copy, a Recipe whose current status is not among the available statuses but is still
        // readable, or a Recipe with an attached workflow, gets a read-only text field showing its current status.
        if (!isCalledFromCopy && typeof(TFormula) == typeof(Recipe) &&
            viewModel.Entity.StatusId != null &&
            !statuses.Select(x => x.Id).Contains(viewModel.Entity.StatusId.Value) &&
            viewModel.Entity.Status.HasReadPermission ||
            viewModel.Entity is Recipe { HasWorkflowAttached: true })
        {
            // One-way binding keeps this display-only field from writing back to Status. The
            // workflow check stands outside the copy condition, so a Recipe with an attached
            // workflow always lands here, even during a copy.
            formContext.AddFieldText(BestmixToken.Field_Status, x => x.Status, (DisplayWidth)300)
                .WithIsReadOnly(true)
                .WithIsOneWayBinding(true)
                .WithKey(Domain.NorrorelEnums.FormFieldKeys.FormulaFormFieldKey.Status);
        }
        else
        {
            // The isReadOnly and hideClear arguments apply only to this editable lookup. The
            // read-only text branch ignores both.
            formContext.AddFieldForeignKeyLookup(viewModel, viewModel, BestmixToken.Field_Status, x => x.Status, statuses,
                    additionalOnSelectItemChanged: statusWasChanged)
                .WithKey(Domain.NorrorelEnums.FormFieldKeys.FormulaFormFieldKey.Status)
                .WithIsReadOnly(isReadOnly)
                .WithHideClear(hideClear);
        }
    }
}
