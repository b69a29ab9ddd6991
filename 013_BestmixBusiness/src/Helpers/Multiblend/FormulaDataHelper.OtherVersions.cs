// AfterChangedComposition of another generation of the multiblend calculator, moved here unchanged from
// FormulaDataHelper.AnalysisCalculation.cs: after a composition change it rebuilt the formula's parent collection
// (FormulaData.Children, GetMainFormulasFromChildren, SetCompositionAndWrapParentCollection), applied the external
// constraints to a fresh per-dimension cache (RecipeMultiblendDimensionFormulaRelatedData.MultiblendFormulaCache/DimensionId,
// FormulaDataExternalConstraintHelper), regenerated the product formulas' constraints with the UsePrice permission as
// input (SystemSettingService.GetRecipeCalculationOptions, PermissionSet.IsPermittedForType, BestmixPermissionAction,
// IBaseWorkingData, RecipeMultiblend.SharedState, ConstraintGeneratorOptions, UpdateFormulaConstraints) and fixed the
// per-base unit (NutritionalCalculations.EnsurePerBaseForAnalysisUnit). None of these exist anywhere in the tree (a
// constraint generator and a permission-action model would have to be invented), so the version in FormulaDataHelper.AnalysisCalculation.cs
// builds: it registers the formula, fills the lacking external constraints and recalculates the analysis with the
// declared members. This file is left out of the build.
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.CompareAnalysis;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.Multiblend;

public sealed partial class FormulaDataHelper
{
    public async Task AfterChangedComposition(RecipeMultiblend entity, FormulaData mainFormula,
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        IDictionary<int, ExternalConstraint> externalConstraintsById, Dictionary<int, INutrient> nutrientsById, bool disableCalculateAnalysisAndPrices = false, bool automaticRunEvaluationEquation = true,
        bool automaticRunFinancialEquation = true)
    {
        var children = mainFormula.Children;
        var filteredMainFormulas = GetMainFormulasFromChildren(mainFormula, children, formulasByTypedId);

        mainFormula.SetCompositionAndWrapParentCollection(mainFormula.Composition);
        // TryAdd keeps an instance that is already registered under this id, so the dictionary may
        // hold a different object than mainFormula.
        formulasByTypedId.TryAdd(mainFormula.Model.TypedId, mainFormula);

        if (mainFormula.IsProduct)
        {
            // Each call on a product replaces the cache, so external constraints are applied to an
            // empty cache and none from earlier runs remain.
            dimensionFormulaRelatedData.MultiblendFormulaCache = new FormulaCache();
            FormulaDataExternalConstraintHelper.ApplyExternalConstraintsToFormulas(dimensionFormulaRelatedData.MultiblendFormulaCache, externalConstraintsById, dimensionFormulaRelatedData.DimensionId, new[] { mainFormula });
        }

        // Constraint updates and per-base units are limited to the product formulas among the main
        // formulas.
        var mainFormulasToApplyConstraints = filteredMainFormulas.Where(x => x.IsProduct).ToList();

        var calculationOptions = await _businessServices.SystemSettingService.GetRecipeCalculationOptions();
        bool isPermissionToUsePrice = _businessServices.Context.Permissions.IsPermittedForType(typeof(RecipeMultiblend), BestmixPermissionAction.UsePrice, ((IBaseWorkingData)entity.SharedState).DepartmentId);
        ConstraintGeneratorOptions generatorOptions = new(calculationOptions.ObjectiveNutrientShowInRatio,
            calculationOptions.ObjectiveNutrientShowInRatioNutrientId, applyBackLinkedMaterialConstraints: true, false,
            isPermissionToUsePrice);
        await dimensionFormulaRelatedData.UpdateFormulaConstraints(mainFormulasToApplyConstraints, nutrientsById,
            generatorOptions);

        NutritionalCalculations nutritionalCalculations = new NutritionalCalculations(_businessServices);
        nutritionalCalculations.EnsurePerBaseForAnalysisUnit(mainFormulasToApplyConstraints);

        await CalculateAnalysisAndPrices(mainFormula, automaticRunEvaluationEquation, automaticRunFinancialEquation);
    }
}
