/*
 * Holds the state for one formula edit screen: the opened formula, the nutrient, allergen and
 * claim control view models, display decimals and view flags. Many composition calls are forwarded
 * to the edit view model given at construction. Controllers can be chained through
 * ParentController, and MainController walks that chain to its root so a sub-recipe screen can
 * reach the main formula. OnEntityOpened has to run before anything that reads Formula, because it
 * stores the formula, builds the translated-enum helper and loads the decimal settings.
 * OnBeforeEntityClosed releases that helper, and the tracked-event methods set dirty flags on a
 * formula's change management.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings;
using AutoMapper;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Copy;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.AllergenControl;
using Bestmix.Frontend.ViewModels.Main.Formulas.ClaimControl;
using Bestmix.Frontend.ViewModels.Main.Formulas.NutrientControl;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Trackers.Formula;
using Newtonsoft.Json;
using SharedFunction = Bestmix.Domain.SharedFunctions.SharedFunction;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

/// <summary>
/// Implements the shared composition-controller contract, so some members are fixed by it:
/// SetVisualRoundedWeight always throws here and RoundProduct does no rounding.
/// </summary>
public sealed class FormulaEditController : IFormulaCompositionController, INotifyPropertyChanged
{
    /// <summary>
    /// Like the other reference-typed properties below, the setter returns early when Equals finds
    /// the same value, so PropertyChanged is raised only on a real change.
    /// </summary>
    public IFormulaNutrientControlViewModel NutrientControl
    {
        get => _nutrientControl;
        set
        {
            if (Equals(_nutrientControl, value)) return;
            _nutrientControl = value;
            OnPropertyChanged();
        }
    }

    public IFormulaAllergenControlViewModel AllergenControl
    {
        get => _allergenControl;
        set
        {
            if (Equals(_allergenControl, value)) return;
            _allergenControl = value;
            OnPropertyChanged();
        }
    }

    public IFormulaClaimControlViewModel ClaimControl
    {
        get => _claimControl;
        set
        {
            if (Equals(_claimControl, value)) return;
            _claimControl = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// MainController and MainFormula are computed from the parent chain, so changing the parent
    /// also raises change notifications for those two properties.
    /// </summary>
    public FormulaEditController ParentController
    {
        get => _parentController;
        set
        {
            if (Equals(_parentController, value)) return;
            _parentController = value;
            OnPropertyChanged(nameof(MainController));
            OnPropertyChanged(nameof(MainFormula));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Follows ParentController links until one is null. With no parent this returns the controller
    /// itself; for a sub-recipe controller B whose parent A has no parent, it returns A.
    /// </summary>
    public FormulaEditController MainController
    {
        get
        {
            var currentFormulaEditController = this;
            while (currentFormulaEditController.ParentController != null)
                currentFormulaEditController = currentFormulaEditController.ParentController;

            return currentFormulaEditController;
        }
    }

    public FormulaPushPullFrameworkCacheHelper FormulaPushPullFrameworkCacheHelper
    {
        get => _formulaPushPullCacheHelper;
        set
        {
            if (Equals(_formulaPushPullCacheHelper, value)) return;
            _formulaPushPullCacheHelper = value;
            OnPropertyChanged();
        }
    }

    public IFormulaEditLockStrategy FormulaEditLockStrategy
    {
        get => _formulaEditLockStrategy;
        set
        {
            if (Equals(_formulaEditLockStrategy, value)) return;
            _formulaEditLockStrategy = value;
            OnPropertyChanged();
        }
    }

    private readonly GetIngredientOverlayDescriptionsForCustomerHelper
        _getIngredientOverlayDescriptionsForCustomerHelper;
    private Formula _formula;
    private IFormulaNutrientControlViewModel _nutrientControl;
    private IFormulaAllergenControlViewModel _allergenControl;
    private IFormulaClaimControlViewModel _claimControl;
    private FormulaEditController _parentController;
    private FormulaPushPullFrameworkCacheHelper _formulaPushPullCacheHelper;
    private IFormulaEditLockStrategy _formulaEditLockStrategy;
    private FormulaTranslatedEnumHelper _translatedEnumHelper;

    private readonly NorrorelUserSettingCategory _userSettingsCategory;
    private readonly ICanExecuteSharedFunction _canExecuteSharedFunction;
    private readonly IFormulaEditViewModel _formulaEditViewModel;

    /// <summary>
    /// Only stores dependencies. Formula stays null until OnEntityOpened is called, and
    /// FormulaRelatedTemplate can be set only here.
    /// </summary>
    public FormulaEditController(IFormulaEditViewModel formulaEditViewModel,
        IFormulaRelatedTemplate formulaRelatedTemplate, NorrorelUserSettingCategory userSettingCategory,
        ICanExecuteSharedFunction canExecuteSharedFunction,
        GetIngredientOverlayDescriptionsForCustomerHelper getIngredientOverlayDescriptionsForCustomerHelper)
    {
        _userSettingsCategory = userSettingCategory;
        FormulaRelatedTemplate = formulaRelatedTemplate;
        _formulaEditViewModel = formulaEditViewModel;
        _canExecuteSharedFunction = canExecuteSharedFunction;
        _getIngredientOverlayDescriptionsForCustomerHelper = getIngredientOverlayDescriptionsForCustomerHelper;
    }

    public Formula Formula => _formula;
    /// <summary>
    /// Reads the root controller's formula, which is the same as Formula when this controller has
    /// no parent.
    /// </summary>
    public Formula MainFormula => MainController.Formula;

    public FormulaTranslatedEnumHelper TranslatedEnumHelper
    {
        get => _translatedEnumHelper;
        private set
        {
            if (Equals(_translatedEnumHelper, value)) return;
            _translatedEnumHelper = value;
            OnPropertyChanged();
        }
    }

    public IFormulaRelatedTemplate FormulaRelatedTemplate { get; }

    /// <summary>
    /// Loads everything that depends on the opened formula. If it is called again for another
    /// formula, the old enum helper is unregistered and replaced, and both decimal settings are
    /// read again.
    /// </summary>
    public async Task OnEntityOpened(Formula formula, IUserSettingsService userSettingsService)
    {
        _formula = formula;

        // Falls back to an empty unit code when the working data set has no unit system or no
        // composition unit.
        var unitCode = new WorkingDataSet(ViewModelBase.ApplicationServices.ClientContext)
            .UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

        var referenceExternalConstraintId =
            new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext).ReferenceExternalConstraintId;
        string? defaultExternalConstraint = null;

        // The API is queried only when a reference external constraint id is configured.
        // FirstOrDefault leaves the default description null when no matching record comes back.
        if (referenceExternalConstraintId != null)
        {
            var listExternalConstraint = (await NorrorelApplication.CurrentApplication.ApiClient
                .GetListObjects<ListExternalConstraint>(ApiFilter.ForField(
                    nameof(ExternalConstraint.Id), referenceExternalConstraintId.Value))).FirstOrDefault();

            defaultExternalConstraint = listExternalConstraint?.DescriptionOrNoDescription;
        }

        // The previous helper is unregistered before a new one is created, so registrations from
        // an earlier formula are not left active.
        TranslatedEnumHelper?.UnRegister();
        TranslatedEnumHelper = new FormulaTranslatedEnumHelper(_formula, unitCode, defaultExternalConstraint);
        TranslatedEnumHelper.RegisterTranslatedFormulaMaterialConstraintEnums();
        TranslatedEnumHelper.RegisterTranslatedConsolidatedCompositionEnums(formula);
        TranslatedEnumHelper.RegisterTranslatedInternalConstraintsEnums(
            BestmixInternalMaterialConstraintType.Sum, formula);
        TranslatedEnumHelper.RegisterTranslatedInternalConstraintsEnums(
            BestmixInternalMaterialConstraintType.Ratio, formula);
        TranslatedEnumHelper.RegisterTranslatedInternalConstraintsEnums(
            BestmixInternalMaterialConstraintType.MainNutrientContribution, formula);
        TranslatedEnumHelper.RegisterTranslatedExternalConstraintsEnums(
            BestmixExternalMaterialConstraintType.Sum, formula);
        TranslatedEnumHelper.RegisterTranslatedExternalConstraintsEnums(
            BestmixExternalMaterialConstraintType.Ratio, formula);

        // Feeding-sheet and general constraint enums are registered only for rations, on top of
        // the registrations made for every formula.
        if (formula is Ration)
        {
            TranslatedEnumHelper.RegisterTranslatedFeedingSheetMaterialConstraintEnums();
            TranslatedEnumHelper.RegisterTranslatedGeneralConstraintEnums();
        }

        // The key depends on whether the formula is a ration. The stored value is JSON parsed as
        // an int, so a stored "3" gives 3; a missing key gives 4.
        CompositionDecimals = userSettingsService.Data.GetValueForKey(_formula is Ration
            ? UserSettingKey.UserSettingsRation_CompositionDecimals.Name
            : UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name) is { } compositionDecimalsString
            ? compositionDecimalsString.FromJson<int>() : 4;
        // Same pattern as the composition decimals: the JSON value is used when the key exists,
        // otherwise it defaults to 2.
        PriceValuesDecimals = userSettingsService.Data.GetValueForKey(
            UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name) is { } priceValuesDecimalsString
            ? priceValuesDecimalsString.FromJson<int>() : 2;
    }

    /// <summary>
    /// Builds a per-template user-setting key from the setting's Name, an id and a type part joined
    /// with underscores. When the template points to a user settings table, that table id and the
    /// UserSettingsTable domain type are used. Otherwise the template's own Id and the domain-type
    /// name of its runtime type are used.
    /// </summary>
    public NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        // The template comes from the constructor, so this throws only if a null template was
        // passed there.
        if (FormulaRelatedTemplate is not { } template)
        {
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor,
                $"Tried to get a settings key for which {nameof(FormulaRelatedTemplate)} is required but was null. Please verify!");
        }

        return template.UserSettingsTableId != null
            ? NorrorelUserSettingKey.GetOrCreateKey(_userSettingsCategory,
                $"{((NorrorelEnum) userSettingKey).Name}_{template.UserSettingsTableId.Value}_{BestmixDomainType.UserSettingsTable}")
            : NorrorelUserSettingKey.GetOrCreateKey(_userSettingsCategory,
                $"{((NorrorelEnum) userSettingKey).Name}_{template.Id}_{((NorrorelEnum) NorrorelDomainType.GetByType(template.GetType())).Name}");
    }

    public bool ShowReference
    {
        get => _showReference;
        set
        {
            if (_showReference == value) return;
            _showReference = value;
            OnPropertyChanged();
        }
    }

    public bool IsViewMode
    {
        get => _isViewMode;
        set
        {
            if (_isViewMode == value) return;
            _isViewMode = value;
            OnPropertyChanged();
        }
    }

    private int _compositionDecimals;

    /// <summary>
    /// Set only in OnEntityOpened. The private setter notifies bindings when the loaded value
    /// differs from the current one.
    /// </summary>
    public int CompositionDecimals
    {
        get => _compositionDecimals;
        private set
        {
            if (_compositionDecimals == value) return;
            _compositionDecimals = value;
            OnPropertyChanged();
        }
    }

    private int _priceValuesDecimals;

    public int PriceValuesDecimals
    {
        get => _priceValuesDecimals;
        private set
        {
            if (_priceValuesDecimals == value) return;
            _priceValuesDecimals = value;
            OnPropertyChanged();
        }
    }

    private bool _showReference;
    private bool _isViewMode;
    private CopyAndOpenArg _copyAndOpenArg;
    private Action<double?, double?> _inclusionRateSet;
    private Action<double?, double?> _productionCostSet;

    public CopyAndOpenArg CopyAndOpenArg
    {
        get => _copyAndOpenArg;
        set
        {
            if (Equals(_copyAndOpenArg, value)) return;
            _copyAndOpenArg = value;
            OnPropertyChanged();
        }
    }

    public Action<double?, double?> InclusionRateSet
    {
        get => _inclusionRateSet;
        set
        {
            if (Equals(_inclusionRateSet, value)) return;
            _inclusionRateSet = value;
            OnPropertyChanged();
        }
    }

    public Action<double?, double?> ProductionCostSet
    {
        get => _productionCostSet;
        set
        {
            if (Equals(_productionCostSet, value)) return;
            _productionCostSet = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Uses the currently opened formula, so OnEntityOpened must have run first.
    /// </summary>
    public Task<Dictionary<int, string>> GetIngredientOverlayDescriptionsForCustomer(bool isConcentrate)
    {
        return _getIngredientOverlayDescriptionsForCustomerHelper
            .GetIngredientOverlayDescriptionsForCustomer(_formula, isConcentrate);
    }

    /// <summary>
    /// Asks the edit view model to reload the extra information shown at the top of the screen.
    /// </summary>
    public void RefreshExtraInformationOnTop()
    {
        _formulaEditViewModel.ExtraInformationViewModel.RefreshData();
    }

    public void RefreshPriceComparisonScreen()
    {
        // The price comparison view model may be absent; the null-conditional call then does
        // nothing.
        _formulaEditViewModel.PriceComparisonViewModel?.RefreshPricComparisonData();
    }

    public void RefreshAllergensAndClaims()
    {
        // Allergens and claims are refreshed independently, and either call is skipped when its
        // view model is null.
        _formulaEditViewModel.FormulaAllergensViewModel?.RefreshAllergens();
        _formulaEditViewModel.FormulaClaimsViewModel?.RefreshClaims();
    }

    public void ReportUnavailableAndUnUsedMaterials()
    {
        _formulaEditViewModel.ReportUnavailableAndUnusedMaterials();
    }

    /// <summary>
    /// The analysis is rebound before the nutrient selection is applied, and the returned task is
    /// the one from the selection step.
    /// </summary>
    public Task RebindAnalysisAndApplyNutrientSelection()
    {
        var analysisControl = _formulaEditViewModel.FormulaCompositionViewModel.FormulaAnalysisControl;
        analysisControl.RebindAnalysis();
        return analysisControl.ApplyNutrientSelection();
    }

    public bool GetTemplateMandatoryNST()
    {
        // Reads the flag directly from the template passed to the constructor.
        return FormulaRelatedTemplate.MandatoryNST;
    }

    public NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables()
    {
        // Works out the possible nutrient selection tables from the formula-related template.
        return NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(FormulaRelatedTemplate);
    }

    /// <summary>
    /// Skipped for products and when no nutrient control is attached. The tracer is disposed only
    /// after the awaited invalidation ends, so the traced request covers the whole call.
    /// </summary>
    public async Task InvalidateNutrientControl(bool invalidateEntity)
    {
        if (NutrientControl != null && _formula is not Product)
        {
            using var tracer = NorrorelTracker.StartRequest(nameof(FormulaEditController) + "." +
                                                         nameof(InvalidateNutrientControl));
            await NutrientControl.InvalidateNutrientControl(invalidateEntity, _formula);
        }
    }

    /// <summary>
    /// Runs only for recipe-based formulas and passes the formula already cast to RecipeBase; for
    /// other formulas or a null allergen control nothing happens.
    /// </summary>
    public async Task InvalidateAllergenControl(bool invalidateEntity)
    {
        if (AllergenControl != null && _formula is RecipeBase recipe)
        {
            using var tracer = NorrorelTracker.StartRequest(nameof(FormulaEditController) + "." +
                                                         nameof(InvalidateAllergenControl));
            await AllergenControl.InvalidateAllergenControl(invalidateEntity, recipe);
        }
    }

    /// <summary>
    /// Same guard as the allergen invalidation: a claim control must exist and the formula must be
    /// a RecipeBase.
    /// </summary>
    public async Task InvalidateClaimControl(bool invalidateEntity)
    {
        if (ClaimControl != null && _formula is RecipeBase recipe)
        {
            using var tracer = NorrorelTracker.StartRequest(nameof(FormulaEditController) + "." +
                                                         nameof(InvalidateClaimControl));
            await ClaimControl.InvalidateClaimControl(invalidateEntity, recipe);
        }
    }

    /// <summary>
    /// Optimization is run by the edit view model; OptimizeIncludedRecipe calls this on the main
    /// controller.
    /// </summary>
    public Task Optimize()
    {
        return _formulaEditViewModel.OnOptimizeClicked();
    }

    public Task UpdateIncludedRecipes(OverwritableCollection<Recipe> includedRecipes,
        OverwritableCollection<Product> includedSubProducts, Formula formula)
    {
        return _formulaEditViewModel.UpdateIncludedRecipes(includedRecipes, includedSubProducts, formula);
    }

    public Task RefreshRelatedData()
    {
        return _formulaEditViewModel.RefreshRelatedData();
    }

    public Task UpdateIncludedProducts(OverwritableCollection<Product> includedProducts, Formula formula)
    {
        return _formulaEditViewModel.UpdateIncludedProducts(includedProducts, formula);
    }

    public Task OnAfterIncludedIngredientEdited(int ingredientId)
    {
        return _formulaEditViewModel.OnAfterIncludedIngredientEdited(ingredientId);
    }

    public Task OnAfterIncludedMaterialEdited()
    {
        return _formulaEditViewModel.OnAfterIncludedMaterialEdited();
    }

    public void OnFormulaNutrientValueSet(int nutrientId, BestmixFormulaNutrientValueType constraintType)
    {
    }

    public void SetMaterialHasChanges(NorrorelTypedId rowMaterialTypedId)
    {
    }

    /// <summary>
    /// Callers on the formula edit screen must not call this, because it always throws
    /// NotSupportedException.
    /// </summary>
    public Task SetVisualRoundedWeight(List<(CompositionRow CompositionRow, double? VisualRoundedWeight)> rowsToSet)
    {
        throw new NotSupportedException(
            "Visual rounded weight should not be changed from the formula edit screen");
    }

    /// <summary>
    /// Returns a completed task immediately, so awaiting it does nothing here.
    /// </summary>
    public Task RoundProduct()
    {
        return Task.CompletedTask;
    }

    public void OnFeedingSheetBalanceChanged()
    {
        _formulaEditViewModel.OnFeedingSheetBalanceChanged();
    }

    /// <summary>
    /// Optimizes the main formula on behalf of an included sub-recipe. This controller's formula is
    /// first pushed into the main formula, then the main controller optimizes, then the sub-recipe
    /// results are refreshed from the optimized main formula, and last this view is refreshed.
    /// Swapping the first two steps would optimize without the sub-recipe's edits, and refreshing
    /// before optimizing would copy results from before the run.
    /// </summary>
    public async Task OptimizeIncludedRecipe()
    {
        var mainFormula = MainController.Formula;
        await _canExecuteSharedFunction.ExecuteSharedFunction(
            SharedFunction.FormulaUpdateMainFromSubRecipe, mainFormula,
            new FunctionArgument().WithJsonObject(Formula));
        await MainController.Optimize();
        // The main formula is sent with the name of its mapped domain type, next to its JSON, as
        // the arguments for the refresh.
        await _canExecuteSharedFunction.ExecuteSharedFunction(
            SharedFunction.FormulaRefreshResultsIncludedSubRecipe,
            Formula, new FunctionArgument()
                .WithString(mainFormula.GetMappedDomainType().Name)
                .WithJsonObject(mainFormula));

        await _formulaEditViewModel.RefreshAfterOptimize();
    }

    public Task OnAfterExecutedFormulaFunction(ExecutedFormulaFunctionResult result)
    {
        return _formulaEditViewModel.OnAfterExecutedFormulaFunction(result);
    }

    #region TrackedEvents

    /// <summary>
    /// The dirty flags are always set on this controller's Formula, not on the formula passed in.
    /// If the edited formula is the main one, MaterialConstraints is set, plus
    /// SubRecipeMaterialConstraints when the caller includes that flag. Otherwise only
    /// SubRecipeMaterialConstraints is set; for example, editing a constraint inside an included
    /// sub-recipe sets only that flag.
    /// </summary>
    public void OnMaterialConstraintEdited(Formula formula,
        SingleFormulaChanges singleFormulaChanges = SingleFormulaChanges.None)
    {
        if (FormulaHelper.IsMainFormula(Formula, formula))
        {
            Formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.MaterialConstraints);
            if (singleFormulaChanges.HasFlag(SingleFormulaChanges.SubRecipeMaterialConstraints))
            {
                Formula.ChangeManagement.FormulaChanges.MakeDirty(
                    SingleFormulaChanges.SubRecipeMaterialConstraints);
            }
        }
        else
        {
            Formula.ChangeManagement.FormulaChanges.MakeDirty(
                SingleFormulaChanges.SubRecipeMaterialConstraints);
        }
    }

    /// <summary>
    /// Marks the analysis values dirty on this controller's Formula, not on the argument, and then
    /// returns the view model's follow-up task.
    /// </summary>
    public Task OnAnalysisValueChanged(Formula formula)
    {
        Formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.AnalysisValues);

        return _formulaEditViewModel.OnAfterAnalysisValueChanged();
    }

    /// <summary>
    /// Unlike the material and analysis handlers, this marks the formula that was passed in.
    /// </summary>
    public void OnNutrientConstraintEdited(Formula formula)
    {
        formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.NutrientConstraints);
    }

    /// <summary>
    /// Also writes to the formula that was passed in, setting the NutrientDeviations flag.
    /// </summary>
    public void OnNutrientDeviationsEdited(Formula formula)
    {
        formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.NutrientDeviations);
    }

    #endregion


    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The null-conditional call makes closing harmless when OnEntityOpened never created the
    /// helper.
    /// </summary>
    public void OnBeforeEntityClosed()
    {
        TranslatedEnumHelper?.UnRegister();
    }

    /// <summary>
    /// CallerMemberName fills in the name of the calling property, so setters can call this without
    /// an argument.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
