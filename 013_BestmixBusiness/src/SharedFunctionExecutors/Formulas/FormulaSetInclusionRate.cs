/*
 * Sets a formula's inclusion rate from the double argument, then recalculates dependent data
 * unless the bool argument is false. In that recalculation, a recipe whose update-constraints
 * option is OnPremix has its qualifying nutrient constraint bounds scaled by the old rate divided
 * by the new rate. Enzymes are then applied, prices calculated and data visualized, and
 * premix-enabled formulas that calculate on the end product also get their analysis display values
 * and sums recomputed. In both modes the enzyme type of each material constraint is reset first,
 * and the optimization is marked invalid before returning Ok.
 */
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.ListObjects;
using System;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Calculation;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetInclusionRate")]
public class FormulaSetInclusionRate : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var val = args.Double;
        // A missing bool counts as true, so the recalculation block runs unless the caller
        // explicitly passes false.
        var silentMode = args.Bool ?? true;

        // The rate is captured before the helper changes it, because the constraint scaling factor
        // below needs both the old and the new value.
        var oldInclusionRate = Entity.InclusionRate;
        var inclusionRateHelper = new FormulaInclusionRateHelper();
        inclusionRateHelper.SetInlusionRate(Entity, val);

        var formulaHelper = new FormulaHelper(BusinessServices);

        // This reset happens whether or not silent mode is on; only in silent mode does
        // ApplyEnzymes run afterwards.
        Entity.MaterialConstraints.ForEach(x => x.EnzymeTypeName = EnzymeType.Unknown.Name);

        if (silentMode)
        {
            // The calculator is built here but used only in the end-product branch at the bottom,
            // after prices and visualization have run.
            var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(Entity, BusinessServices, Entity.PerBaseForAnalysisUnit);

            if (Entity is Recipe recipe)
            {
                var nutrients = BusinessServices.ListObjectCache.Get<ListNutrient>().ToList();
                // Only constraints whose nutrient is in this set, or is a sum nutrient, are
                // considered for scaling at all.
                var nutrientsWithRecalculationOption = new HashSet<int>(nutrients.Where(n => n.RecalculateInEndProduct).Select(n => n.Id));
                var nutrientsDict = nutrients.ToDictionary(n => n.Id);

                if (recipe.UpdateConstraintsOptionName == PremixFormulaUpdateConstraintsOption.OnPremix.Name)
                {
                    // GetValueOrDefault yields 0 when the setting is absent, so that id then
                    // matches no real nutrient.
                    var dryMatterNutrientId = BusinessServices.ApplicationSettings.SystemNutrientDryMatterId.GetValueOrDefault();
                    var moistureNutrientId = BusinessServices.ApplicationSettings.SystemNutrientMoistureId.GetValueOrDefault();
                    // A null or zero rate is treated as 1 on both sides, which avoids dividing by
                    // zero or null.
                    var newInclusionRate = (recipe.InclusionRate == null || recipe.InclusionRate == 0) ? 1 : recipe.InclusionRate;
                    var oldInclusionRate2 = (oldInclusionRate == null || oldInclusionRate == 0) ? 1 : oldInclusionRate;

                    var inclusionChangeFactor = newInclusionRate / oldInclusionRate2;

                    // Example: an old rate of 2 and a new rate of 4 give a change factor of 2 and
                    // a factor of 0.5, so a Minimum of 10 becomes 5.
                    var factor = 1 / inclusionChangeFactor;

                    void constrainFactorUpdate(NutrientConstraint constraint)
                    {
                        // The dictionary indexer throws KeyNotFoundException if a constraint's
                        // nutrient is not in the cached nutrient list.
                        var nutContainsCalc = nutrientsDict[constraint.NutrientId].IsSum;

                        if (nutrientsWithRecalculationOption.Contains(constraint.NutrientId) || nutContainsCalc)
                        {
                            void updateConstraint()
                            {
                                // All seven bound values are multiplied by the same factor, so
                                // their ratios to each other are kept.
                                constraint.Minimum = constraint.Minimum * factor;
                                constraint.Maximum = constraint.Maximum * factor;
                                constraint.LowerLimit = constraint.LowerLimit * factor;
                                constraint.UpperLimit = constraint.UpperLimit * factor;
                                constraint.RootMinimum = constraint.RootMinimum * factor;
                                constraint.RootMaximum = constraint.RootMaximum * factor;
                                constraint.Target = constraint.Target * factor;
                            }

                            // OnProduct and Absolute constraints are always scaled; constraint
                            // types other than these and OnDM are never scaled.
                            if (constraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnProduct.Name ||
                                constraint.ConstraintType.Name == BestmixFormulaNutrientValueType.Absolute.Name)
                            {
                                updateConstraint();
                            }
                            else if ((constraint.NutrientId == dryMatterNutrientId || constraint.NutrientId == moistureNutrientId || nutrientsDict.GetValueOrDefault(dryMatterNutrientId)?.RecalculateInEndProduct != true) && constraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnDM.Name)
                            {
                                // An OnDM constraint is scaled here when it is the dry matter or
                                // moisture nutrient itself, or when dry matter is not recalculated
                                // in the end product, which also covers a dry matter id absent
                                // from the cache.
                                updateConstraint();
                            }
                            else if (Entity.HasValidReferenceNutrientAndValue)
                            {
                                // Any remaining OnDM constraint is scaled only when the formula's
                                // reference nutrient is not recalculated in the end product; the
                                // indexer throws if that reference id is not cached.
                                if (!nutrientsDict[Entity.ReferenceNutrientId.Value].RecalculateInEndProduct && constraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnDM.Name)
                                {
                                    updateConstraint();
                                }
                            }
                        }
                    }

                    recipe.NutrientConstraints.ForEach(constrainFactorUpdate);
                }
            }

            // These three steps run after any constraint scaling, so prices and visualized data
            // reflect the new rate.
            await formulaHelper.ApplyEnzymes(Entity, Entity.FormulaRelatedData.FormulaCache);
            await new FormulaCalculatePricesHelper(BusinessServices, null, null).CalculatePrices(Entity);
            await new FormulaVisualizeDataHelper(BusinessServices).VisualizeAllData(Entity, null, null, true);
            if (Entity is IHasPremixOption premixEnabledFormula && premixEnabledFormula.CalculateAnalysisOnEndProduct)
            {
                analysisCalculator.CalculateAnalysisDisplayValuesWithoutCalculatedNutrientsOnEndProduct();
                analysisCalculator.CalculateReferenceDisplayValues();
                analysisCalculator.CalculatePreviousSolutionDisplayValues();
                analysisCalculator.CalculateSumsOnEndProduct(true);
            }
        }

        // Marking the optimization invalid happens in both modes, since any rate change makes the
        // previous solution stale.
        formulaHelper.SetOptimizationInvalid(Entity);

        return FunctionResponse.Ok();
    }
}
