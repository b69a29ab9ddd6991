/*
 * Builds a wizard page's report preview for selected multiblend recipes, and prints or exports
 * those reports when the wizard finishes. When the page is activated and the shared configuration
 * has pending changes, it loads the chosen report definitions and turns the selected recipe ids
 * into calculated domain objects through MapSelectedIdsToDomainObjects. It then fetches report
 * data for all of those objects in one call and adds one report definition per object to a
 * composite report. The shared configuration is both the input and the state: its
 * HasPendingChanges flag decides whether a rebuild happens, and it is cleared afterwards. OnFinish
 * works on the Reports property that OnActivated filled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendItemReport;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.Multiblend.Report;

/// <summary>
/// Wizard page that also acts as the wizard's finisher, so OnFinish and the button properties below
/// are used when the wizard ends.
/// </summary>
public class RecipeItemReportPreviewViewModel : WizardPageViewModelBase, IWizardFinisher
{
    private readonly MultiblendRecipeItemReportHelper _itemReportHelper;
    private readonly RecipeMultiblendViewModelHelper _recipeMultiblendViewModelHelper;
    private readonly SharedConfiguration _sharedState;
    /// <summary>
    /// Replaced as a whole on each rebuild in OnActivated, never modified in place.
    /// </summary>
    private NorrorelCompositeReport _reports;
    /// <summary>
    /// Created in the constructor and exposed so the view can bind its preview zoom to a persisted
    /// user setting.
    /// </summary>
    private IControlUserSetting _reportPreviewZoomUserSetting;

    #region State

    public NorrorelCompositeReport Reports
    {
        get => _reports;
        set => SetProperty(ref _reports, value);
    }

    /// <summary>
    /// Only the Name of this key is used when the setting is created; the category comes from the
    /// constructor.
    /// </summary>
    public NorrorelUserSettingKey ReportPreviewZoomUserSettingKey => UserSettingKey.ReportPreviewStep_ReportPreviewZoom;

    public IControlUserSetting ReportPreviewZoomUserSetting
    {
        get => _reportPreviewZoomUserSetting;
        set => SetProperty(ref _reportPreviewZoomUserSetting, value);
    }

    #endregion

    #region View Model

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ReportPreview;

    #endregion

    #region Constructor

    public RecipeItemReportPreviewViewModel(
        MultiblendRecipeItemReportHelper itemReportHelper,
        RecipeMultiblendViewModelHelper recipeMultiblendViewModelHelper,
        SharedConfiguration sharedState)
    {
        _itemReportHelper = itemReportHelper;
        _recipeMultiblendViewModelHelper = recipeMultiblendViewModelHelper;
        _sharedState = sharedState;
        // Combines the ItemReports category with the name of ReportPreviewZoomUserSettingKey to
        // get or create the persisted zoom setting.
        ReportPreviewZoomUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
            NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ItemReports, ReportPreviewZoomUserSettingKey.Name));
    }

    #endregion


    #region Case methods
    
    public override async Task OnActivated()
    {
        await base.OnActivated();
        // Without pending changes the previous Reports stay as they are, so coming back to this
        // page does not rebuild them.
        if (_sharedState.HasPendingChanges)
        {
            var reports = new NorrorelCompositeReport();
            var configuration = _sharedState.Configuration;

            // Returning here leaves both Reports and HasPendingChanges unchanged, so the next
            // activation tries again.
            if (configuration?.DomainTypeName == null || configuration?.DomainType2Name == null)
                return;
            
            // Report definition ids come from ObjectCollection1; the recipe ids are read from
            // ObjectCollection2 in MapSelectedIdsToDomainObjects.
            var reportDefinitionIds = configuration.Selections.ObjectCollection1.EntityIds;

            // With no definitions selected, nothing is fetched: Reports becomes an empty composite
            // and the pending flag is still cleared.
            if (reportDefinitionIds.Any())
            {
                var result = await ExecuteFunction(NorrorelApiFunction.BatchGetByIds,
                    new ReportDefinition(),
                    new FunctionArgument().WithIntList(reportDefinitionIds));

                // ToDictionary throws if the returned list holds two definitions with the same Id.
                var reportDefinitionsById = result.Result.Json.FromJson<List<ReportDefinition>>().ToDictionary(x => x.Id);

                // Reduces the excluded data source categories of every loaded definition to a
                // single set for the report data request.
                var excludedDataSourceCategories = FrontEndReportHelper.IntersectExcludedDataSourceCategories(reportDefinitionsById.Values.Select(x => x.ExcludedDataSourceCategories));

                var domainObjects = await MapSelectedIdsToDomainObjects();
                
                // For example, two selected recipes give true; the flag is passed to every
                // AddReportDefinitionV2 call.
                var multipleItemReports = domainObjects.Count > 1;
                
                var settings = _sharedState.Configuration.Settings;
                FormulasGetReportDataResult formulasResult;
                using (NorrorelTracker.StartRequest($"{nameof(RecipeItemReportPreviewViewModel)}.{nameof(Bestmix.Domain.ApiFunctions.ApiFunction.FormulasGetReportData)}"))
                {
                    // This list holds the report definition ids and is passed as
                    // reportDefinitionIds; the recipeIds argument is built separately from the
                    // domain objects.
                    List<int> recipeIds = reportDefinitionIds.ToList();

                    // A single batched argument covers all objects: customer, site and animal type
                    // ids are made distinct, ingredient ids come from every composition line
                    // marked IsIngredient, and a configured AnimalTypeId replaces the per-object
                    // animal types with that one id.
                    var arg = new FormulasGetReportDataArg(reportDefinitionIds: recipeIds, 
                        excludedDataSourceCategories: excludedDataSourceCategories, 
                        customerIds: domainObjects.Select(x => x.CustomerId).Distinct().ToList(), 
                        siteIds: domainObjects.Select(x => x.SiteId).Distinct().ToList(), 
                        ingredientIds: domainObjects.SelectMany(innerList => innerList.Composition).Where(x => x.IsIngredient).Select(x => x.Id).ToList(), 
                        recipeIds: domainObjects.OfType<Recipe>().Select(x => x.Id).ToList(),
                        formulaIds: domainObjects.Select(x => x.Id).ToList(),
                        nutrientSelectionTableId: settings.NutrientSelectionTableForFormulaId, 
                        nutrientSelectionTableForIngredientId: settings.NutrientSelectionTableForIngredientId,
                        animalTypeIds: settings.AnimalTypeId == null? domainObjects.Select(x => x.AnimalTypeId).Distinct().ToList() : [settings.AnimalTypeId.Value],
                        allergenSelectionTableForRecipeId: settings.AllergenSelectionTableForRecipeId, 
                        allergenSelectionTableId: settings.AllergenSelectionTableId,
                        claimSelectionTableId: settings.MaterialClaimSelectionTableId);
                    
                    // One server call for all objects; the result is split per object in the loop
                    // below.
                    var recipeResult = await ExecuteFunction(ApiFunction.FormulasGetReportData,
                        new Recipe(), arg);

                    formulasResult = recipeResult.Result.Json.FromJson<FormulasGetReportDataResult>();
                }
                
                var result2 =  await ExecuteFunction(ApiFunction.GetUsers,
                    new User(), new FunctionArgument().WithIntList([ClientContext.Session.LoggedInUserId]));

                var users = result2.Result.Json.FromJson<List<User>>();
                
                // Single throws unless exactly one user comes back for the logged-in user id.
                User loggedUser = users.Single();
                

                using (NorrorelTracker.StartRequest($"{nameof(RecipeItemReportPreviewViewModel)}.AddReportDefinition"))
                {
                    foreach (var domainObject in domainObjects)
                    {
                        // Uses the same animal type rule as the request: the configured
                        // AnimalTypeId if set, otherwise the object's own.
                        var formulaResult = formulasResult.GetFormulaGetReportDataResult(
                            domainObject.Id, domainObject.CustomerId, domainObject.SiteId,
                            settings.AnimalTypeId ?? domainObject.AnimalTypeId);
                        
                        // Each object is added on its own with a one-element id list, so it gets
                        // its own report entries.
                        await FrontEndReportHelper.AddReportDefinitionV2(this, reports, configuration, reportDefinitionIds,
                            reportDefinitionsById,
                            [domainObject.Id],
                            _sharedState, multipleItemReports, null, domainObject, formulaResult, loggedUser);
                    }
                }
            }

            // Assigned through the property so SetProperty notifies the view.
            Reports = reports;
            // Cleared only after the build completes; an exception earlier leaves the flag set, so
            // the next activation rebuilds.
            _sharedState.HasPendingChanges = false;
        }
    }

    /// <summary>
    /// Steps run in a fixed order: the shared state is initialized from the recipe ids, main
    /// formulas are read and converted, prices are recalculated for flagged recipes, then display
    /// values and material consumption are set on the same objects.
    /// </summary>
    public async Task<List<RecipeBase>> MapSelectedIdsToDomainObjects()
    {
        var selectedRecipeIds = _sharedState.Configuration.Selections.ObjectCollection2.EntityIds.ToList();
        // Call RecipeMultiblendInitializeRecipeModels function because we only have recipe ids
        // in sharedState.Configuration.Selections.ObjectCollection2.EntityIds
        // Other parts of sharedState are not initiated yet, so wee need to do this function call to
        // map recipe ids to domain objects.
        using (NorrorelTracker.StartRequest($"{nameof(RecipeItemReportPreviewViewModel)}.{nameof(SharedFunction.RecipeMultiblendInitializeRecipeModels)}"))
        {
            await _recipeMultiblendViewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendInitializeRecipeModels,
                new FunctionArgument().WithIntList(selectedRecipeIds));
        }

        // Runs only after the initialization call above has completed.
        var mainFormulasListSyncData = _itemReportHelper.GetMainFormulasWithoutSyncData(selectedRecipeIds);
        var domainObjects = await _itemReportHelper.ToDomainObjects(mainFormulasListSyncData);

        // Recalculate data using multiblend shared state
        if (_itemReportHelper.RequireRecalculationRecipeIds.Any())
        {
            var formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(
                new BestmixSharedBusinessServices(SharedBusinessServices));
            
            using (NorrorelTracker.StartRequest($"{nameof(FormulaCalculatePricesHelper)}.CalculatePrices"))
            {
                var formulas = domainObjects
                    .Where(x => _itemReportHelper.RequireRecalculationRecipeIds.Contains(x.Id)).ToList();
                // Margin and added cost are left out, price differences are excluded, and prices
                // on top are updated.
                await formulaCalculatePricesHelper.CalculatePrices([.. formulas]
                    , applyMargin: false, excludePriceDiffs: true,
                    updatePricesOnTop: true, applyAddedCost: false);
            }
        }
        
        var visualizeDataHelper = new FormulaVisualizeDataHelper(
            new BestmixSharedBusinessServices(SharedBusinessServices));
        using (NorrorelTracker.StartRequest($"{nameof(RecipeItemReportPreviewViewModel)}.VisualizeAllData"))
        {
            // No currency or price weight unit override; analysis display values and all the other
            // visual values are calculated.
            await visualizeDataHelper.VisualizeAllData(domainObjects.ToList<Formula>(),
                overrideCurrencyId: null, overridePriceWeightUnitId: null,
                calculateAnalysisDisplayValues: true);
        }

        using (NorrorelTracker.StartRequest($"{nameof(RecipeItemReportPreviewViewModel)}.{nameof(_itemReportHelper.SetMaterialConsumption)}"))
        {
            // Runs last, after prices and display values have been set on the objects.
            await _itemReportHelper.SetMaterialConsumption(domainObjects);
        }

        return domainObjects;
    }

    #endregion

    #region IWizardFinisher

    /// <summary>
    /// Returns true in every case, also after an export error has been shown, so the wizard still
    /// closes.
    /// </summary>
    public virtual async Task<bool> OnFinish()
    {
        if (_sharedState.Configuration.Settings.AutoPrintReport)
        {
            // Reports are printed one at a time, each awaited before the next starts.
            foreach (var norrorelReport in Reports)
            {
                await ReportCreatePrintExportHelper.PrintReportAsync(norrorelReport, "");
            }
        }

        // A null or empty ExportFile skips the export, because the null-conditional comparison is
        // then false.
        if (_sharedState.Configuration.Settings.ExportFile?.Length > 0)
        {
            var result = await TaskDefinitionReportHelper.ExportAsync(Reports, _sharedState.Configuration);

            if (result.IsError)
            {
                // The error is only shown to the user; it does not stop the finish.
                result.ShowMessage(ApplicationServices.DialogProvider, this);
            }
        }

        return true;
    }

    /// <summary>
    /// The button that jumps to the finish reuses this page's title token.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Close;
    public bool FinishFast => false;

    #endregion
}
