/*
 * Splits each ration that is formulated as a concentrate into the ration and an included
 * concentrate sub-recipe, then recalculates the concentrate's amount. First it resolves the
 * concentrate recipes that rations reference but do not yet include, either from the supplied
 * recipe list or by loading them. A first pass creates or refills each ration's included
 * concentrate. It moves the concentrate constraints, composition and remarks into it, then links
 * it back through a recipe constraint and a composition entry. A second pass converts concentrate
 * amounts given on dry matter or a reference nutrient, and writes their sum to the ration's recipe
 * entry.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.Helpers;

public sealed partial class FormulaHelper
{
    /// <summary>
    /// The given formulas are changed in place. The returned dictionary holds only the concentrate
    /// recipes that had to be resolved, keyed by id.
    /// </summary>
    public async Task<Dictionary<int, Recipe>> GetCalcAllRecipesForProcessInMpView(List<Formula> formulas, List<Recipe>? allRecipes)
    {
        FormulaDimensionHelper formulaDimensionHelper = new(new BestmixSharedBusinessServices(_businessServices));

        Dictionary<int, Recipe> missingConcentrates = new();
        var rations = formulas.OfType<Ration>();
        // Only rations flagged to be formulated as concentrates are split. Other formulas are only
        // passed to the sub-recipe update further down.
        List<Formula> concentrates = rations.Where(x => x.FormulateAsConcentrate).OfType<Formula>().ToList();
        if (concentrates.Any())
        {
            // An id is collected only for rations that reference a concentrate recipe but do not
            // include a concentrate sub-recipe yet. Distinct keeps a recipe shared by several
            // rations from being keyed twice, which would make ToDictionary throw.
            var missingConcentrateIds =
                concentrates.Where(x => x.ConcentrateRecipeId != null && !x.IncludedSubRecipes.Any(y => y.IsConcentrate))
                    .Select(x => x.ConcentrateRecipeId.Value).Distinct().ToList();
            if (missingConcentrateIds.Any())
            {
                if (allRecipes != null)
                {
                    // The inner join drops ids with no match in allRecipes. Such a ration later
                    // falls back to itself as the source of concentrate data.
                    missingConcentrates = missingConcentrateIds
                        .Join(allRecipes, id => id, recipe => recipe.Id, (id, recipe) => recipe).ToDictionary(x => x.Id);
                }
                else
                {
                    // Without a recipe list, the missing recipes are loaded by their ids.
                    List<Recipe> missingConcentratesList = await new FormulaGetFormulasHelper(_businessServices).GetFormulas<Recipe>(new FormulaGetFormulasArg(
                          BestmixDomainType.Recipe.Name, missingConcentrateIds, false,
                          false, null, false, null, false));

                    missingConcentrates = missingConcentratesList.ToDictionary(x => x.Id);
                }
            }

            FormulaCalculateCompositionAmountsHelper helper = new(_businessServices, this);

            foreach (Ration ration in concentrates)
            {
                List<MaterialConstraint>? originalConstraints = null;
                // A ration that already includes a concentrate has it refilled from the ration's
                // own data. One without gets a new concentrate filled from the referenced recipe
                // or, when none was resolved, from the ration itself.
                Recipe? includeConcentrateRecipe = ration.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate);
                if (includeConcentrateRecipe == null)
                {
                    includeConcentrateRecipe = CreateDummyConcentrate(ration);

                    if (ration.FormulaDimension != null)
                    {
                        await formulaDimensionHelper.ApplyFormulaDimension(includeConcentrateRecipe, ration.FormulaDimension.DimensionId);
                    }

                    ration.IncludedSubRecipes.Add(includeConcentrateRecipe);

                    Formula? concentrate = ration.ConcentrateRecipeId != null
                        ? missingConcentrates.GetValueForKey(ration.ConcentrateRecipeId.Value) : null;
                    concentrate ??= ration;

                    await SetDataFromConcentrate(ration, concentrate, includeConcentrateRecipe);
                }
                else
                {
                    // A recipe constraint pointing at the included concentrate marks a ration that
                    // is already split. Only when it is missing are the concentrate's contents
                    // cleared, with a copy of its constraints kept so enzyme settings can be
                    // restored below.
                    if (!ration.MaterialConstraints.Any(x => x.DomainKey == BestmixDomainType.Recipe.Name && x.Id == includeConcentrateRecipe.Id))
                    {
                        originalConstraints = new List<MaterialConstraint>(includeConcentrateRecipe.MaterialConstraints);
                        includeConcentrateRecipe.Composition.Clear();
                        includeConcentrateRecipe.CompositionRemark.Clear();
                        includeConcentrateRecipe.MaterialConstraints.Clear();
                    }

                    SetDataFromConcentrateInMainFormula(ration, includeConcentrateRecipe);
                }

                // The constraint added at the end of this block is what this check looks for, so a
                // ration processed once is not split again on a later call.
                if (!ration.MaterialConstraints.Any(x => x.DomainKey == BestmixDomainType.Recipe.Name && x.Id == includeConcentrateRecipe.Id))
                {
                    SetIngredientPricelistForConcentrate(ration);

                    // Constraints, composition entries and remarks flagged as concentrate are
                    // copied into the concentrate and then removed from the ration, so each entry
                    // ends up in only one of the two.
                    List<MaterialConstraint> concentrateConstraints = ration.MaterialConstraints
                        .Where(x => x.IsConcentrate).ToList();
                    includeConcentrateRecipe.MaterialConstraints.AddRange(concentrateConstraints);
                    if (originalConstraints != null)
                    {
                        // New and old constraints are paired by DomainKey alone, so each old
                        // constraint with the same key is applied in turn and the last match sets
                        // the enzyme type and model.
                        includeConcentrateRecipe.MaterialConstraints
                            .Join(originalConstraints, n => n.DomainKey, o => o.DomainKey, (n, o) => new { n, o })
                        .ForEach(x =>
                        {
                            x.n.EnzymeTypeName = x.o.EnzymeTypeName;
                            x.n.EnzymeModel = x.o.EnzymeModel;
                        });
                    }
                    CorrectConstraints(includeConcentrateRecipe);
                    ration.MaterialConstraints.RemoveRange(concentrateConstraints);

                    var concentrateComposition = ration.Composition.Where(x => x.IsConcentrate).ToList();
                    concentrateComposition.ForEach(x => { x.IsConcentrate = false; });
                    includeConcentrateRecipe.Composition.AddRange(concentrateComposition);
                    ration.Composition.RemoveRange(concentrateComposition);

                    var concentrateCompositionRemark = ration.CompositionRemark.Where(x => x.IsConcentrate).ToList();
                    includeConcentrateRecipe.CompositionRemark.AddRange(concentrateCompositionRemark);
                    ration.CompositionRemark.RemoveRange(concentrateCompositionRemark);

                    // The ration now refers to the concentrate as one recipe material: a used
                    // amount-recipe constraint and an absolute composition entry of 1. The second
                    // pass overwrites that 1 with the summed concentrate amount when it finds the
                    // entry.
                    ration.MaterialConstraints.Add(new MaterialConstraint(BestmixDomainType.Recipe.Name, includeConcentrateRecipe.Id, true)
                    {
                        Use = true,
                        ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name
                    });

                    var composition = new CompositionValue(BestmixDomainType.Recipe.Name, includeConcentrateRecipe.Id, true)
                    {
                        AmountOnBase = 1,
                        AmountBaseName = BestmixAmountBase.Absolute.Name,
                    };
                    ration.Composition.Add(composition);
                }
            }

            // An entry counts as relative when its amount is positive and based on dry matter or
            // on the ration's reference nutrient. Zero or negative amounts are never converted.
            Func<CompositionValue, bool> onDm = x => x.AmountBaseName == BestmixAmountBase.AbsoluteOnDryMatter.Name,
                onRef = x => x.AmountBaseName == BestmixAmountBase.AbsoluteOnReferenceNutrient.Name,
                compositionValueOnDmOrRef = x => x.AmountOnBase > 0 && (onDm(x) || onRef(x));

            // The sub-recipe update is given the whole formula list, so it runs only once, for the
            // first ration that has a relative concentrate entry.
            bool first = true;
            foreach (Ration ration in concentrates)
            {
                var includeConcentrateRecipe = ration.IncludedSubFormulas.First(x => x.IsConcentrate);
                var concentrateComposition = includeConcentrateRecipe.Composition;
                // The concentrate's own composition entry is looked up by its recipe material.
                var mainComposition = ration.Composition.FirstOrDefault(x => x.MaterialTypeName == BestmixDomainType.Recipe.Name && x.Id == includeConcentrateRecipe.Id);
                List<IngredientAnalysisValues>? ratioIngredientAnalysisValuesList = null;

                if (concentrateComposition.Any(compositionValueOnDmOrRef))
                {
                    if (first)
                    {
                        FormulaUpdateIncludedSubRecipesHelper subRecipesHelper = new(_businessServices);
                        await subRecipesHelper.UpdateIncludedSubRecipes(formulas, null, false, true, false);
                        first = false;
                    }
                    var formulaCache = ration.FormulaRelatedData.FormulaCache;
                    // All sub-formula composition entries take their on-base amount as their
                    // absolute amount before the ingredient analysis is read and the absolute
                    // amounts are calculated.
                    ration.IncludedSubFormulas.SelectMany(x => x.Composition, (x, y) => y)
                        .ForEach(x => { x.AmountAbsolute = x.AmountOnBase; });
                    ratioIngredientAnalysisValuesList = await helper.GetIngredientAnalysisFromComposition(ration, formulaCache, false, false, false);

                    await new FormulaCalculateCompositionAmountsHelper(_businessServices, this).CalculateAmountsAbsolute(ration);
                }

                // The total adds an absolute entry as it is, and divides a relative entry by the
                // value of its nutrient. For example, 0.3 absolute plus 0.5 on dry matter with a
                // dry matter value of 0.9 gives 0.3 + 0.556 = 0.856.
                double total = 0;
                foreach (var x in concentrateComposition)
                {
                    double amountOnBase = x.AmountOnBase ?? 0;

                    if (amountOnBase != 0 && compositionValueOnDmOrRef(x))
                    {
                        if (x.IsIngredient)
                        {
                            IngredientAnalysisValues? ingredientAnalysisValues = ratioIngredientAnalysisValuesList?.FirstOrDefault(y => y.IngredientId == x.Id);
                            // Dry matter uses the system dry matter nutrient from the application
                            // settings, and the reference basis uses the ration's reference
                            // nutrient. A missing nutrient id is looked up as 0.
                            var nutrientId = onDm(x) ? _businessServices.ApplicationSettings.SystemNutrientDryMatterId : ration.ReferenceNutrientId;
                            var denominator = ingredientAnalysisValues?.Analysis.GetByNutrientId(nutrientId.GetValueOrDefault())?.ValueAbsolute ?? 0;

                            // If the ingredient analysis or the nutrient value is missing, the
                            // denominator is 0 and the entry adds nothing to the total.
                            amountOnBase = denominator != 0 ? amountOnBase / denominator : 0;
                        }
                        else
                        {
                            // Entries that are not ingredients get their dry matter and reference
                            // values within the concentrate. Item1 divides dry-matter amounts and
                            // Item2 divides reference amounts, and a zero value again makes the
                            // entry add nothing.
                            var dryMatterRef = await helper.GetDryMatterAndReference(
                                ration,
                                includeConcentrateRecipe.GetTypedId(),
                                x.MaterialTypedId,
                                ratioIngredientAnalysisValuesList);

                            var denominator = onDm(x) ? dryMatterRef.Item1 : dryMatterRef.Item2;
                            amountOnBase = denominator != 0 ? amountOnBase / denominator : 0;
                        }
                    }
                    total += amountOnBase;
                }

                if (!ration.HasAbsoluteComposition && !ration.FormulateAsConcentrate && total != 0)
                {
                    concentrateComposition.ForEach(x => x.AmountOnBase *= total);
                }
                // The ration's recipe entry for the concentrate, if found, takes the total in
                // place of the 1 set in the first pass.
                if (mainComposition != null)
                {
                    mainComposition.AmountOnBase = total;
                }
            }
        }

        // This is empty when no ration is formulated as a concentrate or no concentrate recipe had
        // to be resolved.
        return missingConcentrates;
    }
}
