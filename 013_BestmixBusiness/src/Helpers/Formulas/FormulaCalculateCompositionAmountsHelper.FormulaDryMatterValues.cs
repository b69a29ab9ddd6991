/*
 * Computes dry matter values for a formula and its included sub formulas, pushes changes in visual
 * absolute amounts up the parent chain of a flattened composition, rescales amounts between
 * totals, and recomputes visual amounts for nested recipes. GetFormulaDryMatterValues loads the
 * ingredient analyses and unit converter once and passes them to GetDryMatterValuesFromFormula for
 * the main formula and each sub formula. CalculateVisualAmountsMainForRecipes walks the recipe
 * tree depth first, with one set of composition ids shared across the whole recursion.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json.Linq;

namespace Bestmix.Business.Helpers.Formulas
{
    public partial class FormulaCalculateCompositionAmountsHelper
    {
        /// <summary>
        /// Climbs from formulaTypedId through each entry's ParentFormulaTypedId until the main
        /// formula is reached, adding delta to every visited entry's VisualAmountAbsoluteMain,
        /// where a null amount counts as 0. For example, with delta 5 and chain A to B to main, A
        /// goes from 10 to 15 and B from 20 to 25, and B is returned. The result is null when the
        /// start is the main formula or its entry is missing, and a null delta leaves each visited
        /// amount null.
        /// </summary>
        private FlattenedCompositionValue? UpdateVisualAmountAbsoluteMainValues(Formula mainFormula, NorrorelTypedId formulaTypedId, List<FlattenedCompositionValue> flattenedComposition, 
            double? delta, List<NorrorelTypedId> subrecipeTypedIds = null)
        {
            FlattenedCompositionValue? maxInFormulaComposition = null;
            while (formulaTypedId != mainFormula.GetTypedId())
            {
                // The id is recorded before the lookup, so the start id is collected even if the
                // loop then breaks.
                subrecipeTypedIds?.Add(formulaTypedId);

                var flattenedCompositionSubValue = flattenedComposition.FirstOrDefault(x => x.CompositionValue.MaterialTypedId == formulaTypedId);
                // An id with no flattened entry ends the climb, and the last entry that was
                // updated is returned.
                if (flattenedCompositionSubValue== null)
                    break;

                flattenedCompositionSubValue.CompositionValue.VisualAmountAbsoluteMain = (flattenedCompositionSubValue.CompositionValue.VisualAmountAbsoluteMain ?? 0) + delta;
                formulaTypedId = flattenedCompositionSubValue.ParentFormulaTypedId;

                maxInFormulaComposition = flattenedCompositionSubValue;
            }

            return maxInFormulaComposition;
        }

        /// <summary>
        /// Rescales value by toTotal / fromTotal. For example, fromTotal 100, toTotal 50 and value
        /// 20 give 10. A zero percentage total, or a percentual formula with absolute composition,
        /// takes its source total from the display factor instead.
        /// </summary>
        private double? CalculateNewAmount(Formula mainFormula, Formula formula, double? value)
        {
            var fromTotal =  CalculateVisualAmountPercentageTotal(formula);

            if (fromTotal == 0 || formula.HasAbsoluteComposition && formula.IsPercentual)
                fromTotal =  _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, formula);

            var toTotal = CalculateAmountAbsoluteTotal(mainFormula, formula);

            if (formula.IsPercentual)
            {
                // A percentual formula whose absolute total is 0 uses its evaporation factor as
                // the target total.
                if (toTotal == 0)
                    toTotal = formula.EvaporationFactor;
            }

            var factor = toTotal / fromTotal;

            return factor * value;
        }

        public async Task<Dictionary<int, Dictionary<NorrorelTypedId, double?>>> GetFormulaDryMatterValues(Formula formula, bool visualValues)
        {
            var dryMatterValues = new Dictionary<int, Dictionary<NorrorelTypedId, double?>>();

            var analyses =await GetIngredientAnalysisFromComposition(formula, formula.FormulaRelatedData.FormulaCache);
            var unitSystemNutrientCalculator = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);
            var dryMatterSystemNutrientId = _businessServices.ApplicationSettings.SystemNutrientDryMatterId;

            // The main formula goes in first under its own Id, so a sub formula with the same Id
            // is skipped by the check below.
            dryMatterValues.Add(formula.Id, await GetDryMatterValuesFromFormula(formula, formula, 
                analyses, unitSystemNutrientCalculator, dryMatterSystemNutrientId, visualValues)); // Add main formula

            foreach (var subCompositionValue in formula.IncludedSubFormulas) 
            {
                // Each sub formula Id gets one entry, and later duplicates are ignored.
                if (!dryMatterValues.ContainsKey(subCompositionValue.Id)) 
                {
                    dryMatterValues.Add(subCompositionValue.Id, await GetDryMatterValuesFromFormula(formula, subCompositionValue, 
                        analyses, unitSystemNutrientCalculator, dryMatterSystemNutrientId, visualValues)); 
                }
            }

            return dryMatterValues;
        }

        /// <summary>
        /// Builds one map per formula. Ingredients are keyed by a typed id with DomainTypeName
        /// "Ingredient", and included recipes are keyed by their material typed id. With
        /// visualValues set, ingredients use VisualDryMatterValue and recipe values are converted
        /// into the unit system's weight base, while otherwise raw base values are kept.
        /// </summary>
        private async Task<Dictionary<NorrorelTypedId, double?>> GetDryMatterValuesFromFormula(Formula mainFormula, Formula formula, List<IngredientAnalysisValues> analyses, 
            UnitConverterNutrient unitSystemNutrientCalculator, int? dryMatterSystemNutrientId, bool visualValues)
        {
            // ingredients
            var getIngredientDryMatterValues = new FormulaGetIngredientDryMatterValues(_businessServices);
            List<IngredientDryMatterValue> ingredientDryMatterValues = await getIngredientDryMatterValues.GetIngredientDryMatterValues(mainFormula, formula,
                formula.Composition.Where(x => x.IsIngredient).Select(x => x.Id));

            // ingredient, dry matter
            var dryMatterValues = ingredientDryMatterValues.ToDictionary(i => new NorrorelTypedId { DomainTypeName = "Ingredient", Id = i.IngredientId }, 
                i => visualValues ? i.VisualDryMatterValue : i.DryMatterValue);

            // included recipes/sub recipes
            var includedFormulas = formula.Composition.Where(x => x.IsRecipeBase);
            foreach (var includedFormula in includedFormulas)
            {
                // Only the dry matter part is used, and the reference value is discarded.
                var (dryMatterVal, _) = await GetDryMatterAndReference(mainFormula, formula.GetTypedId(), includedFormula.MaterialTypedId, analyses);
                var unitVal = visualValues ? unitSystemNutrientCalculator.ConvertValueFromBaseToUnitSystemWeightBase(dryMatterVal, dryMatterSystemNutrientId.Value) : dryMatterVal;
                // Add throws if the same material typed id appears twice among this formula's
                // recipe entries.
                dryMatterValues.Add(includedFormula.MaterialTypedId, unitVal);
            }

            return dryMatterValues;
        }


        /// <summary>
        /// Holds running totals for one formula's visual amount calculation. The constructor sets
        /// the dry matter and reference totals to 0. It creates ValueByDynamicNutrientId with a
        /// zero for each nutrient id only when dynamic nutrients exist, and otherwise the property
        /// stays null.
        /// </summary>
        public class FormulaCalculateVisualAmountsMainResult
        {
            public FormulaCalculateVisualAmountsMainResult(NorrorelTypedId formulaTypedId, double percentualTotal, DynamicNutrientIterator dynamicNutrients)
            {
                FormulaTypedId = formulaTypedId;
                PercentualTotal = percentualTotal;

                DryMatterMain = 0;
                DryMatterMaterial = 0;
                ReferenceMain = 0;


                if (dynamicNutrients.HasDynamicNutrients)
                {
                    ValueByDynamicNutrientId = new Dictionary<int, double>();
                    foreach (var nutrientId in dynamicNutrients.NutrientIds)
                    {
                        ValueByDynamicNutrientId[nutrientId] = 0;
                    }
                }
            }

            public NorrorelTypedId FormulaTypedId { get; }
            public double PercentualTotal { get; }

            
            public double DryMatterMain { get; set; }
            public double DryMatterMaterial { get; set; }
            public double ReferenceMain { get; set; }
            
            public Dictionary<int, double> ValueByDynamicNutrientId { get; }
        }

        private async Task CalculateVisualAmountsMainForRecipes(Formula mainFormula, FormulaCalculateExternalConstraintValuesHelper formulaCalculateExternalConstraintValuesHelper)
        {
            var formulaCache = mainFormula.FormulaRelatedData.FormulaCache;

            var formulaHash = new HashSet<int>();

            // formulaHash.Add inside the filter is true only the first time a composition id is
            // seen. Because the set is shared by every recursive call, a recipe entry reached
            // through several parents is processed once.
            async Task CalculateVisualAmountsMainForSubRecipes(Formula formula)
            {
                foreach (var compositionValue in formula.Composition.Where(x=>x.IsRecipeBase && formulaHash.Add(x.Id)))
                {
                    var includedFormula = mainFormula.GetSubFormula(compositionValue.MaterialTypedId);
                    // A sub formula without related data gets the main formula's cache before its
                    // amounts are calculated.
                    if (includedFormula.FormulaRelatedData == null)
                        includedFormula.FormulaRelatedData = new FormulaRelatedData { FormulaCache = formulaCache };

                    var includeHelper = new IncludedFormulaHelper(mainFormula, includedFormula);
                    await CalculateVisualAmountsMain(includedFormula, formulaCache, false);
                    await CalculateVisualAmountsExternalSumFormula(mainFormula, includedFormula, formulaCalculateExternalConstraintValuesHelper);
                    // Restore runs after both calculations and before recursion into this sub
                    // formula's own recipes.
                    includeHelper.Restore();
                    await CalculateVisualAmountsMainForSubRecipes(includedFormula);
                }
            }

            await CalculateVisualAmountsMainForSubRecipes(mainFormula);
        }
    }
}
