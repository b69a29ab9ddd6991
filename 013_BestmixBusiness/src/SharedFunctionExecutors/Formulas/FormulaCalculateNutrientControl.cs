/*
 * Computes nutrient-control values for the executor's formula entity and can also merge them per
 * ingredient material, returning both lists as one JSON object. Execute loads the nutrient list
 * objects into the cache and then calls CalculateNutrientControlCompositionAnalysisValues, which
 * builds one list of nutrient-control rows from the unmixed composition. The function's Bool
 * argument decides whether ConsolidateNutrientControlData then merges the ingredient rows that
 * share a material. The ingredient analysis, any historical sub-product analysis and the included
 * formulas all feed that same list, and a single product value override is used for all of them.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
	[ExecutesSharedFunction(nameof(FormulaCalculateNutrientControl))]
	public sealed class FormulaCalculateNutrientControl : BestmixSharedFunctionExecutor<Formula>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
            // An absent Bool argument reads as false, and the consolidated list then stays empty.
            bool calculateConsolidatedComposition = args.Bool.GetValueOrDefault();

            FormulaHelper formulaHelper = new(BusinessServices);
            CompositionAnalysisCalculator compositionAnalysisCalculator = new(BusinessServices);
            NutrientControlAnalysisCalculator nutrientControlAnalysisCalculator = new(BusinessServices);
            FormulaCache formulaCache = Entity.FormulaRelatedData.FormulaCache;

            // The cache has to be filled before Get on the next line reads from it. No id filter
            // is passed, so every nutrient is requested.
            await BusinessServices.ListObjectCache.CacheListObjects<ListNutrient>();

            IEnumerable<ListNutrient> nutrients = BusinessServices.ListObjectCache.Get<ListNutrient>();

            List<NutrientControlCompositionAnalysisValue> nutrientControlNutrientValues = await CalculateNutrientControlCompositionAnalysisValues(nutrients, formulaCache, formulaHelper, compositionAnalysisCalculator, nutrientControlAnalysisCalculator);
            // This starts as an empty list so the response always has a consolidated list, even
            // when no consolidation was asked for.
            List<NutrientControlConsCompAnalysisValue> nutrientControlConsolidatedValues = [];

            if (calculateConsolidatedComposition)
            {
                nutrientControlConsolidatedValues = ConsolidateNutrientControlData(nutrientControlNutrientValues);
			}

            CalculateNutrientControlResponse resp = new(nutrientControlNutrientValues, nutrientControlConsolidatedValues);
            return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(resp));
        }

        private async Task<List<NutrientControlCompositionAnalysisValue>> CalculateNutrientControlCompositionAnalysisValues(IEnumerable<ListNutrient> nutrients, FormulaCache formulaCache, FormulaHelper formulaHelper, CompositionAnalysisCalculator compositionAnalysisCalculator, NutrientControlAnalysisCalculator nutrientControlAnalysisCalculator)
        {
            // Every later step reads this unmixed composition: the ingredient analysis, the
            // product check and the nutrient-control calculation.
            var composition = formulaHelper.UnmixComposition(Entity, Entity, true, unmixRecipeBaseValidator: FormulaHelper.UnmixRecipeBaseValidator);

            List<IngredientAnalysisValues> ingredientAnalysisValues = await compositionAnalysisCalculator.GetIngredientAnalysis(composition, formulaCache, referenceNutrientId: Entity.ReferenceNutrientId, referenceNutrientBase: Entity.ReferenceNutrientBase, density: Entity.Density, entityIngredientOverlaysCollection: Entity.IngredientOverlays);
            // The rows are copied into a list of the interface type so that product rows of
            // another concrete type can be appended further down.
            List<IMaterialAnalysisValues> materialAnalysisValues = new List<IMaterialAnalysisValues>(ingredientAnalysisValues);

            // Sub-product analysis is only gathered when at least one composition line is a
            // product.
            if (composition.Any(x => x.CompositionValue.IsProduct))
            {
                AnalysisCalculatorData analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(BusinessServices);

				// Only sub-products using the Historical option are handled. Their persisted
				// values are copied into CalculatedValue before the display values are
				// recalculated, so the stored figures are used as the input.
				foreach (Product subProduct in Entity.IncludedSubProducts.Where(x =>  x.UseAnalysisOptionName == BestmixProductMasterUseOption.Historical.Name))
				{
					subProduct.Analysis.ForEach(x =>
					{
						x.CalculatedValue = x.PersistedValue;
						return;
					});

					AnalysisCalculator calculator = new(subProduct, analysisCalculatorData, subProduct.PerBaseForAnalysisUnit);
					calculator.CalculateAnalysisDisplayValues();
				}

				// This uses the same Historical filter as the loop above, keyed by typed id, so
				// the dictionary holds exactly the analyses that were just recalculated.
				var productRecipeBaseAnalysisData = Entity.IncludedSubProducts.Where(x => x.UseAnalysisOptionName == BestmixProductMasterUseOption.Historical.Name).ToDictionary(x => x.GetTypedId(), x => x.Analysis);
                List<MaterialAnalysisValues> productAnalysisValues = compositionAnalysisCalculator.GetRecipeBaseAnalysisValues(composition, productRecipeBaseAnalysisData);
                materialAnalysisValues.AddRange(productAnalysisValues);
            }

            // The default is 1.0. A premix entity with CalculateAnalysisOnEndProduct set uses its
            // InclusionRate instead, for example 0.5, and a null rate falls back to 1.
            double productValueOverride = 1.0;
			if (Entity is IHasPremixOption { CalculateAnalysisOnEndProduct: true })
            {
                productValueOverride = ((IHasPremixOption)Entity).InclusionRate.GetValueOrDefault(1);
            }
            // The list returned here is then changed in place by the two calls that follow.
            List<NutrientControlCompositionAnalysisValue> nutrientControlAnalysisValues = NutrientControlAnalysisCalculator.CalculateNutrientControlAnalysis(null, composition, materialAnalysisValues, productValueOverride);

            // The included formulas add their values to the same list, using the same override.
            await nutrientControlAnalysisCalculator.CalculateNutrientControlIncludedFormulasAnalysis(Entity, nutrientControlAnalysisValues, nutrients, productValueOverride);

            // This runs last so that it sees the rows added by both earlier steps.
            NutrientControlAnalysisCalculator.CleanupRatioNutrientValues(nutrientControlAnalysisValues, nutrients);

            return nutrientControlAnalysisValues;
        }

        /// <summary>
        /// Merges ingredient rows only; all other rows are left out. Rows are grouped by
        /// MaterialId. The first row of each group provides MaterialId, IsConcentrate and a cloned
        /// analysis. Each later row adds its ContributionPercentage and DisplayContributionAbsolute
        /// to the nutrient with the same id. For example, two rows for one material with
        /// contributions 10 and 5 for a nutrient give a single entry with 15.
        /// </summary>
        private static List<NutrientControlConsCompAnalysisValue> ConsolidateNutrientControlData(List<NutrientControlCompositionAnalysisValue> nutrientControlCompositionAnalysis)
        {
            var ingredientsGroupedByMaterialId = nutrientControlCompositionAnalysis.Where(x => x.IsIngredient)
                                                                                		  .GroupBy(x => x.MaterialId)
															   		                      .ToDictionary(x => x.Key, x => x.ToList());

            // The capacity is set to the number of groups because each material yields exactly one
            // consolidated entry.
            List<NutrientControlConsCompAnalysisValue> consolidatedComposition = new List<NutrientControlConsCompAnalysisValue>(ingredientsGroupedByMaterialId.Count);

            foreach (int materialId in ingredientsGroupedByMaterialId.Keys)
            {
                List<NutrientControlCompositionAnalysisValue> compositionsForTheSameIngredient = ingredientsGroupedByMaterialId.GetValueForKey(materialId);

                NutrientControlConsCompAnalysisValue consolidatedIngredient = new();
                for (int i = 0; i < compositionsForTheSameIngredient.Count; i++)
                {
                    NutrientControlCompositionAnalysisValue ingredient = compositionsForTheSameIngredient[i];

                    if (i == 0)
                    {
                        consolidatedIngredient.MaterialId = ingredient.MaterialId;
                        consolidatedIngredient.IsConcentrate = ingredient.IsConcentrate;
                        // The sums below write into the list returned by Clone, not into
                        // ingredient.Analysis itself.
                        consolidatedIngredient.Analysis = ingredient.Analysis.Clone();
                    }
                    else
                    {
                        foreach (var analysisValue in ingredient.Analysis)
                        {
                            // First throws if a later row has a nutrient id that is missing from
                            // the first row's analysis. Every row in a group therefore has to
                            // carry at least the same nutrient ids.
                            NutrientControlNutrientValue sumNutrientValue = consolidatedIngredient.Analysis.First(x => x.NutrientId == analysisValue.NutrientId);

                            // Only these two fields are summed; every other field of the nutrient
                            // value keeps the value from the group's first row.
                            sumNutrientValue.ContributionPercentage = sumNutrientValue.ContributionPercentage + analysisValue.ContributionPercentage;
                            sumNutrientValue.DisplayContributionAbsolute = sumNutrientValue.DisplayContributionAbsolute + analysisValue.DisplayContributionAbsolute;
                        }
                    }
                }

                consolidatedComposition.Add(consolidatedIngredient);
            }

            return consolidatedComposition;
        }
	}
}
