/*
 * Provides a composition controller for the sub-recipe selection screen, where most of the editing
 * hooks that shared composition code calls have no effect. The constructor builds a translated
 * enum helper for the formula and registers the material constraint enums on it. The template
 * supplies the mandatory NST flag and the possible nutrient selection tables. User setting keys
 * are remapped into the CreateSubRecipe category, keeping only the key name. Overlay descriptions,
 * visual rounding, included-material editing and the lock strategy are unavailable and throw
 * NotSupportedException.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.DomainObjectViewModels;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Customers;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

public class FormulaManageSubRecipesSelectionController : IFormulaCompositionController
{
    public Formula Formula { get; }
    public IFormulaRelatedTemplate FormulaRelatedTemplate { get; }
    public FormulaTranslatedEnumHelper TranslatedEnumHelper { get; }
    public IFormulaAnalysisControlViewModel? FormulaAnalysisControl { get; set; }
    /// <summary>
    /// This property is initialised to null! and is not set anywhere in this class, so it must be
    /// assigned before anything reads it.
    /// </summary>
    public FormulaPushPullFrameworkCacheHelper FormulaPushPullFrameworkCacheHelper { get; set; } = null!;
    /// <summary>
    /// This is an optional callback that is never invoked inside this class.
    /// </summary>
    public Action<double?, double?>? InclusionRateSet { get; set; }

    public FormulaManageSubRecipesSelectionController(Formula formula, IFormulaRelatedTemplate formulaRelatedTemplate, string unitDescription, string externalConstraintDescription)
    {
        Formula = formula;
        FormulaRelatedTemplate = formulaRelatedTemplate;
        TranslatedEnumHelper = new FormulaTranslatedEnumHelper(Formula, unitDescription, externalConstraintDescription);
        // Registration runs in the constructor, so the translated constraint enums are ready as
        // soon as the controller exists.
        TranslatedEnumHelper.RegisterTranslatedFormulaMaterialConstraintEnums();
    }

    /// <summary>
    /// Reference values are never shown by this controller.
    /// </summary>
    public bool ShowReference => false;

    public NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        // Only the name of the incoming key is kept. For example, a key named "X" in any category
        // maps to the CreateSubRecipe key "X", which is created if it is missing.
        return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateSubRecipe, userSettingKey.Name);
    }

    /// <summary>
    /// These hooks are left empty, so calls from shared composition code succeed without doing
    /// anything.
    /// </summary>
    public void RefreshExtraInformationOnTop()
    {
    }

    public void RefreshPriceComparisonScreen()
    {
    }

    public void RefreshAllergensAndClaims()
    {
    }

    public void ReportUnavailableAndUnUsedMaterials()
    {
    }

    public void OnFormulaNutrientValueSet(int nutrientId, BestmixFormulaNutrientValueType? constraintType)
    {
    }

    public void SetMaterialHasChanges(NorrorelTypedId rowMaterialTypedId)
    {
    }

    public Task RebindAnalysisAndApplyNutrientSelection()
    {
        Ensure.That(this.FormulaAnalysisControl is null, "Attempt to refresh analyse and nutrient selection when FormulaAnalysisControl is null");
        return Task.CompletedTask;
    }

    public bool GetTemplateMandatoryNST()
    {
        return FormulaRelatedTemplate.MandatoryNST;
    }

    public NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables()
    {
        // The template is cast to IHasNutrientSelectionTableSelection, so a template that does not
        // implement it throws an InvalidCastException.
        return NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables((IHasNutrientSelectionTableSelection)FormulaRelatedTemplate);
    }

    public Task InvalidateNutrientControl(bool invalidateEntity)
    {
        return Task.CompletedTask;
    }

    public Task<Dictionary<int, string>> GetIngredientOverlayDescriptionsForCustomer(bool isConcentrate)
    {
        // Overlay descriptions and visual rounding are not available here, and callers get a
        // NotSupportedException.
        throw new NotSupportedException();
    }

    public Task SetVisualRoundedWeight(List<(CompositionRow CompositionRow, double? VisualRoundedWeight)> rowsToSet)
    {
        throw new NotSupportedException();
    }

    public Task OnAfterIncludedIngredientEdited(int ingredientId)
    {
        throw new NotSupportedException("Editing included materials not supported");
    }

    public Task OnAfterIncludedMaterialEdited()
    {
        throw new NotSupportedException("Editing included materials not supported");
    }

    /// <summary>
    /// View mode is stored, but nothing in this class reads it.
    /// </summary>
    public bool IsViewMode { get; set; }

    public IFormulaEditLockStrategy FormulaEditLockStrategy
    {
        get
        {
            // There is no lock strategy behind this property, so every read throws.
            throw new NotSupportedException();
        }
    }

    public void OnMaterialConstraintEdited(Formula formula, SingleFormulaChanges singleFormulaChanges = SingleFormulaChanges.None)
    {
    }

    /// <summary>
    /// Rounding and the invalidate and analysis hooks below return completed tasks, so awaiting
    /// them finishes at once and does nothing.
    /// </summary>
    public Task RoundProduct()
    {
        return Task.CompletedTask;
    }

    public void OnNutrientConstraintEdited(Formula formula)
    {
    }

    public void OnNutrientDeviationsEdited(Formula formula)
    {
    }

    public Task InvalidateAllergenControl(bool invalidateEntity)
    {
        return Task.CompletedTask;
    }

    public Task InvalidateClaimControl(bool invalidateEntity)
    {
        return Task.CompletedTask;
    }

    public Task OnAnalysisValueChanged(Formula formula)
    {
        return Task.CompletedTask;
    }
}
