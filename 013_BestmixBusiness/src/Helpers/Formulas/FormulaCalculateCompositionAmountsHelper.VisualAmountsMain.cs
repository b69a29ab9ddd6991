/*
 * Computes each composition line's display amounts relative to the main formula, recursing into
 * recipe-base sub-formulas, and totals nutrient values weighted by each line's share.
 * CalculateVisualAmountsMain walks formula.Composition, appends every line to
 * flattenedComposition, and scales the line's percentage and absolute amount into main-formula
 * terms. For quantity recipes it also sets VisualQuantity through RecipeMaterialQuantityHelper.
 * Ingredient lines read their values from analyses, while recipe-base lines call the method again
 * with the sub-formula and take dry-matter and reference totals from the returned result. The
 * caller's analysisValues dictionary is changed in place as a running total, and
 * CalculateMaterialsQuantity repeats only the quantity step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Formulas
{
    public partial class FormulaCalculateCompositionAmountsHelper
    {
        /// <summary>
        /// Sets the visual quantity of each composition line that has a quantity unit or a measure,
        /// from its visual main amount, as CalculateVisualAmountsMain does for quantity recipes. A
        /// line whose material has no value for its measure keeps its quantity.
        /// </summary>
        public async Task CalculateMaterialsQuantity(Formula formula)
        {
            // The factor is computed once and passed to every quantity calculation.
            // VisualAmountAbsoluteMain is read as stored, not recomputed, so it must already have
            // been set, for example by CalculateVisualAmountsMain.
            double? system100Factor = _formulaHelper.ApplyFactor100(formula, formula, 1);
            int? systemNutrientDensityId = new ApplicationSettings(_businessServices.Context).SystemNutrientDensityId;
            var recipeMaterialQuantityHelper = new RecipeMaterialQuantityHelper(_businessServices);
            // Lines without an absolute amount are skipped, so their VisualQuantity is left
            // unchanged.
            foreach (var compositionValue in formula.Composition.Where(x => x.AmountAbsolute != null))
            {
                // When a line has both a quantity unit and a measure, the quantity unit wins and
                // the measure is ignored.
                if (compositionValue.QuantityUnitId != null)
                {
                    compositionValue.VisualQuantity = await recipeMaterialQuantityHelper.CalculateVisualQuantityForQuantityUnit(compositionValue.VisualAmountAbsoluteMain, compositionValue.QuantityUnitId, system100Factor);
                }
                else if (compositionValue.MeasureId != null)
                {
                    // Ingredients are looked up by id in the formula cache, and other materials
                    // are resolved as sub-formulas. A missing cache or id gives a null material,
                    // so no measure value is found and the line is left alone.
                    IHasMeasures? material = compositionValue.MaterialTypedId.IsIngredient() ? formula.FormulaRelatedData?.FormulaCache?.IngredientsById?.GetValueForKey(compositionValue.MaterialTypedId.Id) : formula.GetSubFormula(compositionValue.MaterialTypedId);
                    MeasureValue? measureValue = material?.MeasureValues.FirstOrDefault(compositionValue.IsValidQuantitiyForMeasure);
                    if (measureValue != null)
                    {
                        // Density is fetched only when a matching measure exists. No cache is
                        // passed here, unlike the call in CalculateVisualAmountsMain.
                        var density = await FormulaDensityHelper.GetMaterialDensityForFormula(_businessServices, formula, material, systemNutrientDensityId, null);
                        compositionValue.VisualQuantity = await recipeMaterialQuantityHelper.CalculateVisualQuantityForMeasure(compositionValue.VisualAmountAbsoluteMain, measureValue, density, system100Factor);
                    }
                }
            }
        }

        private async Task<FormulaCalculateVisualAmountsMainResult> CalculateVisualAmountsMain(UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient, Formula mainFormula, Formula formula, Dictionary<int, double?> analysisValues, double? percentageAmountInParentFormula, double? absoluteAmountInParentFormula, List<IngredientAnalysisValues>? analyses, List<CompositionValue> flattenedComposition, double evaporationFactor, bool isMainFormula, DynamicNutrientIterator dynamicNutrients, FormulaCache? formulaCache)
        {
            // With an absolute composition, totalAmount is 1 and totalAmountMain is the absolute
            // total divided by the evaporation factor; otherwise the roles swap. Example: a total
            // of 200 with factor 0.8 gives totalAmountMain 250, so a line of 50 gets a ratio of
            // 0.2.
            var totalAmount = formula.HasAbsoluteComposition ? 1 : CalculateAmountAbsoluteTotal(mainFormula, formula, null);
            double totalAmountMain = formula.HasAbsoluteComposition ? CalculateAmountAbsoluteTotal(mainFormula, formula, null) / formula.EvaporationFactor : 1;

            // The result starts from the totals and the dynamic nutrients, and its accumulators
            // are summed line by line below.
            var result = new FormulaCalculateVisualAmountsMainResult(formula.GetTypedId(), totalAmount, dynamicNutrients);
            // Analyses are keyed by ingredient id. ToDictionary throws if two analyses share an
            // ingredient id.
            Dictionary<int, AnalysisValueCollection>? analysisByIngredientId = analyses?.ToDictionary(x => x.IngredientId, x => x.Analysis);
            // The test uses the main formula, so lines of sub-formulas reached by recursion also
            // get quantities when the main recipe calculates them.
            var hasQuantityRecipe = mainFormula as Recipe is { CalculateMaterialsQuantity: true };
            Func<double?, double?> convertReferenceValueFromBase = await ConvertReferenceValueFromBase(mainFormula);
            Func<int, double?, double?> convertNutrientValueFromBase = await ConvertNutrientValueFromBase(mainFormula);
            // Dividing by the current formula's display factor and multiplying by the main one
            // expresses the line in the main formula's display scale. Example: parent share 0.5
            // and line percentage 40 with both factors at 100 gives 0.5*40/100*100 = 20.
            double systemCompositionDisplayFactorMain = _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, mainFormula);
            double systemCompositionDisplayFactor = _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, formula);
            int? systemNutrientDensityId = new ApplicationSettings(_businessServices.Context).SystemNutrientDensityId;
            double? system100Factor = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1);
            foreach (var compositionValue in formula.Composition)
            {
                flattenedComposition.Add(compositionValue);
                compositionValue.VisualAmountPercentageMain = percentageAmountInParentFormula * compositionValue.VisualAmountPercentage / systemCompositionDisplayFactor * systemCompositionDisplayFactorMain;
                // This amount stays in base units. It feeds the reference amounts below and
                // becomes the parent absolute amount in the recursion.
                var visualAmountAbsolute = absoluteAmountInParentFormula * compositionValue.VisualAmountPercentage / systemCompositionDisplayFactor;
                compositionValue.VisualAmountAbsoluteMain = unitConverterComposition.ConvertValueFromBaseToUnitSystem(visualAmountAbsolute);
                // A null system100Factor makes VisualAmountAbsoluteMain null, and that null
                // carries into the quantity and dry-matter amounts.
                compositionValue.VisualAmountAbsoluteMain = compositionValue.VisualAmountAbsoluteMain * system100Factor;
                if (hasQuantityRecipe && compositionValue.QuantityUnitId != null && compositionValue.AmountAbsolute != null)
                {
                    var recipeMaterialQuantityHelper = new RecipeMaterialQuantityHelper(_businessServices);
                    compositionValue.VisualQuantity = await recipeMaterialQuantityHelper.CalculateVisualQuantityForQuantityUnit(compositionValue.VisualAmountAbsoluteMain, compositionValue.QuantityUnitId, system100Factor);
                }
                else if (hasQuantityRecipe && compositionValue.MeasureId != null && compositionValue.AmountAbsolute != null)
                {
                    var recipeMaterialQuantityHelper = new RecipeMaterialQuantityHelper(_businessServices);
                    // A cache passed by the caller is preferred over the one attached to the main
                    // formula.
                    var ingredientsById = formulaCache?.IngredientsById ?? mainFormula.FormulaRelatedData?.FormulaCache?.IngredientsById;
                    IHasMeasures? material = compositionValue.MaterialTypedId.IsIngredient() ? ingredientsById?.GetValueForKey(compositionValue.MaterialTypedId.Id) : mainFormula.GetSubFormula(compositionValue.MaterialTypedId);
                    var density = await FormulaDensityHelper.GetMaterialDensityForFormula(_businessServices, mainFormula, material, systemNutrientDensityId, formulaCache);
                    MeasureValue measureValue = material.MeasureValues.First(compositionValue.IsValidQuantitiyForMeasure);
                    compositionValue.VisualQuantity = await recipeMaterialQuantityHelper.CalculateVisualQuantityForMeasure(compositionValue.VisualAmountAbsoluteMain, measureValue, density, system100Factor);
                }

                // These per-line values are reset for each line, and visualAnalysisValues gets a
                // null entry for every nutrient the caller tracks.
                double? visualAmountDryMatterMain = null;
                double? visualDryMatterMaterial = null;
                double? visualReferenceMain = null;
                double? visualReferenceMaterial = null;
                var visualAnalysisValues = new Dictionary<int, double?>();
                foreach (int analysisId in analysisValues.Keys)
                {
                    visualAnalysisValues.Add(analysisId, null);
                }

                if (compositionValue.IsIngredient)
                {
                    AnalysisValueCollection? analysis = null;
                    // Here the line's Id is the key into the analyses; only lines that have an
                    // analysis get values.
                    if (analysisByIngredientId != null && analysisByIngredientId.TryGetValue(compositionValue.Id, out analysis))
                    {
                        if (_systemNutrientDryMatterId != null)
                        {
                            AnalysisValue? valueDM = analysis.GetByNutrientId(_systemNutrientDryMatterId.Value);
                            if(valueDM != null)
                            {
                                // For an ingredient, the same persisted dry-matter value serves
                                // both the main-formula view and the material view.
                                visualAmountDryMatterMain = visualDryMatterMaterial = valueDM.PersistedValue;
                            }                            
                        }
                        // The main formula and the current formula can have different reference
                        // nutrients, so each is read separately.
                        if (mainFormula.HasValidReferenceNutrientAndValue)
                        {
                            var valueRef = analysis.GetByNutrientId(mainFormula.ReferenceNutrientId!.Value);
                            if (valueRef != null)
                            {
                                visualReferenceMain = valueRef.PersistedValue;
                            }                        
                        }
                        if (formula.HasValidReferenceNutrientAndValue)
                        {
                            var valueRef = analysis.GetByNutrientId(formula.ReferenceNutrientId!.Value);
                            if (valueRef != null)
                            {
                                visualReferenceMaterial = valueRef.PersistedValue;
                            }                        
                            
                        }
                        // The keys are copied with ToList so that values can be assigned while
                        // looping over them.
                        foreach (int nutrientId in visualAnalysisValues.Keys.ToList())
                        {
                            var value = analysis.GetByNutrientId(nutrientId);
                            if (value != null && value.PersistedValue != null)
                            {
                                // Dynamic nutrients are adjusted by
                                // EnsureIngredientAnalysisBaseOnProduct; all other nutrients take
                                // the persisted value as is.
                                if (dynamicNutrients.HasDynamicNutrients && dynamicNutrients.Contains(nutrientId))
                                {
                                    visualAnalysisValues[nutrientId] = DynamicNutrientIterator.EnsureIngredientAnalysisBaseOnProduct(value, compositionValue.IngredientId, mainFormula.FormulaRelatedData!.FormulaCache!.IngredientsById);
                                }
                                else
                                {
                                    visualAnalysisValues[nutrientId] = value.PersistedValue;
                                }
                            }
                        }
                    }
                }
                else if (compositionValue.IsRecipeBase)
                {
                    var recipeBaseMaterial = mainFormula.GetSubFormula(compositionValue.MaterialTypedId)!;
                    // if reference nutrient is not yet taken into calculation in recursion (due to being a ratio, sum or >0 formula)
                    // then add it to visualAnalysisValues such that it is taken into account later on.
                    bool addedKey = false;
                    if (formula.HasValidReferenceNutrientAndValue && !visualAnalysisValues.ContainsKey(formula.ReferenceNutrientId!.Value))
                    {
                        visualAnalysisValues.Add(formula.ReferenceNutrientId!.Value, 0);
                        addedKey = true;
                    }
                    // The child's analysisValues is this line's visualAnalysisValues, so the
                    // sub-formula's lines total into this line's values. The main percentage is
                    // divided back by the main display factor, and the evaporation factors
                    // multiply down the recursion.
                    FormulaCalculateVisualAmountsMainResult subResult = await CalculateVisualAmountsMain(
                        unitConverterComposition, unitConverterNutrient, mainFormula,
                        recipeBaseMaterial, visualAnalysisValues,
                        compositionValue.VisualAmountPercentageMain / systemCompositionDisplayFactorMain,
                        visualAmountAbsolute, analyses, flattenedComposition,
                        evaporationFactor * recipeBaseMaterial.EvaporationFactor, false, dynamicNutrients, formulaCache);

                    // Set when the sub-formula's percentage total is non-zero and differs by more
                    // than 1e-06 from its expected total. The expected total is the evaporation
                    // factor for percentual sub-formulas and 1 otherwise. Example: factor 0.9 with
                    // total 0.9 gives false, and total 0.95 gives true.
                    compositionValue.Not100Percent = Math.Abs(subResult.PercentualTotal) > 1e-06 && Math.Abs(subResult.PercentualTotal - (recipeBaseMaterial.IsPercentual ? recipeBaseMaterial.EvaporationFactor : 1.0)) > 1e-06;
                    visualAmountDryMatterMain = subResult.DryMatterMain;
                    visualDryMatterMaterial = subResult.DryMatterMaterial;
                    visualReferenceMain = subResult.ReferenceMain;
                    // The material reference comes from the totalled dictionary entry, which may
                    // be the temporary key added above.
                    visualReferenceMaterial = formula.HasValidReferenceNutrientAndValue && visualAnalysisValues.TryGetValue(formula.ReferenceNutrientId!.Value, out visualReferenceMaterial) ? visualReferenceMaterial : null;
                    if (addedKey) // remove the dummy key we added. We don't want it to be recognized as a real optimization target later on
                    {
                        visualAnalysisValues.Remove(formula.ReferenceNutrientId!.Value);
                    }
                }

                // A line with no absolute amount, or an amount of 0, adds nothing to the totals
                // but still gets its visual fields set below.
                if (compositionValue.AmountAbsolute != null)
                {
                    if (compositionValue.AmountAbsolute != 0)
                    {
                        // Example: an amount of 30 with totalAmountMain 1 gives a weight of 30; in
                        // an absolute composition with totalAmountMain 250 it gives 0.12.
                        double totalAmountMainRatio = (double)compositionValue.AmountAbsolute / totalAmountMain;
                        if (visualAmountDryMatterMain != null)
                        {
                            result.DryMatterMain += visualAmountDryMatterMain.Value * totalAmountMainRatio;
                            // The two dry-matter values are always set together above, so a
                            // non-null main value implies a non-null material value.
                            result.DryMatterMaterial += visualDryMatterMaterial!.Value * totalAmountMainRatio;
                        }
                        if (visualReferenceMain != null)
                        {
                            result.ReferenceMain += visualReferenceMain.Value * totalAmountMainRatio;
                        }
                        if (dynamicNutrients.HasDynamicNutrients)
                        {
                            // Only non-ratio dynamic nutrients are summed by weight into the
                            // result.
                            foreach (var nutrientId in dynamicNutrients.NutrientIds.Where(dynamicNutrients.IsNotRatio))
                            {
                                double? visualValue = visualAnalysisValues.GetValueForKey(nutrientId);
                                if (visualValue != null && !Double.IsNaN((double)visualValue))
                                {
                                    result.ValueByDynamicNutrientId[nutrientId] += (double)visualValue! * totalAmountMainRatio;
                                }
                            }
                        }
                        foreach (var nutrientId in analysisValues.Keys.ToList())
                        {
                            double? value = visualAnalysisValues[nutrientId];
                            if ((value != null) && !Double.IsNaN((double)value!))
                            {
                                // A null entry is replaced rather than added to, because adding to
                                // a lifted null would leave it null.
                                if (analysisValues[nutrientId] == null)
                                {
                                    analysisValues[nutrientId] = value * totalAmountMainRatio;
                                }
                                else
                                {
                                    analysisValues[nutrientId] += value * totalAmountMainRatio;
                                }
                            }
                        }
                    }
                }

                // Example: amount 10, dry matter 0.88 and evaporation 1 give 8.8. A missing
                // dry-matter value gives 0.
                compositionValue.VisualAmountAbsoluteDMMain = compositionValue.VisualAmountAbsoluteMain * (visualAmountDryMatterMain ?? 0) * evaporationFactor;
                // The conversion runs only when a reference nutrient is set. The main reference
                // amount uses the base-unit visualAmountAbsolute, not the converted
                // VisualAmountAbsoluteMain.
                if (mainFormula.ReferenceNutrientId != null)
                {
                    visualReferenceMain = convertReferenceValueFromBase(visualReferenceMain);
                }
                compositionValue.VisualAmountAbsoluteRefMain = visualAmountAbsolute * (visualReferenceMain ?? 0) * evaporationFactor;
                if (formula.ReferenceNutrientId != null)
                {
                    visualReferenceMaterial = convertReferenceValueFromBase(visualReferenceMaterial);
                }
                compositionValue.VisualAmountAbsoluteRef = visualAmountAbsolute * (visualReferenceMaterial ?? 0) * evaporationFactor;
                // The dry-matter fraction is scaled by 100, so 0.88 becomes 88; a null value stays
                // null.
                compositionValue.VisualDMMaterial = visualDryMatterMaterial * 100;

                if (dynamicNutrients.HasDynamicNutrients)
                {
                    // The list is rebuilt with one entry per id, in the order of NutrientIds, and
                    // a null entry marks a skipped nutrient.
                    EnsureEmptyDynamicNutrientValuesCollection(compositionValue);
                    foreach (int nutrientId in dynamicNutrients.NutrientIds)
                    {
                        double? visualDynamicNutrientValue = null;
                        if (compositionValue.IsIngredient || dynamicNutrients.IsNotRatio(nutrientId)) // don't calculate value for compositionValue not being an ingredient and nutrientId being a ratio
                        {
                            visualDynamicNutrientValue = GetVisualValueForDynamicNutrientId(nutrientId, visualAnalysisValues, visualDryMatterMaterial, convertNutrientValueFromBase, dynamicNutrients);
                        }
                        compositionValue.DynamicNutrientValues.Add(visualDynamicNutrientValue);
                    }
                }
            }
            // Only the outermost call recomputes percent evaporated, after all recursion has
            // finished.
            if (isMainFormula)
            {
                PercentEvaporatedHelper.CalculatePercentEvaporated(mainFormula);
            }
            // Callers that recurse read DryMatterMain, DryMatterMaterial, ReferenceMain and
            // PercentualTotal from this result.
            return result;
        }
    }
}
