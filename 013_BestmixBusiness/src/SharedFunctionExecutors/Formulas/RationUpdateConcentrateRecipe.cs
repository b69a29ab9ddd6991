/*
 * Rebuilds the concentrate recipe linked to a ration from the ration's current result. It turns
 * the ration's material, main-material, external, internal, consolidated and nutrient constraints
 * into constraints that hold for the concentrate alone. Execute checks the ration, loads the
 * linked recipe and computes base-unit totals for the basis and concentrate parts, in fresh weight
 * and in dry matter. It then calls the Set methods in a fixed order, and each one clears and
 * refills one part of the recipe. MaterialFactor and the nutrient steps rescale ration-level
 * bounds onto the concentrate, and ConcentrateRecipeExistingConstraints keeps the recipe's old
 * limits so they can be restored. Unless the argument is read-only, the rebuilt recipe is saved
 * through the FormulaSaveRecipes function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Nutrient = Bestmix.Domain.DomainObjects.Nutrient;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

/// <summary>
/// Binds this executor to the RationUpdateConcentrateRecipe shared function. Entity is the ration
/// being processed, and the Set methods read it either through Entity or through a mainFormula
/// parameter that Execute fills with Entity.
/// </summary>
[ExecutesSharedFunction(nameof(SharedFunction.RationUpdateConcentrateRecipe))]
public class RationUpdateConcentrateRecipe : BestmixSharedFunctionExecutor<Ration>
{
    /// <summary>
    /// Each broken precondition returns a failure response carrying a translate token instead of
    /// throwing; only a missing argument goes through Ensure.That. The order of steps below
    /// matters, because later steps read collections that earlier steps have rebuilt on the same
    /// recipe object.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var functionArg = args.Json.FromJson<RationUpdateConcentrateRecipeArg>();
        Ensure.That(functionArg != null, $"ApiFunction RationUpdateConcentrateRecipe requires {nameof(RationUpdateConcentrateRecipeArg)}");
        // Checks run in this order: concentrate mode, linked recipe id, then optimisation status.
        // An infeasible ration has no result whose amounts could be copied.
        if (!Entity.FormulateAsConcentrate)
            return FunctionResponse.Fail(BestmixToken.ErrMsg_UpdateRecipeNoConcentrateRation);
        if (Entity.ConcentrateRecipeId == null)
            return FunctionResponse.Fail(BestmixToken.ErrMsg_RecipeForConcentrateIsRequired);
        if (Entity.OptimizationStatusName == BestmixFormulaOptimizationStatus.Infeasible.Name)
            return FunctionResponse.Fail(BestmixToken.ErrMsg_UpdateRecipeNoOptimizationResult);

        // The concentrate is the first included sub-recipe flagged IsConcentrate. If there is
        // none, the function returns Ok without loading, changing or saving the recipe.
        var concentrate = Entity.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate);
        if (concentrate == null)
            return FunctionResponse.Ok();

        var formulaGetFormulasHelper = new FormulaGetFormulasHelper(BusinessServices);

        var isReadonly = functionArg.IsReadonly;
        // Loads the linked recipe by its id. FirstOrDefault leaves null when the id resolves to
        // nothing, and the checks below handle that case.
        var concentrateRecipe = (await formulaGetFormulasHelper.GetFormulas<Recipe>(new FormulaGetFormulasArg(BestmixDomainType.Recipe.Name, new List<int> {Entity.ConcentrateRecipeId.Value}, false, true, null))).FirstOrDefault();

        // When writing, the rights check runs first, and a null recipe counts as having no rights,
        // so a missing recipe reports the no-rights message. In read-only mode there is no rights
        // check, and a missing recipe reports the recipe-required message just below.
        if (!isReadonly)
        {
            var hasRights = concentrateRecipe != null && await BusinessServices.SecurityManager.HasEntityPermission(concentrateRecipe, EntityPermission.Update);
            if (!hasRights)
                return FunctionResponse.Fail(BestmixToken.ErrMsg_UpdateRecipeNoRights);
        }
        if (concentrateRecipe == null)
            return FunctionResponse.Fail(BestmixToken.ErrMsg_RecipeForConcentrateIsRequired);
        var concentrateTypedId = concentrate.GetTypedId();

        var formulaHelper = new FormulaHelper(BusinessServices);
        var unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
        // The four totals are divided by factor100 before conversion to base units, and
        // FeedingRateValue multiplies it back in. The composition display factor is used only to
        // turn row percentages into recipe amounts in SetMaterialComposition.
        var factor100 = formulaHelper.ApplyFactor100(Entity, Entity, 1.0, true);
        var compositionDisplayFactor = formulaHelper.ApplyCompositionDisplayFactor(Entity, concentrate);
        
        // Basis means the rows not flagged IsConcentrate. Null row amounts count as 0, and a null
        // conversion result becomes 0. Example with factor100 of 1 and an identity conversion:
        // basis rows of 8 and 12 with a concentrate row of 5 give totalBasis 20 and
        // totalConcentrate 5.
        var totalBasis = (unitConverter.ConvertValueFromUnitSystemToBase((from x in Entity.Composition where !x.IsConcentrate select x.VisualAmountAbsoluteMain ?? 0).Sum() / factor100) ?? 0.0);
        var totalBasisDM = (unitConverter.ConvertValueFromUnitSystemToBase((from x in Entity.Composition where !x.IsConcentrate select x.VisualAmountAbsoluteDMMain ?? 0).Sum() / factor100) ?? 0.0);
        var totalConcentrate = (unitConverter.ConvertValueFromUnitSystemToBase((from x in Entity.Composition where x.IsConcentrate select x.VisualAmountAbsoluteMain ?? 0).Sum() / factor100) ?? 0.0);
        var totalConcentrateDM = (unitConverter.ConvertValueFromUnitSystemToBase((from x in Entity.Composition where x.IsConcentrate select x.VisualAmountAbsoluteDMMain ?? 0).Sum() / factor100) ?? 0.0);

        // totalConcentrate is the divisor in MaterialFactor, in every Sum and nutrient
        // transformation, and in the ratio basis values. A zero total stops the function here,
        // before any bound is divided by it.
        if (totalConcentrate == 0.0)
            return FunctionResponse.Fail(BestmixToken.ErrMsg_UpdateRecipeNoConcentrate);

        // Feeding rate = concentrate total × recipe evaporation factor × factor100, stored as a
        // weight. Example: 5 × 1.0 × 1 = 5. This reads the EvaporationFactor the recipe had when
        // it was loaded, because SetEvaporation replaces it only later.
        concentrateRecipe.FeedingRateValue = totalConcentrate * concentrateRecipe.EvaporationFactor * factor100;
        concentrateRecipe.FeedingRateTypeName = BestmixFormulaFeedingRateType.Weight.Name;

        var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(BusinessServices);
        // Sums the reference-nutrient amounts over all composition rows, basis and concentrate
        // alike. The result is 0 when the ration has no valid reference nutrient and value, and
        // then every Ref-type factor in MaterialFactor becomes 0.
        var totalRef = Entity.HasValidReferenceNutrientAndValue
            ? unitConverterNutrient.ConvertValueFromUnitSystemAbsoluteToBase((from x in Entity.Composition select x.VisualAmountAbsoluteRefMain ?? 0).Sum(), Entity.ReferenceNutrientId.Value, false) ?? 0.0
            : 0.0;

        var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);

        // These ingredient analyses are read by GetDryMatterAndReference and by
        // SetConsolidatedMaterialConstraints.
        var analyses = await formulaCalculateCompositionAmountsHelper.GetIngredientAnalysisFromComposition(Entity, Entity.FormulaRelatedData.FormulaCache, true);

        // Passed as a delegate to SetMaterialConstraints and SetMainMaterialConstraints. It
        // returns (dry matter on product, reference nutrient on product) for one material inside
        // one formula. Ingredients are looked up in the captured analyses, and a missing analysis
        // or nutrient gives 0. Other material types are passed on to the helper's
        // GetDryMatterAndReference.
        async Task<Tuple<double, double>> GetDryMatterAndReference(NorrorelTypedId formulaTypedId, NorrorelTypedId materialTypedId, bool referenceNutrientFromMain)
        {
            if (materialTypedId.IsIngredient())
            {
                // The concentrate's id maps to the captured concentrate object, and any other
                // formula id is resolved through GetSelfOrSubFormula on the ration.
                var formula = formulaTypedId == concentrateTypedId ? concentrate : Entity.GetSelfOrSubFormula(formulaTypedId);
                var analysis = analyses.FirstOrDefault(x => x.Match(materialTypedId.Id, formula)); 
                // The flag chooses whose reference nutrient is read: the ration's for
                // main-material constraints (true), or the formula's own for material constraints
                // (false). The dry-matter setting is read with .Value, so it must be set.
                return new Tuple<double, double>(analysis?.Analysis?.GetByNutrientId(BusinessServices.ApplicationSettings.SystemNutrientDryMatterId.Value)?.ValueOnProduct ?? 0.0, analysis?.Analysis?.GetByNutrientId((referenceNutrientFromMain ? Entity : formula).ReferenceNutrientId ?? 0)?.ValueOnProduct ?? 0.0);
            }

            return await formulaCalculateCompositionAmountsHelper.GetDryMatterAndReference(Entity, concentrate.GetTypedId(), materialTypedId, analyses);
        }

        // The ration composition as returned by UnmixComposition. The external, internal and
        // consolidated steps join against its rows by Id and material type, or by Id, customer and
        // site, mostly keeping only rows not flagged IsConcentrate.
        var unmixedComposition = formulaHelper.UnmixComposition(Entity, Entity, true);
        
        List<Nutrient> nutrients = await BusinessServices.DomainObjectCache.Cache<Nutrient>(true);
        // Keyed by nutrient id. ToDictionary throws if the cache holds two nutrients with the same
        // id.
        var dicNutrients = (from x in nutrients
                            select x).ToDictionary(x => x.Id);
        // Used by the constraint steps to keep only constraints with some bound (HasRestriction)
        // and to read their effective maximum (ActualMaximum).
        var hasMinMaxLowerUpperLimit = new HasMinMaxLowerUpperLimit(BusinessServices, OptimizationType.Standard);
        // Must be built before ClearData and the Set methods clear the recipe's collections,
        // because it takes a snapshot of the recipe's current material, main-material, nutrient
        // and ratio constraints. After those collections are cleared, the snapshot is the only
        // place the old limits remain.
        var concentrateExistingConstraints = new ConcentrateRecipeExistingConstraints(concentrateRecipe, BusinessServices.ApplicationSettings);

        ClearData(concentrateRecipe);

        SetEvaporation(concentrate, concentrateRecipe);
        SetReferenceNutrient(concentrateRecipe);
        // Example: basis 20 and concentrate 5 give InclusionRate 5 / 25 = 0.2. Dry-matter totals
        // of 10 and 4.5 give InclusionRateDM 4.5 / 14.5 ≈ 0.31.
        SetInclusionRate(concentrateRecipe, totalBasis, totalBasisDM, totalConcentrate, totalConcentrateDM);

        // Composition and material constraints are copied from the included concentrate.
        // Main-material constraints come from the ration, limited to recipes reachable from the
        // concentrate's material constraints.
        SetMaterialComposition(concentrate, concentrateRecipe, compositionDisplayFactor);
        await SetMaterialConstraints(concentrate, concentrateRecipe, totalBasis, totalBasisDM, totalConcentrate, totalConcentrateDM, totalRef, GetDryMatterAndReference, concentrateExistingConstraints);
        await SetMainMaterialConstraints(Entity, concentrate, concentrateRecipe, totalBasis, totalBasisDM, totalConcentrate, totalConcentrateDM, totalRef, GetDryMatterAndReference, concentrateExistingConstraints);

        // Copies the production minimum and step value of each concentrate material in the ration
        // into the recipe's material infos.
        SetIntegerConstraints(Entity, concentrateRecipe);

        // Each of these three steps clears its own collection and adds only the ration constraints
        // that can still be stated on the concentrate. All other constraints are dropped.
        await SetExternalConstraints(Entity, concentrateRecipe, totalBasis, totalBasisDM, totalConcentrate, totalConcentrateDM, totalRef, unmixedComposition, hasMinMaxLowerUpperLimit);
        SetInternalConstraints(Entity, concentrateRecipe, totalBasis, totalBasisDM, totalConcentrate, totalConcentrateDM, totalRef, unmixedComposition, hasMinMaxLowerUpperLimit);
        SetConsolidatedMaterialConstraints(Entity, concentrateRecipe, totalBasis, totalBasisDM, totalConcentrate, totalConcentrateDM, totalRef, analyses, unmixedComposition, hasMinMaxLowerUpperLimit);
        // Nutrient and ratio constraints. These merge several ration constraints into one recipe
        // constraint and keep the tighter bound.
        await SetNutrientConstraints(Entity, concentrateRecipe, totalBasis, totalConcentrate, dicNutrients, hasMinMaxLowerUpperLimit, concentrateExistingConstraints);
        // Runs after composition and constraints are in place, so included sub-recipes and related
        // data are refreshed against the rebuilt recipe. Allergens and claims are computed after
        // that.
        await SetMaterialDosingPlaces(concentrateRecipe, formulaHelper);
        await SetAllergens(concentrateRecipe);
        SetCompositionRemark(concentrate, concentrateRecipe);
        // A recipe with no currency takes the working data set's currency, so the added-cost
        // conversion below has a target currency.
        if (concentrateRecipe.CurrencyId == null)
            concentrateRecipe.CurrencyId = BusinessServices.WorkingDataSet.CurrencyId;
        var unitConverterMaster = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
        // Converts the ration's concentrate added cost from the ration currency to base, then from
        // base into the recipe currency. This runs only when the application setting is on.
        if (BusinessServices.ApplicationSettings.RationAddCostConcentrateToRecipeFromRation)
            concentrateRecipe.AddedCost = unitConverterMaster.ConvertValueFromBaseToUnit(unitConverterMaster.ConvertValueFromUnitToBase(Entity.AddedCostConcentrate, Entity.CurrencyId), concentrateRecipe.CurrencyId);

        concentrateRecipe.ReasonForChange = functionArg.ReasonForChange;

        // Recomputes absolute amounts and the consolidated composition only after every part is
        // set. The last step swaps active products for their product masters, using the ration.
        await formulaCalculateCompositionAmountsHelper.CalculateAmountsAbsolute(concentrateRecipe);
        ConsolidatedCompositionHelper.CalculateConsolidatedCompositionForRecipeOrRation(concentrateRecipe);
        SharedFormulaHelper.ReplaceActiveProductsWithProductMasters(Entity, concentrateRecipe);


        // Read-only mode builds the whole recipe but never saves it. Saving sends a one-item list
        // to FormulaSaveRecipes together with the UseRecipeVersions setting.
        if (!isReadonly)
        {
            await BusinessServices.ExecuteFunction(ApiFunction.FormulaSaveRecipes, new Recipe(), new FunctionArgument().WithJsonObject(new List<Recipe> {concentrateRecipe }).WithBool(ApplicationSettings.UseRecipeVersions));
        }

        return FunctionResponse.Ok();
    }

    #region Set

    /// <summary>
    /// Runs the allergens-and-claims shared function on the rebuilt recipe. Execute calls this
    /// after the composition and dosing places are set.
    /// </summary>
    private async Task SetAllergens(Recipe concentrateRecipe)
    {
        await ExecuteSharedFunction(SharedFunction.FormulaCalculateAllergensAndClaims, concentrateRecipe);
    }

    /// <summary>
    /// Clears derived data: each parameter's reference value, the main-material constraints and the
    /// analysis. The reference values on top are overwritten in place from a fresh object, while
    /// the reference prices on top are replaced with a new instance.
    /// </summary>
    private void ClearData(Recipe concentrateRecipe)
    {
        concentrateRecipe.ParameterValues.ForEach(x => { x.ReferenceValue = null; });
        concentrateRecipe.MainMaterialConstraints.Clear();
        concentrateRecipe.Analysis.Clear();
        
        concentrateRecipe.ReferenceValuesOnTop.OverwriteFrom(new FormulaReferenceValuesOnTop());
        concentrateRecipe.ReferencePricesOnTop = new FormulaReferencePricesOnTop();
    }

    /// <summary>
    /// SetMaterialComposition multiplies each row by the same concentrate evaporation factor.
    /// </summary>
    private void SetEvaporation(Recipe concentrate, Recipe concentrateRecipe)
    {
        concentrateRecipe.EvaporationFactor = concentrate.EvaporationFactor;
    }

    /// <summary>
    /// Uses the ration's reference nutrient and value, the same ones the ration's Ref-type bounds
    /// and totalRef are based on.
    /// </summary>
    private void SetReferenceNutrient(Recipe concentrateRecipe)
    {
        concentrateRecipe.ReferenceNutrientId = Entity.ReferenceNutrientId;
        concentrateRecipe.ReferenceNutrientValue = Entity.ReferenceNutrientValue;
    }

    /// <summary>
    /// Both rates give the concentrate's share of the whole. The fresh-weight denominator is never
    /// 0, because totalConcentrate was checked to be non-zero. The dry-matter rate is 0/0, which is
    /// NaN, when both dry-matter totals are 0.
    /// </summary>
    private void SetInclusionRate(Recipe concentrateRecipe, double totalBasis, double totalBasisDM, double totalConcentrate, double totalConcentrateDM)
    {
        concentrateRecipe.InclusionRate = totalConcentrate / (totalBasis + totalConcentrate);
        concentrateRecipe.InclusionRateDM = totalConcentrateDM / (totalBasisDM + totalConcentrateDM);
    }

    /// <summary>
    /// For every item whose material type is a recipe, looks up that sub-formula in the ration. If
    /// it has a non-zero CloneFromId, the item's Id is set to that id, so the recipe refers to the
    /// recipe the sub-formula was cloned from. It is applied to each list cloned from the ration.
    /// </summary>
    private void ReplaceClones(IEnumerable<IHasMaterialTypedId> materials)
    {
        foreach (var item in materials.Where(x => x.MaterialTypeName.IsRecipe()))
        {
            var child = Entity.GetSubFormula(item.MaterialTypedId);
            if (child.CloneFromId != 0)
                item.Id = child.CloneFromId;
        }
    }

    /// <summary>
    /// Replaces the recipe's composition with clones of the concentrate's rows and turns each row's
    /// visual percentage into a percentage-based amount. Example: 25 % shown, display factor 100
    /// and evaporation 1.0 give 1.0 × 25 / 100 = 0.25.
    /// </summary>
    private void SetMaterialComposition(Recipe concentrate, Recipe concentrateRecipe, double applyCompositionDisplayFactor)
    {
        concentrateRecipe.Composition.Clear();
        concentrateRecipe.Composition.AddRange(concentrate.Composition.Clone());
        ReplaceClones(concentrateRecipe.Composition);
        concentrateRecipe.Composition.ForEach(x =>
        {
            // A chained assignment: AmountOnBase and AmountAbsolute both receive the same computed
            // value.
            x.AmountOnBase = x.AmountAbsolute = (concentrate.EvaporationFactor) * (x.VisualAmountPercentage / applyCompositionDisplayFactor);
            x.AmountBaseName = BestmixAmountBase.Percentage.Name;
            x.IsConcentrate = false;
            x.ClearReferenceValues();
        });
    }

    /// <summary>
    /// Clears dosing places and resets the skip flag on every formula material constraint. It then
    /// updates included sub-recipes and refreshes related data for the rebuilt recipe.
    /// </summary>
    private async Task SetMaterialDosingPlaces(Recipe concentrateRecipe, FormulaHelper formulaHelper)
    {
        concentrateRecipe.DosingPlaces.Clear();
        concentrateRecipe.FormulaMaterialConstraints.ForEach(x => { x.ShouldSkipLoadOfDefaultDosingPlace = false; });
        await new FormulaUpdateIncludedSubRecipesHelper(BusinessServices).UpdateIncludedSubRecipes(concentrateRecipe);
        await formulaHelper.RefreshFormulaRelatedData(concentrateRecipe, true, true, true);
    }

    /// <summary>
    /// Copies the concentrate's composition remarks into new CompositionRemarkValue objects that
    /// keep each material id and value.
    /// </summary>
    private static void SetCompositionRemark(Recipe concentrate, Recipe concentrateRecipe)
    {
        concentrateRecipe.CompositionRemark.Clear();
        concentrateRecipe.CompositionRemark.AddRange(concentrate.CompositionRemark.Select(x => new CompositionRemarkValue(x.MaterialTypedId, false, x.Value)));
    }

    /// <summary>
    /// Clones the concentrate's material constraints, applies the recipe id swap, and rescales each
    /// bound with MaterialFactor. Example of an Amount constraint: total 25 and concentrate 5 give
    /// a factor of 5, so a ration share of 0.02 becomes 0.10 of the concentrate.
    /// ConvertAmount2AmountRecipe runs once every constraint has been rescaled.
    /// </summary>
    private async Task SetMaterialConstraints(Recipe concentrate, Recipe concentrateRecipe, double totalBasis, double totalBasisDM, double totalConcentrate, double totalConcentrateDM, double totalRef, Func<NorrorelTypedId, NorrorelTypedId, bool, Task<Tuple<double, double>>> getDryMatterAndReference, ConcentrateRecipeExistingConstraints concentrateExistingConstraints)
    {
        concentrateRecipe.MaterialConstraints.Clear();
        var total = totalBasis + totalConcentrate;
        var totalDM = totalBasisDM + totalConcentrateDM;
        concentrateRecipe.MaterialConstraints.AddRange(concentrate.MaterialConstraints.Clone());
        ReplaceClones(concentrateRecipe.MaterialConstraints);

        var concentrateTypedId = concentrate.GetTypedId();
        foreach (var materialConstraint in concentrateRecipe.MaterialConstraints)
        {
            var constraintTypeName = materialConstraint.ConstraintTypeName;
            var factor = 1.0;
            // AmountExternalSum keeps a factor of 1 and its type. Every other type is scaled using
            // the formula's own reference nutrient (false). AbsoluteConcentrate is renamed
            // Absolute, and every other type is renamed Amount.
            if (constraintTypeName != BestmixFormulaMaterialConstraintType.AmountExternalSum.Name)
            {
                factor = MaterialFactor(totalConcentrate, await getDryMatterAndReference(concentrateTypedId, materialConstraint.MaterialTypedId, false), constraintTypeName, total, totalDM, totalRef);
                constraintTypeName = constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteConcentrate.Name ? BestmixFormulaMaterialConstraintType.Absolute.Name : BestmixFormulaMaterialConstraintType.Amount.Name;
            }

            // The bounds are nullable, so a null bound stays null after multiplying.
            materialConstraint.Minimum = materialConstraint.Minimum * factor;
            materialConstraint.Maximum = materialConstraint.Maximum * factor;
            materialConstraint.RootMinimum = materialConstraint.RootMinimum * factor;
            materialConstraint.RootMaximum = materialConstraint.RootMaximum * factor;

            materialConstraint.ConstraintTypeName = constraintTypeName;
            materialConstraint.IsConcentrate = false;

            // Lower and upper limits follow the snapshot rule in
            // FillMaterialConstraintLowerUpperLimit, not the plain scaling applied to the bounds
            // above.
            FillMaterialConstraintLowerUpperLimit(materialConstraint, factor, concentrateExistingConstraints);
        }

        SharedFormulaHelper.ConvertAmount2AmountRecipe(concentrateRecipe);
    }

    /// <summary>
    /// There are three cases. When the setting overwrites limits, they are scaled like the bounds.
    /// Otherwise the old recipe's constraint for the same material supplies the limits and limit
    /// type. The snapshot holds only Amount and AmountRecipe constraints, so any other material
    /// gets no limits.
    /// </summary>
    private void FillMaterialConstraintLowerUpperLimit(MaterialConstraint materialConstraint, double factor, ConcentrateRecipeExistingConstraints concentrateExistingConstraints)
    {
        if (concentrateExistingConstraints.OverwriteLowerUpperLimitWhenUpdatingConcentrate)
        {
            // Calc lower/upper limit from concentrate ingredients and ration
            materialConstraint.LowerLimit = materialConstraint.LowerLimit * factor;
            materialConstraint.UpperLimit = materialConstraint.UpperLimit * factor;
        }
        else if (concentrateExistingConstraints.MaterialConstraintsByMaterialTypedId.TryGetValue(materialConstraint.MaterialTypedId, out var originalMaterialConstraint))
        {
            // Retrieve lower/upper limit from existing concentrate recipe
            materialConstraint.LowerLimit = originalMaterialConstraint.LowerLimit;
            materialConstraint.UpperLimit = originalMaterialConstraint.UpperLimit;
            materialConstraint.LimitTypeId = originalMaterialConstraint.LimitTypeId;
        }
        else
        {
            // No limit
            materialConstraint.LowerLimit = null;
            materialConstraint.UpperLimit = null;
        }
    }

    /// <summary>
    /// Gathers the recipes reachable from the concentrate, then takes the ration's main-material
    /// constraints whose formula is one of them. It clones them, applies the recipe id swap and
    /// removes duplicates. Each one is rescaled with the ration's reference nutrient (true) and
    /// retyped as Amount.
    /// </summary>
    private async Task SetMainMaterialConstraints(Formula mainFormula, Recipe concentrate, Recipe concentrateRecipe, double totalBasis, double totalBasisDM, double totalConcentrate, double totalConcentrateDM, double totalRef, Func<NorrorelTypedId, NorrorelTypedId, bool, Task<Tuple<double, double>>> getDryMatterAndReference, ConcentrateRecipeExistingConstraints concentrateExistingConstraints)
    {
        concentrateRecipe.MainMaterialConstraints.Clear();
        var total = totalBasis + totalConcentrate;
        var totalDM = totalBasisDM + totalConcentrateDM;
        HashSet<NorrorelTypedId> includedFormulas = new();
        // Fills includedFormulas with every recipe-base material reachable from the concentrate's
        // material constraints.
        DetermineIncludedRecipes(mainFormula, concentrate, includedFormulas);

        var recipesIncluded = (from x in mainFormula.MainMaterialConstraints where includedFormulas.Contains(x.FormulaTypedId) select x);
        var mainMaterialConstraints = recipesIncluded.ToList().Clone();
        foreach (var item in mainMaterialConstraints.Where(x => x.FormulaTypeName.IsRecipe()))
        {
            var child = Entity.GetSelfOrInclude(item.FormulaTypedId);
            if (child.CloneFromId != 0)
                item.FormulaId = child.CloneFromId;
        }

        // DistinctBy keeps the first constraint for each DomainKey. Two constraints can share a
        // key once the clone ids have been swapped.
        concentrateRecipe.MainMaterialConstraints.AddRange(mainMaterialConstraints.DistinctBy(x => x.DomainKey));

        foreach (var mainMaterialConstraint in concentrateRecipe.MainMaterialConstraints)
        {
            var factor = MaterialFactor(totalConcentrate, await getDryMatterAndReference(mainMaterialConstraint.FormulaTypedId, mainMaterialConstraint.MaterialTypedId, true), mainMaterialConstraint.ConstraintTypeName, total, totalDM, totalRef);

            mainMaterialConstraint.Minimum = mainMaterialConstraint.Minimum * factor;
            mainMaterialConstraint.Maximum = mainMaterialConstraint.Maximum * factor;
            mainMaterialConstraint.RootMinimum = mainMaterialConstraint.RootMinimum * factor;
            mainMaterialConstraint.RootMaximum = mainMaterialConstraint.RootMaximum * factor;

            mainMaterialConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;

            // When limits are not overwritten, they are cleared here so that
            // RetrieveConcentrateMainMaterialConstraintsLowerUpperLimits can fill them only from
            // the old recipe.
            if (concentrateExistingConstraints.OverwriteLowerUpperLimitWhenUpdatingConcentrate)
            {
                // Calc lower/upper limit from concentrate ingredients and ration
                mainMaterialConstraint.LowerLimit = mainMaterialConstraint.LowerLimit * factor;
                mainMaterialConstraint.UpperLimit = mainMaterialConstraint.UpperLimit * factor;
            }
            else
            {
                // Clear lower/upper limit (they will be overwritten with existing concentrate lower/upper limits in RetrieveConcentrateMainMaterialConstraintsLowerUpperLimits)
                mainMaterialConstraint.LowerLimit = null;
                mainMaterialConstraint.UpperLimit = null;
            }
        }


        // Also retrieve limits in case the ration doesn't have the lower/upper limit defined, but the concentrate does
        RetrieveConcentrateMainMaterialConstraintsLowerUpperLimits(mainFormula, concentrateRecipe, concentrateExistingConstraints);
    }

    /// <summary>
    /// Does nothing when limits are overwritten. Otherwise each old main-material constraint either
    /// gives its limits to the matching new constraint, or is added again as an Amount constraint.
    /// It is added again only when the ration includes that formula and the formula still has a
    /// material constraint for that material. Old constraints that meet neither condition are
    /// dropped.
    /// </summary>
    private void RetrieveConcentrateMainMaterialConstraintsLowerUpperLimits(Formula mainFormula, Recipe concentrateRecipe, ConcentrateRecipeExistingConstraints concentrateExistingConstraints)
    {
        if (concentrateExistingConstraints.OverwriteLowerUpperLimitWhenUpdatingConcentrate)
            return;

        // DistinctBy before ToDictionary keeps the first sub-formula for each DatabaseId, so
        // repeated ids do not throw.
        var includedRecipesByMaterialId = mainFormula.IncludedSubFormulas.DistinctBy(x => x.DatabaseId).ToDictionary(x => x.DatabaseId);

        foreach (var ((formulaTypedId, materialTypedId), oldConstraint) in concentrateExistingConstraints.MainMaterialConstraintsByFormulaTypedIdMaterialTypedId)
        {
            var mainMaterialConstraint = concentrateRecipe.MainMaterialConstraints.Find(materialTypedId, false, formulaTypedId);
            if (mainMaterialConstraint != null)
            {
                mainMaterialConstraint.LowerLimit = oldConstraint.LowerLimit;
                mainMaterialConstraint.UpperLimit = oldConstraint.UpperLimit;
            }
            else if (includedRecipesByMaterialId.TryGetValue(formulaTypedId.Id, out var formula) && formula.MaterialConstraints.Find(materialTypedId, false) != null)
            {
                // It can happen that the concentrate recipe is updated because an ingredient is added or changed. Some of the main 
                // material constraints will have disappeared because of this, so only get the limits from those that are valid
                var constraint = new MainMaterialConstraint(materialTypedId, false, formulaTypedId);
                constraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;
                constraint.LowerLimit = oldConstraint.LowerLimit;
                constraint.UpperLimit = oldConstraint.UpperLimit;
                concentrateRecipe.MainMaterialConstraints.Add(constraint);
            }
        }
    }

    /// <summary>
    /// Depth-first walk over recipe-base material constraints. HashSet.Add returns false for an id
    /// already seen, so each sub-recipe is expanded only once, even if several recipes include it.
    /// Example: the concentrate includes A and A includes B, which gives {A, B}.
    /// </summary>
    private void DetermineIncludedRecipes(Formula mainFormula, RecipeBase formula, HashSet<NorrorelTypedId> includedFormulas)
    {
        foreach (var item in formula.MaterialConstraints.Where(x => x.IsRecipeBase))
        {
            if (includedFormulas.Add(item.MaterialTypedId))
            {
                var child = mainFormula.GetSubFormula(item.MaterialTypedId);
                DetermineIncludedRecipes(mainFormula, child, includedFormulas);
            }
        }
    }

    /// <summary>
    /// Only ration material infos flagged IsConcentrate are copied. They are rebuilt as new
    /// MaterialInfo objects, and then the recipe id swap is applied.
    /// </summary>
    private void SetIntegerConstraints(Formula mainFormula, Recipe concentrateRecipe)
    {
        concentrateRecipe.FormulaMaterialInfos.Clear();
        concentrateRecipe.FormulaMaterialInfos.AddRange(mainFormula.FormulaMaterialInfos.Where(x => x.IsConcentrate).Select(x => new MaterialInfo(x.MaterialTypedId, false) { ProductionMinimum = x.ProductionMinimum, StepValue = x.StepValue }));
        ReplaceClones(concentrateRecipe.FormulaMaterialInfos);
    }

    /// <summary>
    /// Keeps restricted external constraints that have a cached definition with the same Id, since
    /// the join drops any without one. Sum constraints are shifted by the basis contribution. Ratio
    /// constraints are copied unchanged only when the basis adds nothing to either side, and
    /// everything else is dropped.
    /// </summary>
    private async Task SetExternalConstraints(Formula mainFormula, Recipe concentrateRecipe, double totalBasis, double totalBasisDM, double totalConcentrate, double totalConcentrateDM, double totalRef, List<CompositionValueWithCustomerSite> unmixedComposition, HasMinMaxLowerUpperLimit hasMinMaxLowerUpperLimit)
    {
        concentrateRecipe.ExternalMaterialConstraints.Clear();
        var total = totalBasis + totalConcentrate;
        var totalDM = totalBasisDM + totalConcentrateDM;

        var externalMaterialConstraints = mainFormula.ExternalMaterialConstraints.Where(hasMinMaxLowerUpperLimit.HasRestriction).ToList();
        var externalConstraints = await BusinessServices.DomainObjectCache.Cache<ExternalConstraint>(true);
        var externalConstraintByConstraintTypeName =
            from extraMaterialConstraint in externalMaterialConstraints
            join x in externalConstraints on extraMaterialConstraint.Id equals x.Id
            select new { ExternalMaterialConstraint = extraMaterialConstraint, ExternalConstraint = x };
        foreach (var data in externalConstraintByConstraintTypeName)
        {
            var copyNeeded = false;
            var externalMaterialConstraint = data.ExternalMaterialConstraint.Clone();
            double numerators = 0.0;
            double denominators = 0.0;
            if (externalMaterialConstraint.ConstraintTypeName != BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name)
            {
                // Numerators = Σ Factor × Value over definition entries that match a
                // non-concentrate unmixed row by Id and material type. Example: factors 1 and 2
                // with values 3 and 0.5 give 4. Denominators are computed only for Ratio types and
                // are 0 otherwise.
                numerators = (from x in (from y in data.ExternalConstraint.Constraints.NumeratorConstraints join z in (from y in unmixedComposition where !y.IsConcentrate select y) on new {y.Id, y.MaterialTypeName} equals new {z.Id, z.MaterialTypeName} select new {ExtraConstraintValue = y, CompositionValueWithCustomerSite = z}) select x.ExtraConstraintValue.Factor * (x.CompositionValueWithCustomerSite.Value ?? 0)).Sum();
                
                denominators = externalMaterialConstraint.ExtraConstraintTypeName != BestmixExternalMaterialConstraintType.Ratio.Name ? 0.0 : (from x in (from y in data.ExternalConstraint.Constraints.DenominatorConstraints join z in (from y in unmixedComposition where !y.IsConcentrate select y) on new { y.Id, y.MaterialTypeName } equals new { z.Id, z.MaterialTypeName } select new { ExtraConstraintValue = y, CompositionValueWithCustomerSite = z }) select x.ExtraConstraintValue.Factor * (x.CompositionValueWithCustomerSite.Value ?? 0)).Sum();
            }

            if (externalMaterialConstraint.ExtraConstraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name)
            {
                // A Sum is carried over when its effective maximum is 0 or its type is Absolute,
                // AmountMain or AmountConcentrate. Any other Sum is dropped.
                if (hasMinMaxLowerUpperLimit.ActualMaximum(externalMaterialConstraint) == 0.0 || externalMaterialConstraint.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.Absolute.Name || externalMaterialConstraint.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountMain.Name || externalMaterialConstraint.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name)
                {
                    var factor = MaterialFactor(totalConcentrate, new Tuple<double, double>(0.0, 0.0), externalMaterialConstraint.ConstraintTypeName, total, totalDM, totalRef);
                    // Each bound becomes bound × factor − numerators / totalConcentrate. Example
                    // for AmountMain with total 25, concentrate 5 and numerators 0.5: maximum 0.3
                    // becomes 0.3 × 5 − 0.1 = 1.4. AmountConcentrate has a factor of 1 and skips
                    // the numerators, so its bounds stay as they were.
                    externalMaterialConstraint.Minimum = externalMaterialConstraint.Minimum * factor - numerators / totalConcentrate;
                    externalMaterialConstraint.Maximum = externalMaterialConstraint.Maximum * factor - numerators / totalConcentrate;
                    externalMaterialConstraint.LowerLimit = externalMaterialConstraint.LowerLimit * factor - numerators / totalConcentrate;
                    externalMaterialConstraint.UpperLimit = externalMaterialConstraint.UpperLimit * factor - numerators / totalConcentrate;

                    externalMaterialConstraint.ConstraintTypeName = BestmixFormulaExtraMaterialConstraintType.AmountMain.Name;
                    copyNeeded = true;
                }
            }

            if (externalMaterialConstraint.ExtraConstraintTypeName == BestmixExternalMaterialConstraintType.Ratio.Name)
            {
                // A ratio cannot be rescaled, so it is carried over only if no basis material
                // contributes to its numerator or denominator.
                if (numerators == 0.0 && denominators == 0.0)
                {
                    copyNeeded = true;
                }
            }

            if (copyNeeded)
            {
                concentrateRecipe.ExternalMaterialConstraints.Add(externalMaterialConstraint);
            }
        }
    }

    /// <summary>
    /// Like SetExternalConstraints, but it reads the ration's own internal constraints and
    /// numerator entries flagged IsConcentrate never count. Ratio constraints are considered even
    /// when they have no restriction. MainComb constraints are reduced by the number of basis
    /// materials already present.
    /// </summary>
    private void SetInternalConstraints(Formula mainFormula, Recipe concentrateRecipe, double totalBasis, double totalBasisDM, double totalConcentrate, double totalConcentrateDM, double totalRef, List<CompositionValueWithCustomerSite> unmixedComposition, HasMinMaxLowerUpperLimit hasMinMaxLowerUpperLimit)
    {
        concentrateRecipe.InternalMaterialConstraints.Clear();
        var total = totalBasis + totalConcentrate;
        var totalDM = totalBasisDM + totalConcentrateDM;

        foreach (var data in mainFormula.InternalMaterialConstraints.Where(x => x.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.Ratio.Name || hasMinMaxLowerUpperLimit.HasRestriction(x)).ToList())
        {
            var copyNeeded = false;
            var internalMaterialConstraint = data.Clone();
            double numerators = 0.0;
            double denominators = 0.0;
            if (internalMaterialConstraint.ConstraintTypeName != BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name)
            {
                // For MainComb the numerators are forced to 0, because that type is adjusted by a
                // count further down and not by amounts.
                numerators = internalMaterialConstraint.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.MainComb.Name ? 0.0 : (from x in (from y in internalMaterialConstraint.Constraints.NumeratorConstraints where !y.IsConcentrate join z in (from y in unmixedComposition where !y.IsConcentrate select y) on new {y.Id, y.MaterialTypeName} equals new {z.Id, z.MaterialTypeName} select new {ExtraConstraintValue = y, CompositionValueWithCustomerSite = z}) select x.ExtraConstraintValue.Factor * (x.CompositionValueWithCustomerSite.Value ?? 0)).Sum();
                denominators = internalMaterialConstraint.ExtraConstraintTypeName != BestmixInternalMaterialConstraintType.Ratio.Name ? 0.0 : (from x in (from y in internalMaterialConstraint.Constraints.DenominatorConstraints where !y.IsConcentrate join z in (from y in unmixedComposition where !y.IsConcentrate select y) on new {y.Id, y.MaterialTypeName} equals new {z.Id, z.MaterialTypeName} select new {ExtraConstraintValue = y, CompositionValueWithCustomerSite = z}) select x.ExtraConstraintValue.Factor * (x.CompositionValueWithCustomerSite.Value ?? 0)).Sum();
            }

            if (internalMaterialConstraint.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.Sum.Name)
            {
                if (hasMinMaxLowerUpperLimit.ActualMaximum(internalMaterialConstraint) == 0.0 || internalMaterialConstraint.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.Absolute.Name || internalMaterialConstraint.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountMain.Name || internalMaterialConstraint.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name)
                {
                    var factor = MaterialFactor(totalConcentrate, new Tuple<double, double>(0.0, 0.0), internalMaterialConstraint.ConstraintTypeName, total, totalDM, totalRef);
                    internalMaterialConstraint.Minimum = internalMaterialConstraint.Minimum * factor - numerators / totalConcentrate;
                    internalMaterialConstraint.Maximum = internalMaterialConstraint.Maximum * factor - numerators / totalConcentrate;
                    internalMaterialConstraint.LowerLimit = internalMaterialConstraint.LowerLimit * factor - numerators / totalConcentrate;
                    internalMaterialConstraint.UpperLimit = internalMaterialConstraint.UpperLimit * factor - numerators / totalConcentrate;

                    internalMaterialConstraint.ConstraintTypeName = BestmixFormulaExtraMaterialConstraintType.AmountMain.Name;
                    copyNeeded = true;
                }
            }

            if (internalMaterialConstraint.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.Ratio.Name)
            {
                if (numerators == 0.0 && denominators == 0.0)
                {
                    copyNeeded = true;
                }
            }

            if (internalMaterialConstraint.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.MainComb.Name)
            {
                // mainCombTotal sums every unmixed row, concentrate rows included. When it is 0
                // the count is 0 and the bounds stay unchanged.
                var mainCombTotal = unmixedComposition.Sum(x => x.Value ?? 0);

                // Counts the non-concentrate numerator materials whose share of mainCombTotal is
                // at least 0.00001. Example: minimum 3 and maximum 5 with two such materials
                // become 1 and 3. A minimum of 2 would drop to 0, which is below 0.5, so it is set
                // to null.
                var countByMaterialTypedId = mainCombTotal == 0 ? 0 : (from x in (from y in internalMaterialConstraint.Constraints.NumeratorConstraints where !y.IsConcentrate join z in (from y in unmixedComposition where !y.IsConcentrate select y) on new {y.Id, y.MaterialTypeName} equals new {z.Id, z.MaterialTypeName} select new {ExtraConstraintValue = y, CompositionValueWithCustomerSite = z}) select x.CompositionValueWithCustomerSite).Where(x => (x.Value ?? 0) / mainCombTotal >= 0.00001).Count();
                internalMaterialConstraint.Minimum -= countByMaterialTypedId;
                if (internalMaterialConstraint.Minimum < 0.5)
                    internalMaterialConstraint.Minimum = null;
                internalMaterialConstraint.Maximum -= countByMaterialTypedId;
                internalMaterialConstraint.LowerLimit -= countByMaterialTypedId;
                if (internalMaterialConstraint.LowerLimit < 0.5)
                    internalMaterialConstraint.LowerLimit = null;
                internalMaterialConstraint.UpperLimit -= countByMaterialTypedId;
                // The constraint is kept only if some bound remains in force after subtracting the
                // count.
                if (internalMaterialConstraint.Minimum > 0.0 || internalMaterialConstraint.Maximum != null || internalMaterialConstraint.LowerLimit > 0.0 || internalMaterialConstraint.UpperLimit != null)
                    copyNeeded = true;
            }

            // Numerator entries flagged IsConcentrate are removed from the copy before it is
            // added. If no numerator entries remain, the constraint is dropped even though
            // copyNeeded is true. Denominator entries are left exactly as cloned.
            if (copyNeeded)
            {
                // make sure no concentrate constraints are taken into account
                internalMaterialConstraint.Constraints.NumeratorConstraints.RemoveRange(internalMaterialConstraint.Constraints.NumeratorConstraints.Where(y => y.IsConcentrate).ToList());
                if (internalMaterialConstraint.Constraints.NumeratorConstraints.Any())
                {
                    internalMaterialConstraint.Constraints.NumeratorConstraints.ForEach(y => y.IsConcentrate = false);
                    ReplaceClones(internalMaterialConstraint.Constraints.NumeratorConstraints);
                    concentrateRecipe.InternalMaterialConstraints.Add(internalMaterialConstraint);
                }
            }
        }
    }

    /// <summary>
    /// Considers only the ration's concentrate-flagged consolidated constraints that have a
    /// restriction. Those with an effective maximum of 0, or of type Absolute or AmountMain, are
    /// always carried over. DM and Ref types are carried over only when one analysis value fits
    /// every matching unmixed row, and all others are dropped.
    /// </summary>
    private void SetConsolidatedMaterialConstraints(Formula mainFormula, Recipe concentrateRecipe, double totalBasis, double totalBasisDM, double totalConcentrate, double totalConcentrateDM, double totalRef, List<IngredientAnalysisValues> analyses, List<CompositionValueWithCustomerSite> unmixedComposition, HasMinMaxLowerUpperLimit hasMinMaxLowerUpperLimit)
    {
        concentrateRecipe.ConsolidatedMaterialConstraints.Clear();
        var total = totalBasis + totalConcentrate;
        var totalDM = totalBasisDM + totalConcentrateDM;

        foreach (var data in mainFormula.ConsolidatedMaterialConstraints.Where(x => x.IsConcentrate && hasMinMaxLowerUpperLimit.HasRestriction(x)).ToList())
        {
            var materialConstraint = data.Clone();
         
            var copyNeeded = hasMinMaxLowerUpperLimit.ActualMaximum(materialConstraint) == 0.0 || materialConstraint.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name || materialConstraint.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name;
            var analysisValue = 0.0;
            if (!copyNeeded)
            {
                if (materialConstraint.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM.Name || materialConstraint.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef.Name || materialConstraint.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain.Name || materialConstraint.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain.Name)
                {
                    // DM types read the dry-matter nutrient and Ref types read the ration's
                    // reference nutrient. A null id becomes 0.
                    var nutrientId = (materialConstraint.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM.Name || materialConstraint.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain.Name ? BusinessServices.ApplicationSettings.SystemNutrientDryMatterId : mainFormula.ReferenceNutrientId) ?? 0;
                    // A left join on Id, customer and site: rows with no analysis produce an empty
                    // AnalysisValue, whose ValueOnProduct of null counts as 0. Unmixed rows are
                    // matched to the constraint by Id alone.
                    var analysisValues = (from y in unmixedComposition where y.Id == data.Id join z in analyses on new {y.Id, y.CustomerId, y.SiteId} equals new {Id = z.IngredientId, z.CustomerId, z.SiteId} into analysisValueWithCustomerSiteEmptyable from analysisValueWithCustomerSite in analysisValueWithCustomerSiteEmptyable.DefaultIfEmpty() select analysisValueWithCustomerSite?.Analysis.GetByNutrientId(nutrientId) ?? new Domain.Blobs.AnalysisValue()).ToList();
                    analysisValue = analysisValues.FirstOrDefault()?.ValueOnProduct ?? 0.0;

                    // The constraint is copied only if every row's value is within 0.000001 of the
                    // first row's value. All returns true on an empty list, so a material with no
                    // rows is copied with analysisValue 0.
                    copyNeeded = analysisValues.All(y => Math.Abs((y.ValueOnProduct ?? 0.0) - analysisValue) < 0.000001);
                }
            }

            if (copyNeeded)
            {
                // The single analysis value serves as both the dry-matter and the reference value,
                // because only one of the two is read for a given constraint type.
                var factor = MaterialFactor(totalConcentrate, new Tuple<double, double>(analysisValue, analysisValue), materialConstraint.ConstraintTypeName, total, totalDM, totalRef);
                materialConstraint.Minimum = materialConstraint.Minimum * factor;
                materialConstraint.Maximum = materialConstraint.Maximum * factor;
                materialConstraint.LowerLimit = materialConstraint.LowerLimit * factor;
                materialConstraint.UpperLimit = materialConstraint.UpperLimit * factor;
                materialConstraint.RootMinimum = materialConstraint.RootMinimum * factor;
                materialConstraint.RootMaximum = materialConstraint.RootMaximum * factor;

                materialConstraint.ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name;
                materialConstraint.IsConcentrate = false;
            }

            if (copyNeeded)
            {
                concentrateRecipe.ConsolidatedMaterialConstraints.Add(materialConstraint);
            }
        }
    }


    /// <summary>
    /// Clears the nutrient constraints, then fills them from concentrate constraints, then from
    /// total constraints, then builds the ratio constraints. The limits from the old recipe are
    /// restored last, so they are not replaced by merged limits.
    /// </summary>
    private async Task SetNutrientConstraints(Formula mainFormula, Recipe concentrateRecipe, double totalBasis, double totalConcentrate, Dictionary<int, Nutrient> dicNutrients, HasMinMaxLowerUpperLimit hasMinMaxLowerUpperLimit, ConcentrateRecipeExistingConstraints concentrateExistingConstraints)
    {
        concentrateRecipe.NutrientConstraints.Clear();
        SetNutrientConstraintsConcentrate(mainFormula, concentrateRecipe, totalConcentrate, dicNutrients, hasMinMaxLowerUpperLimit, concentrateExistingConstraints.OverwriteLowerUpperLimitWhenUpdatingConcentrate);
        await SetNutrientConstraintsTotal(mainFormula, concentrateRecipe, totalBasis, totalConcentrate, dicNutrients, hasMinMaxLowerUpperLimit, concentrateExistingConstraints.OverwriteLowerUpperLimitWhenUpdatingConcentrate);
        await SetNutrientRatioConstraints(mainFormula, concentrateRecipe, totalConcentrate, dicNutrients, hasMinMaxLowerUpperLimit, concentrateExistingConstraints.OverwriteLowerUpperLimitWhenUpdatingConcentrate);

        // Also retrieve limits in case the ration doesn't have the lower/upper limit defined, but the concentrate does
        RetrieveConcentrateNutrientLowerUpperLimits(concentrateRecipe, concentrateExistingConstraints);
    }

    /// <summary>
    /// Does nothing when limits are overwritten. Otherwise each old nutrient or ratio constraint
    /// passes its limits to the matching new constraint. If there is no match, a new constraint is
    /// created that carries only the limits, with no minimum or maximum.
    /// </summary>
    private void RetrieveConcentrateNutrientLowerUpperLimits(Recipe concentrateRecipe, ConcentrateRecipeExistingConstraints concentrateExistingConstraints)
    {
        if (concentrateExistingConstraints.OverwriteLowerUpperLimitWhenUpdatingConcentrate)
            return;

        // Nutrient constraints
        foreach (var oldConstraint in concentrateExistingConstraints.NutrientConstraints)
        {
            var nutrientConstraint = GetOrCreateNutrientConstraint(concentrateRecipe, oldConstraint.NutrientId, oldConstraint.ConstraintTypeName);
            nutrientConstraint.LowerLimit = oldConstraint.LowerLimit;
            nutrientConstraint.UpperLimit = oldConstraint.UpperLimit;
            nutrientConstraint.LimitTypeId = oldConstraint.LimitTypeId;
        }

        // Ratio constraints
        foreach (var oldConstraint in concentrateExistingConstraints.ConcentrateRatioConstraints)
        {
            var concentrateRatioConstraint = GetOrCreateConcentrateRatioConstraint(concentrateRecipe, oldConstraint.NutrientId, oldConstraint.NumeratorNutrientId, oldConstraint.DenominatorNutrientId, oldConstraint.ConstraintTypeName);
            concentrateRatioConstraint.LowerLimit = oldConstraint.LowerLimit;
            concentrateRatioConstraint.UpperLimit = oldConstraint.UpperLimit;
        }
    }

    /// <summary>
    /// Takes the ration's concentrate nutrient constraints. Absolute ones are divided by
    /// totalConcentrate and stored as OnProduct, except ratio nutrients, which use a factor of 1.
    /// Example: an absolute maximum of 50 with a concentrate of 5 gives 10. OnProduct, OnDM and
    /// OnRef are copied as they are, and other types are ignored.
    /// </summary>
    private void SetNutrientConstraintsConcentrate(Formula mainFormula, Recipe concentrateRecipe, double totalConcentrate, Dictionary<int, Nutrient> dicNutrients, HasMinMaxLowerUpperLimit hasMinMaxLowerUpperLimit, bool storeLimits)
    {
        mainFormula.ConcentrateNutrientConstraints.Where(hasMinMaxLowerUpperLimit.HasRestriction).ForEach(x =>
        {
            switch (x.ConstraintTypeName)
            {
                case "Absolute":
                    // Absolute constraints on a nutrient id missing from the cache are skipped.
                    if (dicNutrients.GetValueForKey(x.NutrientId) is { } nutrient)
                    {
                        var factor = nutrient.IsRatio ? 1 : totalConcentrate;
                        var newNutrientConstraint = GetOrCreateNutrientConstraint(concentrateRecipe, x.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name);
                        SetMinimum(newNutrientConstraint, x.Minimum / factor);
                        SetMaximum(newNutrientConstraint, x.Maximum / factor);
                        SetLowerLimit(newNutrientConstraint, x.LowerLimit / factor, storeLimits);
                        SetUpperLimit(newNutrientConstraint, x.UpperLimit / factor, storeLimits);
                    }
                    break;
                case "OnProduct":
                case "OnDM":
                case "OnRef":
                    var newConstraint = GetOrCreateNutrientConstraint(concentrateRecipe, x.NutrientId, x.ConstraintTypeName);
                    SetMinimum(newConstraint, x.Minimum);
                    SetMaximum(newConstraint, x.Maximum);
                    SetLowerLimit(newConstraint, x.LowerLimit, storeLimits);
                    SetUpperLimit(newConstraint, x.UpperLimit, storeLimits);
                    break;
            }
        });
    }

    /// <summary>
    /// For non-ratio nutrients: concentrate bound = (bound × factor − basis nutrient amount) /
    /// totalConcentrate, where the factor is total for OnProduct and OnDM and 1 for Absolute.
    /// Example: OnProduct minimum 10, total 25, basis amount 150 and concentrate 5 give (250 − 150)
    /// / 5 = 20. InConcentrate bounds are copied unchanged as OnProduct.
    /// </summary>
    private async Task SetNutrientConstraintsTotal(Formula mainFormula, Recipe concentrateRecipe, double totalBasis, double totalConcentrate, Dictionary<int, Nutrient> dicNutrients, HasMinMaxLowerUpperLimit hasMinMaxLowerUpperLimit, bool storeLimits)
    {
        var total = totalBasis + totalConcentrate;
        var nutrientConstraints = mainFormula.NutrientConstraints.Where(hasMinMaxLowerUpperLimit.HasRestriction);
        foreach (var nutrientConstraint in nutrientConstraints)
        {
            switch (nutrientConstraint.ConstraintTypeName)
            {
                //only apply correction on Absolute, OnProduct, OnDM
                case "Absolute":
                case "OnProduct":
                case "OnDM":
                    // OnDM constraints on nutrients that RecalculateDryMatter flags are skipped
                    // here. SetNutrientRatioConstraints handles them instead, with dry matter as
                    // the denominator.
                    if (dicNutrients.GetValueForKey(nutrientConstraint.NutrientId) is { } nutrient && !nutrient.IsRatio && !(nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name && AnalysisCalculator.RecalculateDryMatter(nutrient, BusinessServices.ApplicationSettings.SystemNutrientDryMatterId ?? 0, BusinessServices.ApplicationSettings.SystemNutrientMoistureId ?? 0)))
                    {
                        // BasisAnalysis is awaited for each constraint and runs the basis
                        // calculation whenever the ration's CalculateBasisAnalysis flag is false.
                        var nutrientBasis = (await BasisAnalysis()).GetByNutrientId(nutrientConstraint.NutrientId)?.ValueAbsolute ?? 0;
                        var factor = nutrientConstraint.ConstraintTypeName != BestmixFormulaNutrientValueType.Absolute.Name ? total : 1.0;
                        var newNutrientConstraint = GetOrCreateNutrientConstraint(concentrateRecipe, nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name ? BestmixFormulaNutrientValueType.OnProduct.Name : nutrientConstraint.ConstraintTypeName);
                        SetMinimum(newNutrientConstraint, (nutrientConstraint.Minimum * factor - nutrientBasis) / totalConcentrate);
                        SetMaximum(newNutrientConstraint, (nutrientConstraint.Maximum * factor - nutrientBasis) / totalConcentrate);
                        SetLowerLimit(newNutrientConstraint, (nutrientConstraint.LowerLimit * factor - nutrientBasis) / totalConcentrate, storeLimits);
                        SetUpperLimit(newNutrientConstraint, (nutrientConstraint.UpperLimit * factor - nutrientBasis) / totalConcentrate, storeLimits);
                    }

                    break;
                case "InConcentrate":
                    var openConstraint = GetOrCreateNutrientConstraint(concentrateRecipe, nutrientConstraint.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name);
                    SetMinimum(openConstraint, nutrientConstraint.Minimum);
                    SetMaximum(openConstraint, nutrientConstraint.Maximum);
                    SetLowerLimit(openConstraint, nutrientConstraint.LowerLimit, storeLimits);
                    SetUpperLimit(openConstraint, nutrientConstraint.UpperLimit, storeLimits);
                    break;
            }
        }
    }


    /// <summary>
    /// Builds ratio constraints from the ration's restricted nutrient constraints, leaving out
    /// InConcentrate. Ratio nutrients use the numerator, denominator and multiplier parsed from
    /// their expression. OnDM uses dry matter as the denominator only for nutrients that
    /// RecalculateDryMatter flags, and OnRef uses the ration's reference nutrient and value.
    /// Absolute and OnProduct on plain nutrients leave the denominator null and produce no ratio
    /// constraint.
    /// </summary>
    private async Task SetNutrientRatioConstraints(Formula mainFormula, Recipe concentrateRecipe, double totalConcentrate, Dictionary<int, Nutrient> dicNutrients, HasMinMaxLowerUpperLimit hasMinMaxLowerUpperLimit, bool storeLimits)
    {
        concentrateRecipe.ConcentrateRatioConstraints.Clear();

        var nutrientConstraints = mainFormula.NutrientConstraints.Where(hasMinMaxLowerUpperLimit.HasRestriction);
        var nutrientExpressionHelper = new NutrientExpressionHelper(BusinessServices);
        foreach (var nutrientConstraint in nutrientConstraints)
        {
            if (nutrientConstraint.ConstraintTypeName != BestmixFormulaNutrientValueType.InConcentrate.Name)
            {
                if (dicNutrients.GetValueForKey(nutrientConstraint.NutrientId) is { } nutrient)
                {
                    int? nutrientId = default;
                    int? denominatorNutrientId = default;
                    double? multiplicationFactor = default;
                    string constraintTypeName = null;
                    int? numeratorNutrientId;
                    if (nutrient.IsRatio)
                    {
                        // ParseFixedExpression is called before nutrient.Ratio is read, so the
                        // numerator, denominator and multiplier below come from the parsed
                        // expression.
                        nutrientExpressionHelper.ParseFixedExpression(nutrient);
                        nutrientId = nutrient.Id;
                        numeratorNutrientId = nutrient.Ratio.NumeratorNutrientId;
                        denominatorNutrientId = nutrient.Ratio.DenominatorNutrientId;
                        multiplicationFactor = nutrient.Ratio.MultiplicationFactor;
                        constraintTypeName = BestmixFormulaNutrientValueType.OnProduct.Name;
                    }
                    else
                    {
                        numeratorNutrientId = nutrientConstraint.NutrientId;
                        nutrientId = nutrientConstraint.NutrientId;
                        constraintTypeName = nutrientConstraint.ConstraintTypeName;

                        switch (nutrientConstraint.ConstraintTypeName)
                        {
                            case "OnDM":
                                if (AnalysisCalculator.RecalculateDryMatter(nutrient, BusinessServices.ApplicationSettings.SystemNutrientDryMatterId ?? 0, BusinessServices.ApplicationSettings.SystemNutrientMoistureId ?? 0))
                                {
                                    denominatorNutrientId = BusinessServices.ApplicationSettings.SystemNutrientDryMatterId;
                                }

                                multiplicationFactor = 1.0;
                                break;
                            case "OnRef":
                                denominatorNutrientId = mainFormula.ReferenceNutrientId;
                                multiplicationFactor = mainFormula.ReferenceNutrientValue;
                                break;
                        }
                    }


                    // A ratio constraint is created only when all three ids are known. This
                    // excludes, for example, an OnRef constraint on a ration without a reference
                    // nutrient.
                    if (nutrientId != null && denominatorNutrientId != null && numeratorNutrientId != null)
                    {
                        var newConstraint = GetOrCreateConcentrateRatioConstraint(concentrateRecipe, nutrientId.Value, numeratorNutrientId.Value, denominatorNutrientId.Value, constraintTypeName);
                        newConstraint.MultiplicationFactor = multiplicationFactor;
                        var basis = await BasisAnalysis();
                        // Basis numerator and denominator amounts are given per unit of
                        // concentrate. The minimum and maximum are copied without rescaling, since
                        // they are ratios.
                        newConstraint.NumeratorBasisValue = (basis.GetByNutrientId(numeratorNutrientId.Value)?.ValueAbsolute ?? 0) / totalConcentrate;
                        newConstraint.DenominatorBasisValue = (basis.GetByNutrientId(denominatorNutrientId.Value)?.ValueAbsolute ?? 0) / totalConcentrate;
                        SetMinimum(newConstraint, nutrientConstraint.Minimum);
                        SetMaximum(newConstraint, nutrientConstraint.Maximum);
                        SetLowerLimit(newConstraint, nutrientConstraint.LowerLimit, storeLimits);
                        SetUpperLimit(newConstraint, nutrientConstraint.UpperLimit, storeLimits);
                    }
                }
            }
        }
    }

    #endregion


    /// <summary>
    /// Maps a constraint type to the multiplier that turns a ration-level bound into a
    /// concentrate-level one. Example: totalDM 14.5, dry matter 0.9 and concentrate 5 give an
    /// AmountDM factor of 14.5 / 0.9 / 5 ≈ 3.22. In double arithmetic a dry-matter or reference
    /// value of 0 gives an infinite factor, while an unknown type throws.
    /// </summary>
    private double MaterialFactor(double totalConcentrate, Tuple<double, double> dryMatterAndReference, string constraintTypeName, double total, double totalDM, double totalRef)
    {
        var factor = constraintTypeName switch
        {
            "Absolute" => 1 / (totalConcentrate),
            "AbsoluteDM" => 1 / (dryMatterAndReference.Item1) / totalConcentrate,
            "AbsoluteRef" => 1 / (dryMatterAndReference.Item2) / totalConcentrate,
            "AmountMain" => total / totalConcentrate,
            "Amount" => total / totalConcentrate,
            "AmountDM" => totalDM / (dryMatterAndReference.Item1) / totalConcentrate,
            "AmountDMMain" => totalDM / (dryMatterAndReference.Item1) / totalConcentrate,
            "AmountRef" => totalRef / (dryMatterAndReference.Item2) / totalConcentrate,
            "AmountRefMain" => totalRef / (dryMatterAndReference.Item2) / totalConcentrate,
            "AbsoluteConcentrate" => 1, // don't transform to concentrate
            "AmountConcentrate" => 1, // don't transform to concentrate
            "AmountExternalSum" => 1, // don't transform to concentrate
            _ => throw new Exception("Unknown constraint type " + constraintTypeName)
        };
        return factor;
    }

    /// <summary>
    /// A candidate constraint is built only to compute its DomainKey. An existing constraint with
    /// that key is returned, so ration constraints that map to the same nutrient and type merge
    /// into one. New constraints are added with Use set to true.
    /// </summary>
    private NutrientConstraint GetOrCreateNutrientConstraint(Recipe concentrateRecipe, int nutrientId, string constraintTypeName)
    {
        var newConstraint = new NutrientConstraint {NutrientId = nutrientId, ConstraintTypeName = constraintTypeName, Use = true};
        var existingConstraint = concentrateRecipe.NutrientConstraints.GetByDomainKey(newConstraint.DomainKey);
        if (existingConstraint == null)
        {
            concentrateRecipe.NutrientConstraints.Add(newConstraint);
            existingConstraint = newConstraint;
        }

        return existingConstraint;
    }

    /// <summary>
    /// Same get-or-create pattern as GetOrCreateNutrientConstraint, keyed by nutrient, numerator,
    /// denominator and type.
    /// </summary>
    private ConcentrateRatioConstraint GetOrCreateConcentrateRatioConstraint(Recipe concentrateRecipe, int nutrientId, int numeratorNutrientId, int denumeratorNutrientId, string constraintTypeName)
    {
        var newConstraint = new ConcentrateRatioConstraint {NutrientId = nutrientId, NumeratorNutrientId = numeratorNutrientId, DenominatorNutrientId = denumeratorNutrientId, ConstraintTypeName = constraintTypeName};
        var existingConstraint = concentrateRecipe.ConcentrateRatioConstraints.GetByDomainKey(newConstraint.DomainKey);
        if (existingConstraint == null)
        {
            concentrateRecipe.ConcentrateRatioConstraints.Add(newConstraint);
            existingConstraint = newConstraint;
        }

        return existingConstraint;
    }

    /// <summary>
    /// If the ration's CalculateBasisAnalysis flag is false, runs the ration basis-analysis shared
    /// function on Entity first. It then returns Entity.BasisAnalysis.
    /// </summary>
    private async Task<AnalysisValueCollection> BasisAnalysis()
    {
        if (!Entity.CalculateBasisAnalysis)
            await ExecuteSharedFunction(SharedFunction.RationCalculateBasisAnalysis, Entity);
        return Entity.BasisAnalysis;
    }

    /// <summary>
    /// A null value changes nothing, and otherwise the larger minimum wins. Comparing with a null
    /// Minimum is false, so the explicit null check lets the first value in. Example: an existing
    /// 10 with a new 12 gives 12, and a new 8 leaves 10.
    /// </summary>
    private void SetMinimum(IHasMinMaxLowerUpperLimit nutrientConstraint, double? value)
    {
        if (value != null && (value > nutrientConstraint.Minimum || nutrientConstraint.Minimum == null))
            nutrientConstraint.Minimum = value;
    }

    /// <summary>
    /// The mirror image of SetMinimum: a null value changes nothing, and otherwise the smaller
    /// maximum wins.
    /// </summary>
    private void SetMaximum(IHasMinMaxLowerUpperLimit nutrientConstraint, double? value)
    {
        if (value != null && (value < nutrientConstraint.Maximum || nutrientConstraint.Maximum == null))
            nutrientConstraint.Maximum = value;
    }

    /// <summary>
    /// Changes limits only when overwriteLimit is true, keeping the tighter lower limit. When it is
    /// false the limit is left alone, and RetrieveConcentrateNutrientLowerUpperLimits restores the
    /// old one.
    /// </summary>
    private void SetLowerLimit(IHasMinMaxLowerUpperLimit nutrientConstraint, double? value, bool overwriteLimit)
    {
        if (overwriteLimit && value != null && (value > nutrientConstraint.LowerLimit || nutrientConstraint.LowerLimit == null))
            nutrientConstraint.LowerLimit = value;
    }

    private void SetUpperLimit(IHasMinMaxLowerUpperLimit nutrientConstraint, double? value, bool overwriteLimit)
    {
        if (overwriteLimit && value != null && (value < nutrientConstraint.UpperLimit || nutrientConstraint.UpperLimit == null))
            nutrientConstraint.UpperLimit = value;
    }

    /// <summary>
    /// A snapshot of the recipe's constraints taken before they are rebuilt. It is filled only when
    /// limits are not overwritten, and otherwise its collections stay empty.
    /// </summary>
    private class ConcentrateRecipeExistingConstraints
    {
        public readonly bool OverwriteLowerUpperLimitWhenUpdatingConcentrate;
        public Dictionary<NorrorelTypedId, MaterialConstraint> MaterialConstraintsByMaterialTypedId { get; set; } = new();
        public Dictionary<(NorrorelTypedId FormulaTypedId, NorrorelTypedId MaterialTypedId), MainMaterialConstraint> MainMaterialConstraintsByFormulaTypedIdMaterialTypedId { get; set; } = new();
        public List<NutrientConstraint> NutrientConstraints { get; set; } = new();
        public List<ConcentrateRatioConstraint> ConcentrateRatioConstraints { get; set; } = new();

        public ConcentrateRecipeExistingConstraints(Recipe concentrateRecipe, Bestmix.Domain.Helpers.ApplicationSettings applicationSettings)
        {
            OverwriteLowerUpperLimitWhenUpdatingConcentrate = applicationSettings.RationOverwriteLowerUpperLimitWhenUpdatingConcentrate;
            if (!OverwriteLowerUpperLimitWhenUpdatingConcentrate) // only needed when Concentrate will keep non-editable limits
            {
                var allowedMaterialConstraintTypes = new HashSet<string>
                {
                    BestmixFormulaMaterialConstraintType.Amount.Name,
                    BestmixFormulaMaterialConstraintType.AmountRecipe.Name
                };
                // Only Amount and AmountRecipe constraints are kept. Each is keyed by material
                // type and by CloneFromId, or by Id when that is null. ToDictionary throws if two
                // kept constraints produce the same key.
                MaterialConstraintsByMaterialTypedId = concentrateRecipe.MaterialConstraints
                    .Where(x => allowedMaterialConstraintTypes.Contains(x.ConstraintTypeName))
                    .ToDictionary(x => NorrorelTypedId.Create(x.MaterialType, x.CloneFromId ?? x.Id));

                // Keyed by the formula, using CloneFromId when it is set, together with the
                // material. ToDictionary throws on duplicate pairs.
                MainMaterialConstraintsByFormulaTypedIdMaterialTypedId = concentrateRecipe.MainMaterialConstraints
                    .Where(x => allowedMaterialConstraintTypes.Contains(x.ConstraintTypeName))
                    .ToDictionary(x => (
                        NorrorelTypedId.Create(x.FormulaTypeName, x.CloneFromId ?? x.FormulaId),
                        x.MaterialTypedId));

                // ToList copies the lists, so the later Clear calls on the recipe's collections
                // leave the snapshot intact. The constraint objects inside are shared with the
                // recipe.
                NutrientConstraints = concentrateRecipe.NutrientConstraints.ToList();
                ConcentrateRatioConstraints = concentrateRecipe.ConcentrateRatioConstraints.ToList();
            }
        }
    }
}
