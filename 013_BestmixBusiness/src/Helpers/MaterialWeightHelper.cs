/*
 * Computes a recipe's material weight from its composition and converts stored material weights
 * into the working unit system for display. CalculateMaterialWeight is static and reads only the
 * recipe. The visualizing methods share one unit converter that is built on first use and kept for
 * the helper's lifetime, and CalculateAndVisualizeMaterialWeight runs calculation and
 * visualization in that order.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers
{
    public class MaterialWeightHelper
    {
        private readonly IBestmixSharedBusinessServices _businessServices;
        private UnitConverterComposition _unitConverterCompositionCalculator;

        public MaterialWeightHelper(IBestmixSharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
        }

        /// <summary>
        /// Sums each named, non-empty composition line's absolute amount times one plus its scrap
        /// value, with scrap matched by Id and MaterialTypeName. A missing amount or scrap counts
        /// as 0, and an empty composition gives 0. Example: amounts 2 and 3 with scrap 0.1 on the
        /// first give 2 × 1.1 + 3 = 5.2, or 520 when ApplyFactor100ToComposition is set.
        /// </summary>
        public static double? CalculateMaterialWeight(RecipeBase recipeBase)
        {
            var tmi = recipeBase.FormulaComposition.WithoutEmpty().Where(x => !string.IsNullOrEmpty(x.MaterialTypeName)).Sum(c =>
                                                                                                                             {
                                                                                                                                 var scrapValue = recipeBase.MaterialScrapValues?.FirstOrDefault(s => s.Id == c.Id && s.MaterialTypeName == c.MaterialTypeName)?.ScrapValue ?? 0;

                                                                                                                                 return c.AmountAbsolute.GetValueOrDefault() * (1 + scrapValue);
                                                                                                                             });

            if (recipeBase.ApplyFactor100ToComposition)
            {
                tmi *= 100;
            }

            return tmi;
        }

        public async Task VisualizeMaterialWeight(IHasMaterialWeight entity)
        {
            //visual for material weight (instead of double i will set an object, because returning value is different that setter value)
            await SetUnitConverterCompositionCalculatorIfNeeded();
            var workingDataSet = _businessServices.WorkingDataSet;

            // Converts from the base unit into the working data set's unit system through the
            // cached converter.
            entity.VisualMaterialWeight = _unitConverterCompositionCalculator.ConvertValueFromBaseToUnitSystem(entity.MaterialWeight);

            //by default we will show visual material weight on top in the same unit as in composition
            var withVisualMaterialWeightOnTop = entity as IHasMaterialWeightOnTop;
            // Entities that also show the weight on top get the same visual value tagged with the
            // composition unit id. VisualMaterialWeightOnTop must already exist, since it is
            // written to here, not created.
            if (withVisualMaterialWeightOnTop != null)
            {
                withVisualMaterialWeightOnTop.VisualMaterialWeightOnTop.VisualValue = withVisualMaterialWeightOnTop.VisualMaterialWeight;
                withVisualMaterialWeightOnTop.VisualMaterialWeightOnTop.UnitId = workingDataSet.UnitSystem.CompositionUnitId;
            }
        }

        public async Task CalculateAndVisualizeMaterialWeight(RecipeBase recipeBase)
        {
            // The weight has to be stored first because VisualizeMaterialWeight reads
            // MaterialWeight.
            recipeBase.MaterialWeight = CalculateMaterialWeight(recipeBase);
            await VisualizeMaterialWeight(recipeBase);
        }

        private async Task SetUnitConverterCompositionCalculatorIfNeeded()
        {
            if (_unitConverterCompositionCalculator == null)
            {
                // Built once per helper instance and reused by every later call.
                _unitConverterCompositionCalculator = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices, null);
            }
        }
    }
}
