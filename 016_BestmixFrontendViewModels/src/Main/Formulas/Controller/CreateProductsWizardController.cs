/*
 * Lets an IFormulaCompositionController consumer work against the product-creation wizard backed
 * by ProductsViewModel. Rounding, visual rounded weights and extra-information refreshes pass
 * straight to that view model. Analysis rebinding and nutrient selection go to a
 * ProductCompositionViewModel, which has to be supplied through SetProductCompositionViewModel
 * before it is needed. Notifications about locks, allergens, claims, constraints and deviations
 * are no-ops. Included-material editing, the edit-lock strategy and the push-pull cache throw
 * NotSupportedException. Each time the formula changes, the translated enum helper is unregistered
 * and recreated for it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Products;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

public class CreateProductsWizardController : IFormulaCompositionController
{
    private readonly ProductsViewModel _productsViewModel;
    /// <summary>
    /// Null after construction. It is assigned only by SetProductCompositionViewModel and
    /// dereferenced by RebindAnalysisAndApplyNutrientSelection.
    /// </summary>
    private ProductCompositionViewModel _productCompositionViewModel;
    private readonly GetIngredientOverlayDescriptionsForCustomerHelper _getIngredientOverlayDescriptionsForCustomerHelper;
    /// <summary>
    /// Held so that later helper rebuilds in ChangeSelectedProduct reuse the descriptions given to
    /// the constructor.
    /// </summary>
    private string _unitDescription;
    private string _externalConstraintDescription;

    public Formula Formula { get; private set; }
    public IFormulaRelatedTemplate FormulaRelatedTemplate { get; private set; }

    public FormulaTranslatedEnumHelper TranslatedEnumHelper { get; set; }
    public IFormulaAnalysisControlViewModel FormulaAnalysisControl { get; set; }
    public Action<double?, double?> InclusionRateSet { get; set; }

    /// <summary>
    /// All dependencies are stored before SetFormulaToken runs, because that method reads Formula
    /// and both descriptions.
    /// </summary>
    public CreateProductsWizardController(ProductsViewModel productsViewModel, Product product, ProductMasterTemplate formulaTemplate, GetIngredientOverlayDescriptionsForCustomerHelper getIngredientOverlayDescriptionsForCustomerHelper,
                                          string unitDescription, string externalConstraintDescription)
    {
        _productsViewModel = productsViewModel;
        Formula = product;
        FormulaRelatedTemplate = formulaTemplate;
        _getIngredientOverlayDescriptionsForCustomerHelper = getIngredientOverlayDescriptionsForCustomerHelper;
        _unitDescription = unitDescription;
        _externalConstraintDescription = externalConstraintDescription;

        SetFormulaToken();
    }

    /// <summary>
    /// Builds a new helper for the current Formula and registers its material constraint enums.
    /// </summary>
    private void SetFormulaToken()
    {
        // The old helper, if any, is unregistered first so that only one stays registered. The
        // null-conditional covers the first call, before any helper exists.
        TranslatedEnumHelper?.UnRegister();

        TranslatedEnumHelper = new FormulaTranslatedEnumHelper(Formula, _unitDescription, _externalConstraintDescription);
        TranslatedEnumHelper.RegisterTranslatedFormulaMaterialConstraintEnums();
    }

    public void SetProductCompositionViewModel(ProductCompositionViewModel productCompositionViewModel)
    {
        _productCompositionViewModel = productCompositionViewModel;
    }

    /// <summary>
    /// Formula and template must be updated before SetFormulaToken, or the rebuilt helper would
    /// still describe the old product.
    /// </summary>
    public void ChangeSelectedProduct(Formula product, IFormulaRelatedTemplate formulaRelatedTemplate)
    {
        Formula = product;
        FormulaRelatedTemplate = formulaRelatedTemplate;

        SetFormulaToken();
    }

    /// <summary>
    /// The incoming key's category is dropped; its Name is looked up or created under
    /// CreateProducts. A key "Columns" therefore always becomes CreateProducts/"Columns".
    /// </summary>
    public NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey) => NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateProducts, userSettingKey.Name);

    public bool ShowReference => false;

    public Task SetVisualRoundedWeight(List<(CompositionRow CompositionRow, double? VisualRoundedWeight)> rowsToSet)
    {
        return _productsViewModel.SetVisualRoundedWeight(rowsToSet);
    }

    public void RefreshExtraInformationOnTop()
    {
        _productsViewModel.RefreshExtraInformationOnTop();
    }

    public void RefreshPriceComparisonScreen()
    {
        // no impact in this case
    }

    public void RefreshAllergensAndClaims()
    {
        // no impact in this case
    }

    /// <summary>
    /// Needs a composition view model set beforehand, else the first call fails with a
    /// NullReferenceException. Rebind runs synchronously before the nutrient selection is awaited.
    /// </summary>
    public async Task RebindAnalysisAndApplyNutrientSelection()
    {
        _productCompositionViewModel.RebindAnalysis();
        await _productCompositionViewModel.ApplyNutrientSelection();
    }

    /// <summary>
    /// Uses the current template, so the result changes after ChangeSelectedProduct.
    /// </summary>
    public bool GetTemplateMandatoryNST()
    {
        return FormulaRelatedTemplate.MandatoryNST;
    }

    public NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables()
    {
        return NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(FormulaRelatedTemplate);
    }

    public Task InvalidateNutrientControl(bool invalidateEntity)
    {
        // Returns an already completed task, so awaiting callers go on immediately.
        return Task.CompletedTask; // Ignored, formula is not locked
    }

    public void ReportUnavailableAndUnUsedMaterials()
    {
        // no impact in this case
    }

    public void OnFormulaNutrientValueSet(int nutrientId, BestmixFormulaNutrientValueType constraintType)
    {
        // no impact in this case
    }

    public void SetMaterialHasChanges(NorrorelTypedId rowMaterialTypedId)
    {
        // formula is not saved with change, this is only relevant for lock
    }

    public Task<Dictionary<int, string>> GetIngredientOverlayDescriptionsForCustomer(bool isConcentrate)
    {
        // Passes the Formula held at call time together with the concentrate flag.
        return _getIngredientOverlayDescriptionsForCustomerHelper.GetIngredientOverlayDescriptionsForCustomer(Formula, isConcentrate);
    }

    /// <summary>
    /// Unconditionally throws NotSupportedException, so included-ingredient editing must not be
    /// routed here.
    /// </summary>
    public Task OnAfterIncludedIngredientEdited(int ingredientId)
    {
        throw new NotSupportedException("Editing included materials not supported");
    }

    public Task OnAfterIncludedMaterialEdited()
    {
        throw new NotSupportedException("Editing included materials not supported");
    }

    /// <summary>
    /// Reading this property throws; there is no lock strategy to return.
    /// </summary>
    public IFormulaEditLockStrategy FormulaEditLockStrategy => throw new NotSupportedException();

    public FormulaPushPullFrameworkCacheHelper FormulaPushPullFrameworkCacheHelper => throw new NotSupportedException();
    public bool IsViewMode { get; set; }

    public void OnMaterialConstraintEdited(Formula formula, SingleFormulaChanges singleFormulaChanges = SingleFormulaChanges.None)
    {
        // no impact in this case
    }

    public Task RoundProduct()
    {
        // Forwards rounding to the products view model and returns its task.
        return _productsViewModel.RoundProduct();
    }

    public void OnNutrientConstraintEdited(Formula formula)
    {
        // no impact in this case
    }

    public void OnNutrientDeviationsEdited(Formula formula)
    {
        // no impact in this case
    }

    public Task OnAnalysisValueChanged(Formula formula)
    {
        // no impact in this case
        return Task.CompletedTask;
    }

    public Task InvalidateAllergenControl(bool invalidateEntity)
    {
        return Task.CompletedTask;  // Ignored, formula is not locked
    }

    public Task InvalidateClaimControl(bool invalidateEntity)
    {
        return Task.CompletedTask; // Ignored, formula is not locked
    }
}
