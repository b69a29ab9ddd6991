/*
 * Enzyme dosing, equation runs, constraint type conversion, user availability and
 * production/availability settings for a main formula and its included subformulas. Every method
 * works on the constraint objects in place: enzyme dosing reads the ingredient analysis of the
 * main formula, writes inclusion amounts, switches constraints to Amount and keeps the main
 * formula's MainMaterialConstraints in step. ApplyProductionProperties first runs the integer
 * production step and then the availability pass, whose settings depend on whether the formula is
 * a recipe or a ration and on the application settings. The user-availability setters change the
 * UserAvailable flags and then clear sensitivity on the formulas.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Equations;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers;

public sealed partial class FormulaHelper
{
    /// <summary>
    /// Returns the ingredient id together with the enzyme test, XOR-ed with not so that callers can
    /// ask for the inverse. For example, a non-enzyme with not = true yields true. A cocktail
    /// counts as an enzyme only with a non-zero inclusion rate. Any other enzyme type needs a model
    /// keyed by the animal type id as a string, plus read permission on that model. Because of
    /// short-circuiting, the permission call runs only when such a model is found.
    /// </summary>
    public async Task<(int, bool)> IsEnzyme(Ingredient ingredient, int animalTypeId, bool not)
    {
        int materialId = ingredient.Id;
        IngredientEnzymeModel enzymeModel = null;
        bool isEnzyme = ingredient.EnzymeTypeName != null &&
                        ((ingredient.EnzymeTypeName == BestmixEnzymeType.Cocktail.Name && ingredient.EnzymeInclusionRate.GetValueOrDefault() != 0) ||
                         ((ingredient.EnzymeTypeName != BestmixEnzymeType.Cocktail.Name) &&
                          (enzymeModel = ingredient.EnzymeModels.GetByDomainKey(animalTypeId.ToString())) != null &&
                          await _businessServices.SecurityManager.HasEntityPermission(enzymeModel.EnzymeModelId!.Value,
                              BestmixDomainType.EnzymeModel, EntityPermission.Read)));
        return (materialId, isEnzyme ^ not);
    }

    /// <summary>
    /// Wraps a single formula in a list so both overloads share one path.
    /// </summary>
    public async Task ApplyEnzymes(Formula mainFormula, FormulaCache formulaCache, bool correctEnzymeInclusion = true)
    {
        await ApplyEnzymes(new List<Formula> {mainFormula}, formulaCache, correctEnzymeInclusion);
    }

    public async Task ApplyEnzymes(List<Formula> mainFormulas, FormulaCache formulaCache, bool correctEnzymeInclusion = true)
    {
        // Without the Enzymes feature, the formulas are left unchanged.
        if (_businessServices.Context.Permissions.HasFeature(BestmixFeature.Enzymes))
        {
            // One composition helper serves every formula in the list.
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_businessServices, this);
            foreach (Formula mainFormula in mainFormulas)
            {
                List<IngredientAnalysisValues> analyses = null;
                // Analyses are loaded lazily, only when a formula has enzyme constraints to dose.
                Task<List<IngredientAnalysisValues>> GetAnalyses()
                    => analyses != null ? Task.FromResult(analyses) : formulaCalculateCompositionAmountsHelper.GetIngredientAnalysisFromComposition(mainFormula, formulaCache);
                // The cache is wrapped in a task so the material pass takes the analyses and the
                // cache through the same async provider shape.
                Task<FormulaCache> GetFormulaCache() => Task.FromResult(formulaCache);
                // The main formula is passed as both main and owner, so
                // SetMaterialConstraintOnAmount treats its constraints as main-formula
                // constraints.
                await ApplyEnzymesForMaterials(mainFormula, mainFormula, correctEnzymeInclusion, GetAnalyses, GetFormulaCache);
                // A snapshot list is iterated, not the live collection.
                var subFormulas = mainFormula.IncludedSubFormulas?.ToList();
                if (subFormulas != null)
                {
                    foreach (var recipeBase in subFormulas)
                    {
                        // Subformula constraints are dosed from the main formula's analyses and
                        // inclusion rate, not from their own.
                        await ApplyEnzymesForMaterials(mainFormula, recipeBase, correctEnzymeInclusion, GetAnalyses, GetFormulaCache);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets enzyme inclusion amounts for one formula's qualifying constraints, then switches each
    /// of them to an Amount constraint, optionally pinning its bounds to one inclusion step.
    /// </summary>
    private async Task ApplyEnzymesForMaterials(Formula mainFormula, Formula formula, bool correctEnzymeInclusion, 
        Func<Task<List<IngredientAnalysisValues>>> getAnalyses, Func<Task<FormulaCache>> getFormulaCache)
    {
        // Enzyme constraints with a model and an activity nutrient are dosed from the activity in
        // the ingredient analysis: each inclusion rate gets the amount that gives it.
        var enzymeConstraints = formula.MaterialConstraints.Where(x => x.EnzymeModel != null && x.EnzymeModel.Id != default(int) && x.EnzymeModel.ActivityNutrientId.HasValue).ToList();
        // Returning early here means the analyses are never requested for formulas without enzyme
        // constraints.
        if (!enzymeConstraints.Any())
        {
            return;
        }

        // A missing or zero inclusion rate counts as 1, so the activity is not scaled.
        var inclusionRate = mainFormula.InclusionRate == null || mainFormula.InclusionRate == 0 ? 1 : mainFormula.InclusionRate;
        var analyses = await getAnalyses();
        foreach (var materialConstraint in enzymeConstraints)
        {
            // Finds the analysis row whose ingredient id equals the constraint id and reads the
            // model's activity nutrient from it. The result is null when either is missing.
            var analysisValue = analyses.FirstOrDefault(x => x.IngredientId == materialConstraint.Id)?.Analysis.GetByNutrientId(materialConstraint.EnzymeModel.ActivityNutrientId!.Value);
            // Amount = InclusionRate / activity / formula inclusion rate. For example, 500 / 10000
            // / 0.5 gives 0.1. When the activity is missing or zero, the existing Amount is kept,
            // or 0 if it has none.
            materialConstraint.EnzymeModel.EnzymeInclusionRates.ForEach(y => y.Amount = (analysisValue?.ValueOnProduct ?? 0) == 0
                ? y.Amount ?? 0
                : y.InclusionRate / analysisValue!.ValueOnProduct / inclusionRate);

            // Runs after the amounts are set, because the main constraint takes its step from them.
            SetMaterialConstraintOnAmount(mainFormula, formula, materialConstraint);

            if (materialConstraint.IsEnzymeOnInclusionRate && correctEnzymeInclusion)
            {
                // Minimum and maximum are fixed at one inclusion step; the limits are cleared so only
                // that amount constrains the optimizer.
                materialConstraint.Minimum = materialConstraint.Maximum = NearestEnzymeInclusionStep(materialConstraint, materialConstraint.Maximum ?? double.MinValue);
                materialConstraint.RootMinimum = materialConstraint.RootMaximum = NearestEnzymeInclusionStep(materialConstraint, materialConstraint.RootMaximum ?? double.MinValue);
                materialConstraint.LowerLimit = materialConstraint.UpperLimit = null;
            }
        }
    }
    
    /// <summary>
    /// Forces the constraint to type Amount and then reconciles the main formula's entry for it. If
    /// the constraint type is not a main constraint, any existing entry is removed. If it is, a
    /// subformula constraint that has no entry gets a new one. Main-formula constraints never add
    /// an entry, and an existing entry is left as it is.
    /// </summary>
    void SetMaterialConstraintOnAmount(Formula mainFormula, Formula formula, MaterialConstraint materialConstraint)
    {
        bool isMainFormula = IsMainFormula(mainFormula, formula);
        materialConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;

        // The key combines the material with its owning formula's type and id, so the same
        // material in two subformulas gets separate entries.
        var hashKey = new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate, 
            formula.MaterialTypeName, formula.Id);
        var actualMainMaterialConstraint = mainFormula.MainMaterialConstraints.GetByDomainKey(hashKey.DomainKey);
        if (!materialConstraint.ConstraintType.IsMainConstraint()) //Correction decision
        {
            if (actualMainMaterialConstraint != null)
            {
                mainFormula.MainMaterialConstraints.Remove(actualMainMaterialConstraint);
            }
        }
        else if (!isMainFormula && actualMainMaterialConstraint == null)
        {
            hashKey.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;
            // Non-phytase entries get minimum equal to maximum at the step nearest the
            // constraint's Minimum, and the same for the root bounds. Phytase entries keep their
            // key bounds, and the constraint's visual bounds are cleared instead.
            if (!materialConstraint.IsPhytase)
            {
                hashKey.Minimum = hashKey.Maximum = NearestEnzymeInclusionStep(materialConstraint, materialConstraint.Minimum);
                hashKey.RootMinimum = hashKey.RootMaximum = NearestEnzymeInclusionStep(materialConstraint, materialConstraint.RootMinimum);
            }
            else
            {
                materialConstraint.VisualMinimum = materialConstraint.VisualMaximum = materialConstraint.VisualRootMinimum = materialConstraint.VisualRootMaximum = null;
            }
            mainFormula.MainMaterialConstraints.Add(hashKey);
            // Visual limits are cleared for phytase and non-phytase alike.
            materialConstraint.VisualLowerLimit = materialConstraint.VisualUpperLimit = null;
        }
    }

    /// <summary>
    /// Takes the recalculate-to-100% flag from the formula itself.
    /// </summary>
    public async Task<FormulaEquationResultWrapper> RunEquations(Formula mainFormula, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation)
        => await RunEquations(mainFormula, automaticRunEvaluationEquation, automaticRunFinancialEquation, mainFormula.RecalculateTotalTo100Percent);

    public async Task<FormulaEquationResultWrapper> RunEquations(Formula mainFormula, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation, bool recalculateTotal)
    {
        // An equation runs only when the formula has its id and the caller asks for it.
        bool isAutomaticRunEvaluationEquation = mainFormula.EvaluationEquationId.HasValue && automaticRunEvaluationEquation;
        bool isAutomaticRunFinancialEquation = mainFormula.FinancialEquationId.HasValue && automaticRunFinancialEquation;
        // Without the UseEquations feature, or with nothing to run, the method falls through to an
        // empty result.
        if (_businessServices.Context.Permissions.HasFeature(BestmixFeature.UseEquations) && (isAutomaticRunEvaluationEquation || isAutomaticRunFinancialEquation ))
        {
            var equationContextMap = new EquationContextMap();
            if (isAutomaticRunEvaluationEquation)
            {
                equationContextMap.AddEquationIdWithContext(mainFormula.EvaluationEquationId, BestmixEquationContext.Evaluation.Name);
            }
            if (isAutomaticRunFinancialEquation)
            {
                equationContextMap.AddEquationIdWithContext(mainFormula.FinancialEquationId, BestmixEquationContext.Financial.Name);
            }
            if (equationContextMap.EquationIds.Any())
            {
                // The executor is built asynchronously first, and then it runs with both equation
                // contexts in one call.
                return await (await ExecuteFormulaEquationHelper.BuildExecuteFormulaEquationHelper(_businessServices)).Execute(mainFormula, equationContextMap, false, false, recalculateTotal);
            }
        }
        // An empty wrapper stands for "nothing ran".
        return new FormulaEquationResultWrapper();
    }

    /// <summary>
    /// Converts every constraint of the formula to its recipe counterpart: Absolute, Amount,
    /// AmountDM and AmountRef, not only Amount.
    /// </summary>
    public void ConvertAmount2AmountRecipe(Formula formula)
    {
        formula.MaterialConstraints.ForEach(x => ConvertConstraintTypeFromMainToInclude(x));
    }

    /// <summary>
    /// Maps each recipe constraint type back to its main type. Any other type is left unchanged.
    /// The else-if chain converts at most once per call.
    /// </summary>
    public static void ConvertConstraintTypeFromIncludeToMain(MaterialConstraint x)
    {
        if (x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name)
        {
            x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Absolute.Name;
        }
        else if (x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name)
        {
            x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;
        }
        else if (x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name)
        {
            x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountDM.Name;
        }
        else if (x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name)
        {
            x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRef.Name;
        }
    }

    /// <summary>
    /// Exact inverse of ConvertConstraintTypeFromIncludeToMain, so applying one after the other
    /// restores any of the four mapped types.
    /// </summary>
    public static void ConvertConstraintTypeFromMainToInclude(MaterialConstraint x)
    {
        if (x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name)
        {
            x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name;
        }
        else if (x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name)
        {
            x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
        }
        else if (x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name)
        {
            x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name;
        }
        else if (x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name)
        {
            x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name;
        }
    }

    public async Task SetUserAvailableForAll(Formula mainFormula, bool userAvailable)
    {
        // Awaiting a completed task keeps the method async. The work after it runs synchronously.
        await Task.FromResult(true);
        mainFormula.MaterialConstraints.ForEach(m => m.UserAvailable = userAvailable);
        // Sensitivity is cleared after the flags change on each formula.
        ClearSensitivity(mainFormula);
        var subFormulas = mainFormula.IncludedSubFormulas?.ToList(); //Måste göra lista pga indirekt uppdatering i performancesimulering
        if (subFormulas is not null)
        {
            foreach (var crSubFormula in subFormulas)
            {
                crSubFormula.MaterialConstraints.ForEach(m => m.UserAvailable = userAvailable);
                ClearSensitivity(crSubFormula);
            }
        }
    }

    /// <summary>
    /// Changes only formulas whose SiteId equals siteId. Sensitivity is cleared afterwards on the
    /// main formula and on every subformula, whatever their site.
    /// </summary>
    public async Task SetUserAvailableForMaterial(Formula mainFormula, int siteId, NorrorelTypedId materialTypedId, bool isConcentrate, bool available)
    {
        await Task.FromResult(true);
        List<RecipeBase>? subFormulas;
        if (mainFormula.SiteId == siteId)
        { 
            var materialConstraint = mainFormula.MaterialConstraints.Find(materialTypedId);
            if (materialConstraint != null)
            {
                materialConstraint.UserAvailable = available;
            }
        }
        subFormulas = mainFormula.IncludedSubFormulas?.ToList();
        subFormulas?.Where(r => r.SiteId == siteId).ToList().ForEach(r =>
        {
            // The cast throws InvalidCastException if an included subformula is not a Formula.
            var subFormula = (Formula)r;
            var subMaterialConstraint = subFormula.MaterialConstraints.Find(materialTypedId);
            if (subMaterialConstraint != null)
            {
                subMaterialConstraint.UserAvailable = available;
            }
            // A second lookup with the extra flag can reach a different constraint for the same
            // material, and both get the flag.
            subMaterialConstraint = subFormula.MaterialConstraints.Find(materialTypedId, true);
            if (subMaterialConstraint != null)
            {
                subMaterialConstraint.UserAvailable = available;
            }
        });
        ClearSensitivity(mainFormula);
        if (subFormulas != null)
        {
            foreach (var crSubFormula in subFormulas)
            {
                ClearSensitivity(crSubFormula);
            }
        }
    }

    /// <summary>
    /// Single-formula form of the list overload, with the same defaults.
    /// </summary>
    public Task ApplyProductionProperties(Formula mainFormula, bool alsoProducts = false,
        bool applyDosingPlace = false, bool alwaysApplyRoundingFactorAsStepValue = false)
    {
        return ApplyProductionProperties(new List<Formula> {mainFormula}, alsoProducts, applyDosingPlace, alwaysApplyRoundingFactorAsStepValue);
    }

    public async Task ApplyProductionProperties(List<Formula> mainFormulas, bool alsoProducts = false, 
        bool applyDosingPlace = false, bool alwaysApplyRoundingFactorAsStepValue = false)
    {
        // If any formula in the list is a Product, the integer step is skipped for the whole list
        // unless alsoProducts is true. The availability pass always runs.
        ApplyProductionProperties2Integer(mainFormulas, alsoProducts || !mainFormulas.Any(x => x is Product), applyDosingPlace, alwaysApplyRoundingFactorAsStepValue);
        await ApplyAvailabilities(mainFormulas);
    }

    /// <summary>
    /// Chooses availability settings per main formula and applies them to its own constraints and
    /// to each subformula.
    /// </summary>
    private async Task ApplyAvailabilities(List<Formula> mainFormulas)
    {
        var appSettings = _businessServices.ApplicationSettings;
        // The sub-recipe setting is the recipe setting, used for subformulas of rations too.
        bool applyAvailabilitySubRecipe = appSettings.RecipeApplyMaterialAvailability;
        // Product list objects are pre-cached only when the customer-recipe rule is on.
        if (appSettings.GeneralSubRecipesUnavailableInCustomerRecipes)
        {
            await HydrateListObjectCacheForAvailabilities(mainFormulas);
        }
        foreach (Formula mainFormula in mainFormulas)
        {
            // Recipes use the recipe availability setting, and the general-sub-recipe rule applies
            // only when they have a customer. Other formulas use the ration setting and never that
            // rule.
            var formulaRecipeBase = mainFormula as RecipeBase;
            bool applyAvailability;
            bool generalSubRecipesUnavailable;
            if (formulaRecipeBase != null)
            {
                applyAvailability = appSettings.RecipeApplyMaterialAvailability;
                generalSubRecipesUnavailable = appSettings.GeneralSubRecipesUnavailableInCustomerRecipes && formulaRecipeBase.HasCustomer;
            }
            else
            {
                applyAvailability = appSettings.RationApplyMaterialAvailability;
                generalSubRecipesUnavailable = false;
            }
            await ApplyAvailabilityForMaterials(mainFormula, mainFormula, mainFormula.MaterialConstraints, applyAvailability, 
                generalSubRecipesUnavailable);
            var subFormulas = mainFormula.IncludedSubFormulas?.ToList();
            if (subFormulas != null)
            {
                foreach (RecipeBase subFormula in subFormulas)
                {
                    // A concentrate subformula follows the main formula's setting only when the
                    // main formula has no ConcentrateRecipeId. Otherwise it falls through to the
                    // sub-recipe setting like any other subformula.
                    if (subFormula.IsConcentrate) //As CP50 makes no sense to set as unavailable
                    {
                        if (!mainFormula.ConcentrateRecipeId.HasValue)
                        {
                            await ApplyAvailabilityForMaterials(mainFormula, subFormula, subFormula.MaterialConstraints, applyAvailability,
                                generalSubRecipesUnavailable);
                            continue;
                        }
                    }

                    await ApplyAvailabilityForMaterials(mainFormula, subFormula, subFormula.MaterialConstraints,
                        applyAvailabilitySubRecipe, generalSubRecipesUnavailable);
                }
            }
        }
    }

    private async Task HydrateListObjectCacheForAvailabilities(List<Formula> mainFormulas)
    {
        // Collects the ids of product materials from the main and subformula constraints, using
        // CloneFromId when it is set. The HashSet removes duplicates.
        HashSet<int> materialIds = (mainFormulas.SelectMany(x => x.MaterialConstraints)
            .Concat(mainFormulas.SelectMany(x => x.IncludedSubFormulas.SelectMany(a => a.MaterialConstraints)))
            .Where(x => x.MaterialTypeName == BestmixDomainType.Product.Name)
            .Select(x => x.CloneFromId ?? x.Id)).ToHashSet();
        // Caches the list products for all those ids in one call, ahead of the per-constraint
        // availability checks.
        await _businessServices.ListObjectCache.CacheListObjects<ListProduct>(materialIds);
    }

    private async Task ApplyAvailabilityForMaterials(Formula mainFormula, Formula formula, IEnumerable<MaterialConstraint> materialConstraints, bool availabilityEnabled, bool generalSubRecipesUnavailable)
    {
        // When availability is disabled, nothing is touched.
        if (!availabilityEnabled)
        {
            return;
        }
        // One production-properties helper per main/owner pair serves all of that formula's
        // constraints.
        var productionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(_businessServices, mainFormula, formula);
        foreach (var materialConstraint in materialConstraints)
        {
            // Marks that availability was evaluated, independently of the outcome.
            materialConstraint.AvailabilityEnabled = true;
            if (generalSubRecipesUnavailable)
            {
                // Only recipe materials without a customer are unavailable in a customer recipe.
                materialConstraint.UnavailableBecauseGeneralSubRecipeInCustomerRecipe = materialConstraint.Material switch
                {
                    Recipe recipe => !recipe.HasCustomer,
                    ListRecipe recipe => !recipe.HasCustomer,
                    _ => false
                };
            }

            // Site availability is asked for one constraint at a time, by material type name and
            // id.
            materialConstraint.AvailableForSite = await productionPropertiesHelper.IsAvailable(materialConstraint.MaterialTypeName, materialConstraint.Id);
        }
    }
    
    /// <summary>
    /// When doApply is false, nothing happens. Only the main formula receives the caller's
    /// alwaysApplyRoundingFactorAsStepValue. Subformulas always get false, but they share the
    /// caller's applyDosingPlace.
    /// </summary>
    public void ApplyProductionProperties2Integer(List<Formula> mainFormulas, bool doApply = true, bool applyDosingPlace = false, bool alwaysApplyRoundingFactorAsStepValue = false)
    {
        if (doApply)
        {
            foreach (var mainFormula in mainFormulas)
            {
                ApplyProductionProperties2Integer(mainFormula, mainFormula, applyDosingPlace, alwaysApplyRoundingFactorAsStepValue);
                foreach (var subFormula in mainFormula.IncludedSubFormulas)
                {
                    ApplyProductionProperties2Integer(mainFormula, subFormula, applyDosingPlace, false);
                }
            }
        }
    }
}
