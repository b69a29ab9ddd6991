/*
 * Wizard page where the user picks recipes from a list and chooses a copy action for
 * multiple-sites post-processing. Changing the action adds or removes the
 * PostProcessingSelectionsViewModel page in the wizard, and both pages share one state object.
 * EvaluatePage runs a chain of checks: post-processing status, sub-recipe permission, then product
 * master linkage, which may create links on the server. Only when every check passes does it store
 * the chosen recipes in the shared state and lock the action field. On deactivation the chosen
 * action name is saved to user settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.ApiClient;
using Bestmix.Frontend.ViewModels.Wizard.Generic;



namespace Bestmix.Frontend.ViewModels.Wizard.CreateMultipleSitesProducts;

class SelectRecipesForSitesPostProcessingWithListControlViewModel : SelectWithListControlExViewModel<ListRecipe>
{
    /// <summary>
    /// The same instance is passed to the base class and to any selections page this page
    /// registers, so the selected recipes and the action name are shared across pages.
    /// </summary>
    private readonly ISharedCreateProductsMultipleSites _sharedState;
    /// <summary>
    /// Same role as on the selections page: false only while OnActivated awaits SyncPages, which
    /// makes EvaluatePage return false immediately.
    /// </summary>
    private bool _evaluate =  true;
    private INorrorelFormContext? _formContext;
    private bool _showFilterControls;
    private readonly ApplicationSettings _appSettings;

    public INorrorelFormContext? FormContext
    {
        get => _formContext;
        set
        {
            if (Equals(_formContext, value))
            {
                return;
            }

            _formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }
    
    public override bool ShowFilterControl
    {
        get => _showFilterControls;
        set
        {
            if (_showFilterControls == value)
            {
                return;
            }

            _showFilterControls = value;
            OnPropertyChanged(nameof(ShowFilterControl));
        }
    }

    /// <summary>
    /// Drives the enabled state of the copy action lookup through WithDynamicIsEnabled;
    /// EvaluatePage sets it false after a successful evaluation, and nothing shown here sets it
    /// back.
    /// </summary>
    private bool _allowChanges = true;
    public bool AllowChanges
    {
        get => _allowChanges;
        set
        {
            if (_allowChanges == value)
            {
                return;
            }

            _allowChanges = value;
            OnPropertyChanged(nameof(AllowChanges));
        }
    }

    public SelectRecipesForSitesPostProcessingWithListControlViewModel(
        SharedCreateProductsMultipleSites sharedState,
        List<ListRecipe> entities,
        string copySitesProcessingTypeName,
        EntityLockHelper entityLockHelper)
        : base(sharedState, entities, null, null, entityLockHelper)
    {
        _sharedState = sharedState;
        // The form context is bound to the shared state, so the action name written on the next
        // line is the value the lookup displays.
        FormContext = CreateChangeCopyActionFormContext();
        _sharedState.CopySitesPostProcessingTypeName = copySitesProcessingTypeName;

        _appSettings = new ApplicationSettings(ClientContext);
        Header = BestmixToken.UILabel_SelectAdditionalRecipes;
        ShowFilterControl =  false;
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        Wizard.CanFinish = false;
        Wizard.IsFinishEnabled = false;
        _evaluate = false;
        
        await Wizard.SyncPages();
        _evaluate = true;
    }
    
    private INorrorelFormContext CreateChangeCopyActionFormContext()
    {
        // The lookup reads and writes CopySitesPostProcessingTypeName on the shared state, offers
        // every copy-sites post-processing type and calls OnCopySitesPostProcessingChanged when
        // the user changes the value.
        var result = new NorrorelFormContext<ISharedCreateProductsMultipleSites>();
        result
            .AddFieldEnumLookup(BestmixToken.UiLabel_CopyAction,
                x => x.CopySitesPostProcessingTypeName,
                BestmixCopySitesPostProcessingType.GetAll(),
                OnCopySitesPostProcessingChanged, DisplayWidth.Auto).WithDynamicIsEnabled(() => AllowChanges);
        result.Entity = _sharedState;
        return result;
    }
    
    private async Task OnCopySitesPostProcessingChanged(string arg)
    {
        _sharedState.CopySitesPostProcessingTypeName = arg;
        // ExecuteCopy maps the chosen action name to whether the selections page is needed.
        await RegisterOrUnregisterSelectionsPage(BestmixCopySitesPostProcessingType.ExecuteCopy(arg));
    }
    
    private async Task RegisterOrUnregisterSelectionsPage(bool showSelectionsPage)
    {
        if (showSelectionsPage)
        {
            var viewModel = new PostProcessingSelectionsViewModel(_sharedState);
            // A new selections page on the shared state is registered with the argument 1 on each
            // call that needs one.
            await Wizard.RegisterPage<PostProcessingSelectionsViewModel>(viewModel, 1);
            return;
        }

        // The page is unregistered only if it exists, so switching between actions that do not
        // need the selections page does nothing.
        if (Wizard.HasPage<PostProcessingSelectionsViewModel>())
        {
            await Wizard.UnregisterPage<PostProcessingSelectionsViewModel>();
        }
    }

    public override async Task<bool> EvaluatePage()
    {
        Errors.Clear();

        if (!_evaluate)
        {
            return false;
        }

        // Each later check adds an error and returns false on failure; shared state is updated
        // only when every check passes.
        var result = await base.EvaluatePage();

        if (result)
        {
            // A single selected recipe that fails CanExecutePostProcessing blocks the whole page.
            if (!ListControlViewModel.SelectedItems.All(x => StatusSettingsHelper.CanExecutePostProcessing(x)))
            {
                Errors.Add(BestmixToken.ErrMsg_YouCannotPostProcessForAtLeastOneOfTheRecipes);
                return false;
            }

            var workingDataSet = new WorkingDataSet(ClientContext);
            // Any returned recipe, i.e. a count of 1 or more in the current working data set
            // dimension, blocks evaluation.
            if ((await RecipePostProcessingHelper.GetRecipesForWhichSubRecipesPostProcessingIsNotAllowed(
                    ApiClient,
                    ListControlViewModel.SelectedItems, workingDataSet.DimensionId)).Count > 0)
            {
                Errors.Add(BestmixToken.ErrMsg_YouCannotPostProcessBecauseAtLeastOneSubRecipes);
                return false;
            }
            
            // Lightweight Recipe objects carry only the Id, Code, SiteId, CustomerId and
            // ActiveVersion of each list row.
            var selectedFormulas = ListControlViewModel?.SelectedItems.Select(x => new Domain.DomainObjects.Formulas.Recipe(false)
            {
                Id = x.Id,
                Code = x.Code,
                SiteId = x.SiteId,
                CustomerId = x.CustomerId,
                ActiveVersion = x.ActiveVersion
            }).ToList();
            
            var selectedFormulaIds = selectedFormulas.Select(x => x.Id).ToList();
            
            // This check can create product master links on the server before the shared state
            // below is updated.
            if (!await FormulaCheckProductMasters(selectedFormulaIds))
            {
                return false;
            }
            // The ids and the recipe objects are written together, so they describe the same
            // selection.
            _sharedState.AdditionalRecipeIds = selectedFormulaIds;
            _sharedState.AdditionalRecipes = selectedFormulas;
        }

        if (result)
        {
            // After success the copy action can no longer be changed, which keeps the registered
            // selections page consistent with the stored recipes.
            AllowChanges = false;
        }
        return result;
    }

    private async Task<bool> FormulaCheckProductMasters(List<int> selectedFormulaIds)
    {
        // Read-only entities only verify existing product master links on the server; otherwise
        // links are created where needed.
        if (_sharedState.IsEntityReadonly)
        {
            // The server result is JSON holding a bool; false means at least one recipe lacks the
            // required linked product masters.
            var arg = new RecipeVerifyRecipesHaveLinkedProductMasterArg(selectedFormulaIds, new List<int>());
            var functionResult = await ApiClient.ExecuteFunction(
                ApiFunction.RecipeVerifyRecipesHaveLinkedProductMaster, arg);
            if (!functionResult.Result.Json.FromJson<bool>())
            {
                var token = BestmixToken.ErrMsg_PostProcessingOneOrMoreRecipesNotPossibleWithoutMultipleLinkedProductMasters;
                Errors.Add(token);
                return false;
            }
        }
        else
        {
            var productMasters = await GetProductMasters(selectedFormulaIds);
            // Product master rows without a RecipeId map to 0 through GetValueOrDefault, so they
            // take part only if 0 is among the selected ids.
            if (productMasters.Any(x => !Permissions.HasDataPermission(x.ProductMasterTemplate, EntityPermission.Read, false)))
            {
                var token = BestmixToken.ErrMsg_YouNeedToSelectAProductMasterTemplateInAppSettingsWithAtLeastReadPermissions;
                Errors.Add(token);
                return false;
            }
            
            var createLinkedProductMasterResults = await ApiClient.ExecuteTypedFunction<List<int>, List<CreateLinkedProductMasterResult>>(
                ApiFunction.CreateLinkedProductMastersForAdditionalRecipesIfNeeded, new Domain.DomainObjects.Formulas.Recipe(),
                selectedFormulaIds);
            
            // Only the first non-null error is reported, even when several results carry errors.
            var errorResult = createLinkedProductMasterResults.Select(x => x.ErrorResult).FirstOrDefault(x => x != null);
            if (errorResult != null)
            {
                Errors.Add(errorResult);
                return false;
            }

            if (_appSettings.UseRecipeVersions)
            {
                var formulaMasterGuidWithNewPmInfos = new List<Domain.Dtos.Formulas.FormulaMasterGuidWithNewPmInfo>();
                // Only results whose product master is now linked are mapped to (ProductMasterId,
                // RecipeId) pairs; the update call is skipped when there are none.
                foreach (var createLinkedProductMasterResult in createLinkedProductMasterResults.Where(x => x.ProductMasterIsLinked))
                {
                    var newFormulaMasterPmMapping = new Domain.Dtos.Formulas.FormulaMasterGuidWithNewPmInfo(
                        createLinkedProductMasterResult.ProductMasterId,
                        createLinkedProductMasterResult.RecipeId);
                
                    formulaMasterGuidWithNewPmInfos.Add(newFormulaMasterPmMapping);
                }

                if (formulaMasterGuidWithNewPmInfos.IsNotNullOrEmpty())
                {
                    await ApiClient.ExecuteTypedFunction(ApiFunction.UpdateActiveProductProductMasterIdForAllVersionsWithRecipeId,
                        new Domain.DomainObjects.Formulas.Recipe(), formulaMasterGuidWithNewPmInfos);
                }
                
                // This message box only warns; FormulaCheckProductMasters still returns true.
                if (createLinkedProductMasterResults.Any(x => !x.HasPermissionsDefaultLabelSettings))
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_WarningDefaultLabelSelectionCannotBeAssigned,
                        BestmixToken.UiLabel_LabelSelection);
                }
            }

        }

        return true;
    }

    protected async Task<IEnumerable<Domain.ListObjects.ListProductMaster>> GetProductMasters(List<int> selectedFormulaIds)
    {
        // Fetches every ListProductMaster and filters on the client; the Where is deferred, so it
        // runs when the caller enumerates it, as Any does in FormulaCheckProductMasters.
        return (await ApiClient.GetListObjects<Domain.ListObjects.ListProductMaster>())
            .Where(x => selectedFormulaIds.Contains(x.RecipeId.GetValueOrDefault()));
    }

    public override Task OnDeactivated(bool close)
    {
        // The action name is saved as JSON before the base deactivation, on every deactivation.
        UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_CopySitesProcessingTypeName.Name, 
            _sharedState.CopySitesPostProcessingTypeName.ToJson(), false);
        return base.OnDeactivated(close);
    }
}
