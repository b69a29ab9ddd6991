/*
 * Prepares the source and target formulas of a recipe comparison and derives the headers and keys
 * the comparison views bind to. Everything it produces lands in the shared state.
 * InitializeDataForCompare picks the source phase tracker from the compare type name, then calls
 * Initialize for the source and the target. Initialize runs the FormulaInitialize shared function
 * only while a formula's FullyInitialized phase is dirty, so repeated calls skip formulas that are
 * already prepared. User setting keys for that call come from GetOrCreateUserTemplateKey, and
 * nutrient selection values are loaded separately and cached in the shared state by table id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

public class CompareRecipeViewModelHelper
{
    /// <summary>
    /// The helper reads and writes formulas, phase trackers, pricelist and nutrient selection data
    /// through _sharedState rather than holding copies of its own.
    /// </summary>
    private readonly CompareRecipeDialogViewModel _shellViewModel;
    private readonly CompareRecipeSharedState _sharedState;
    private readonly NorrorelUserSettingCategory _userSettingsCategory;
    private readonly Bestmix.Domain.Helpers.ApplicationSettings _appSettings;
    private readonly Bestmix.Domain.Helpers.WorkingDataSet _workingDataset;
    private readonly RecipeEditViewModel _recipeEditViewModel;
    
    public CompareRecipeViewModelHelper(CompareRecipeDialogViewModel shellViewModel, CompareRecipeSharedState sharedState, RecipeEditViewModel recipeEditViewModel)
    {
        _shellViewModel = shellViewModel;
        _sharedState = sharedState;
        // Every key from GetOrCreateUserTemplateKey falls under the Recipe category fixed here.
        _userSettingsCategory = BestmixUserSettingCategory.Recipe;
        _appSettings = new Bestmix.Domain.Helpers.ApplicationSettings(_shellViewModel.ClientContext);
        _workingDataset = new Bestmix.Domain.Helpers.WorkingDataSet(_shellViewModel.ClientContext);
        _recipeEditViewModel = recipeEditViewModel;
    }


    #region binding props

    /// <summary>
    /// Gets the source header token.
    /// </summary>
    /// <value>The source header token.</value>
    public NorrorelTranslateToken SourceHeaderToken => (_sharedState.SourceFormula.Code + " - " + _sharedState.SourceFormula.DescriptionOrNoDescription).AsToken();

    /// <summary>
    /// Gets the target header token.
    /// </summary>
    /// <value>The target header token.</value>
    public NorrorelTranslateToken TargetHeaderToken => (_sharedState.TargetFormula.Code + " - " + _sharedState.TargetFormula.DescriptionOrNoDescription).AsToken();

    /// <summary>
    /// Gets the source dimension header token.
    /// </summary>
    /// <value>The source dimension header token.</value>
    public NorrorelTranslateToken SourceDimensionHeaderToken => _workingDataset.Dimension != null ? (_workingDataset.Dimension.Code + " - " + _workingDataset.Dimension.DescriptionText).AsToken() : BestmixToken.UiLabel_NoDimension;

    /// <summary>
    /// Gets the dimensions.
    /// </summary>
    /// <value>The dimensions.</value>
    public List<ListDimension> Dimensions => _shellViewModel.ApiClient.ListObjectCache.Get<ListDimension>(_sharedState.TargetDimensionFormulas.Select(x => x.FormulaDimension.DimensionId));

    #endregion

    /// <summary>
    /// A new, empty Recipe is handed over as the formula, so the shared function gets its real data
    /// from the shared state set as PassThroughObject. A null argument is replaced by a fresh
    /// FunctionArgument first.
    /// </summary>
    public async Task<FunctionResponse> ExecuteFunctionPassingSharedState(NorrorelSharedFunction sharedFunction, FunctionArgument arg = null)
    {
        arg ??= new FunctionArgument();
        
        Formula formula = new Recipe();
        arg.PassThroughObject = _sharedState;

        return await _shellViewModel.ExecuteSharedFunction(sharedFunction, formula, arg);
    }

    /// <summary>
    /// Initializes the data for compare.
    /// </summary>
    /// <param name="sourceTypeName">Name of the source type.</param>
    /// <param name="recalculateProductAnalysis">Skip recalculation of mix</param>
    /// <returns></returns>
    public async Task<bool> InitializeDataForCompare(string sourceTypeName, bool recalculateProductAnalysis)
    {
        bool syncedData = false;
        CompareFormulaPhaseTracker sourceFormulaPhase;

        // The override wins over the stored weight: override 1000 with BatchWeight 500 gives 1000,
        // and a null override gives 500. The same value is later applied to both source and
        // target.
        double? batchWeight = _shellViewModel.SourceRecipe.BatchWeightOverride ?? _shellViewModel.SourceRecipe.BatchWeight;

        if (sourceTypeName == BestmixCompareRecipeType.Recipe.Name)
        {
            // The declaration's ingredient list is built only when the declaration is both visible
            // and switched on in the selected configuration.
            if (_shellViewModel.IsDeclarationVisible && _shellViewModel.SelectedConfiguration.Settings.Declaration)
            {
                if (_recipeEditViewModel.FormulaDeclarationViewModel is RecipeDeclarationViewModel declaration)
                {
                    await declaration.InitializeListOfIngredients();
                }
            }

            sourceFormulaPhase = _sharedState.SourceRecipePhase;
            // Only the Recipe path reassigns SourceFormula from the dialog's source recipe. The
            // Product path uses whatever SourceFormula the shared state already holds.
            _sharedState.SourceFormula = NorrorelCloner.Clone(_shellViewModel.SourceRecipe);

            // With analysis on the end product, the FullyInitialized phase is forced dirty so the source is
            // initialized again.
            if (_shellViewModel.SourceRecipe.CalculateAnalysisOnEndProduct)
            {
                sourceFormulaPhase.MakeDirty(CompareFormulaPhase.FullyInitialized);
            }
        }
        else if (sourceTypeName == BestmixCompareRecipeType.Product.Name)
        {
            sourceFormulaPhase = _sharedState.SourceActiveProductPhase;
        }
        else
        {
            // Any type name other than Recipe or Product throws, so callers must pass one of those
            // two names.
            throw new NotImplementedException($"{nameof(BestmixCompareRecipeType)} {sourceTypeName}");
        }

        // Each side is checked independently. Initialize repeats the same dirty check itself, so
        // this outer check only saves the call.
        if (sourceFormulaPhase.IsDirty(CompareFormulaPhase.FullyInitialized))
        {
            // The |= keeps the result true once either side has run. Source dirty and target clean
            // returns true; both clean returns false.
            syncedData |= await Initialize(_sharedState.SourceFormula, sourceFormulaPhase, batchWeight, recalculateProductAnalysis);
        }

        if (_sharedState.TargetPhase.IsDirty(CompareFormulaPhase.FullyInitialized))
        {
            syncedData |= await Initialize(_sharedState.TargetFormula, _sharedState.TargetPhase, batchWeight, recalculateProductAnalysis);
        }

        return syncedData;
    }

    /// <summary>
    /// Initializes a formula only when its FullyInitialized phase is dirty, then clears that phase; returns
    /// whether anything ran.
    /// </summary>
    private async Task<bool> Initialize(Formula formula, CompareFormulaPhaseTracker formulaPhase, double? batchWeight, bool recalculateProductAnalysis)
    {
        // HydrateArg always receives false here. The caller's recalculateProductAnalysis value is
        // written onto the arg afterwards instead.
        bool useRecalculateProductAnalysis = false;
        
        bool wasSynced = false;
        if (formulaPhase.IsDirty(CompareFormulaPhase.FullyInitialized))
        {
            // Both scopes are disposed when the block ends, even if the shared function throws. In
            // that case the exception skips ClearDirty, so the phase stays dirty and the next call
            // tries again.
            using (_shellViewModel.WaitCursor.CreateWaitCursor(lockApplication: false))
            using (new BusyIndicator(_shellViewModel))
            {
                formula.BatchWeightOverride = batchWeight;

                // Products never have materials removed. Other formulas follow the application
                // setting.
                bool removeFormulaMaterialsWithoutPermission = formula is not Product && _appSettings.RemoveFormulaMaterialsWithoutPermission;
                
                // Both keys are scoped to the formula's related template, so
                // GetOrCreateUserTemplateKey throws here if that template is null.
                var showValuesOnEndProduct = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_ShowValuesOnEndProduct, formula.FormulaRelatedData.FormulaRelatedTemplate);
                var constraintsOption = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_UpdateConstraintsOption, formula.FormulaRelatedData.FormulaRelatedTemplate);

                FormulaInitializeArg arg = FormulaInitializeArg.HydrateArg(formula, formula is Recipe, useRecalculateProductAnalysis, removeFormulaMaterialsWithoutPermission, showValuesOnEndProduct, constraintsOption, _shellViewModel.UserSettingsService, avoidCalculationPrice: false, formulaSetSnapshot: false, refreshFormulaRelatedData: false);
                // Analysis on the end product is switched off for every comparison initialize,
                // whatever HydrateArg set.
                arg.CalculateAnalysisOnEndProduct = false;
                arg.RecalculateProductAnalysis = recalculateProductAnalysis;
                
                await _shellViewModel.ExecuteSharedFunction(SharedFunction.FormulaInitialize, formula, arg);
                
                if (formula is Product)
                {
                    //Remove prices if the pricelist id has changed between formulas
                    if (formula.IngredientPricelistIdOverride != _sharedState.IngredientPricelist.Id)
                    {
                        // Clearing Prices leaves the product without price data from a different
                        // pricelist than the comparison's.
                        formula.Prices = null;
                    }
                }
            }
            
            wasSynced = true;
            // The phase is cleared only after a completed initialize, which is what makes later
            // calls skip this formula.
            formulaPhase.ClearDirty(CompareFormulaPhase.FullyInitialized);
        }

        return wasSynced;
    }
    
    /// <summary>
    /// Initializes the nutrient selection collections.
    /// </summary>
    /// <param name="nutrientSelectionTableId">The nutrient selection table id.</param>
    /// <returns></returns>
    public async Task InitializeNutrientSelectionCollections(int? nutrientSelectionTableId)
    {
        // Values are reloaded only when the id changes. Going from 5 to 5 does nothing, 5 to 8
        // fetches table 8's values, and 5 to null clears the existing collection instead of
        // fetching.
        if (_sharedState.NutrientSelectionTableId != nutrientSelectionTableId)
        {
            _sharedState.NutrientSelectionTableId = nutrientSelectionTableId;

            if (_sharedState.NutrientSelectionTableId != null)
            {
                _sharedState.NutrientSelectionValues = (await _shellViewModel.ApiClient.Get<NutrientSelectionTable>(_sharedState.NutrientSelectionTableId.Value)).NutrientSelectionValues;
            }
            else
            {
                _sharedState.NutrientSelectionValues.Clear();
            }
        }
    }
    
    /// <summary>
    /// Gets or creates the user template key.
    /// </summary>
    /// <param name="userSettingKey">The user setting key.</param>
    /// <param name="formulaRelatedTemplate">The formula related template.</param>
    /// <returns></returns>
    /// <exception cref="Norrorel.Framework.Exceptions.NorrorelException"></exception>
    public NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey, IFormulaRelatedTemplate formulaRelatedTemplate)
    {
        // A null template cannot produce a key, so the method throws instead of returning a
        // fallback.
        if (formulaRelatedTemplate == null)
        {
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"Tried to get a settings key for which {nameof(formulaRelatedTemplate)} is required but was null. Please verify!");
        }

        // A template with a user settings table shares keys through that table. For key name K and
        // table 7 the name is K, then 7, then the user-settings-table domain type, joined by
        // underscores.
        if (formulaRelatedTemplate.UserSettingsTableId.HasValue)
        {
            NorrorelUserSettingCategory category = _userSettingsCategory;
            return NorrorelUserSettingKey.GetOrCreateKey(category, $"{userSettingKey.Name}_{formulaRelatedTemplate.UserSettingsTableId.Value}_{BestmixDomainType.UserSettingsTable}");
        }
        
        // Without a settings table, the key is tied to the template's own Id and to the domain
        // type name found from its runtime type. Two templates with different Ids therefore get
        // separate settings.
        return NorrorelUserSettingKey.GetOrCreateKey(_userSettingsCategory, $"{userSettingKey.Name}_{formulaRelatedTemplate.Id}_{NorrorelDomainType.GetByType(formulaRelatedTemplate.GetType()).Name}");
    }
}
