/*
 * Settings page of the deviation report wizard that will not move forward while the source formula
 * includes blocked formulas, unless the user may ignore blocked recipes. When the validate type is
 * the active-product type, the recipe's active product is checked as well. EvaluatePage and
 * OnLeave both call CheckForBlockedMaterials. That method uses HasBlockedFormulas, and
 * GetActiveProductFormula when the active product is needed, which loads the product through the
 * API and the domain object cache. The embedded configuration settings view model is initialized
 * after the base page, and is pointed again at the shared configuration when the page is activated
 * with pending changes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.Report;

[UseViewFrom(typeof(SettingsViewModel))]
public class DeviationReportSettingsViewModel(
    ISharedConfiguration sharedState,
    Norrorel.Framework.DomainObjectInterfaces.IDomainObject entity,
    NorrorelTranslateToken headerToken)
    : SettingsViewModel(sharedState, headerToken)
{
    /// <summary>
    /// Holds null when the wizard entity is not a Formula, and HasBlockedFormulas treats null as
    /// not blocked.
    /// </summary>
    private Formula? _sourceFormula = entity as Formula;

    public Formula? SourceFormula
    {
        get => _sourceFormula;
        private set
        {
            if (Equals(_sourceFormula, value))
                return;

            _sourceFormula = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Expression-bodied, so the permission is read again at each check rather than fixed at
    /// construction.
    /// </summary>
    private bool hasIgnoreBlockedPermission =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Runs after base initialization, and the null-forgiving operator relies on
        // ConfigurationSettingsViewModel being set by then.
        await ConfigurationSettingsViewModel!.OnInitialized();
    }

    public override async Task<bool> EvaluatePage()
    {
        var canContinue = await base.EvaluatePage();

        if (canContinue)
        {
            // A blocked result turns an otherwise valid page into false, and no message is shown
            // here, only in OnLeave.
            if (await CheckForBlockedMaterials())
                return false;
        }

        return canContinue;
    }

    public override async Task<bool> OnLeave(WizardPageDirection direction)
    {
        if (direction == WizardPageDirection.Forward)
        {
            // Only forward navigation is checked, so the user can still go back while blocked
            // materials remain.
            if (await CheckForBlockedMaterials())
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_DeviationReportNotPossibleForBlockedMaterials,
                    BestmixToken.UILabel_DeviationReportRecipe,
                    MsgBoxButton.OK, MsgBoxImage.Error);

                return false;
            }
        }
        
        return await base.OnLeave(direction);
    }

    public override async Task OnActivated()
    {
        if (HasPendingChanges)
        {
            // Points the embedded settings at the configuration held in shared state and
            // initializes them again, then clears the flag so later activations skip the reload.
            ConfigurationSettingsViewModel!.Entity = SharedState.Configuration;
            await ConfigurationSettingsViewModel!.OnInitialized();
            HasPendingChanges = false;
        }
    }

    private async Task<Product?> GetActiveProductFormula(Recipe sourceRecipe)
    {
        if (sourceRecipe?.ActiveProductProductMasterId != null)
        {
            var activeProductResponse = await ApiClient.ExecuteFunction
                (ApiFunction.GetActiveProductIdByMasterId, new Product(), new FunctionArgument().WithInt
                    (sourceRecipe.ActiveProductProductMasterId.Value));

            // The API returns the id as JSON text; if it does not parse as an integer, control
            // falls through to the empty Product.
            if (int.TryParse(activeProductResponse.Result!.Json, out var activeProductId))
            {
                return await ApplicationServices.SharedBusinessServices.DomainObjectCache
                    .Cache<Product>(activeProductId);
            }
        }

        // With no recipe, no master id or no parsable id, an empty Product is returned rather than
        // null, so HasBlockedFormulas still receives a non-null object.
        return new Product();
    }

    private async Task<bool> CheckForBlockedMaterials()
    {
        if (hasIgnoreBlockedPermission == false)
        {
            if (HasBlockedFormulas(SourceFormula))
                return true;

            // The active product is checked only when the validate type equals the ActiveProduct
            // display type name; for any other value only the source formula counts.
            if (ConfigurationSettingsViewModel!.Entity.Settings.ValidateType ==
                BestmixRecipeCompositionDisplayType.ActiveProduct.Name)
            {
                // For a formula that is not a Recipe the cast yields null, which the
                // null-conditional check in GetActiveProductFormula handles.
                var product = await GetActiveProductFormula(SourceFormula as Recipe);

                if (HasBlockedFormulas(product))
                    return true;
            }
        }

        return false;
    }

    private bool HasBlockedFormulas(Formula? formula)
    {
        // A null formula counts as not blocked, and the permission is tested here too, so the
        // method gives false for permitted users wherever it is called.
        return formula is not null && hasIgnoreBlockedPermission == false &&
               BlockedRecipeHelper.HasBlockedIncludedFormulas(formula);
    }
}
