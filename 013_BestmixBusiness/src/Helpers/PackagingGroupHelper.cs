/*
 * Fills display fields on packaging group member rows: the material's weight converted from base
 * into its own weight unit, a total weight in the composition unit, and the measure description.
 * VisualizePackagingMaterialValues fills the list object cache for the member materials and
 * measures, builds one unit converter and one working data set, then walks every member of every
 * group. CalculateTotalWeight needs Weight set beforehand.
 */
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs.Packaging;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Packaging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers
{
    public class PackagingGroupHelper
    {
        public static async Task VisualizePackagingMaterialValues(List<PackagingGroup> packagingGroups, IBestmixSharedBusinessServices bestmixSharedBusinessServices)
        {
            // The member materials and all measures are each cached in one call before the loop.
            await bestmixSharedBusinessServices.ListObjectCache.CacheListObjects<ListPackagingMaterial>(packagingGroups.SelectMany(x => x.PackagingMaterialValues).Select(pmv => pmv.PackagingMaterialId).ToList());
            await bestmixSharedBusinessServices.ListObjectCache.CacheListObjects<ListMeasure>();
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(bestmixSharedBusinessServices);
            var wds = new WorkingDataSet(bestmixSharedBusinessServices.Context);

            foreach (var packagingGroup in packagingGroups)
            {
                foreach (var packagingMaterialValue in packagingGroup.PackagingMaterialValues)
                {
                    packagingMaterialValue.Weight = unitConverter.ConvertValueFromBaseToUnit(packagingMaterialValue.PackagingMaterial.Weight, packagingMaterialValue.PackagingMaterial.WeightUnitId, false);
                    // Only members with a converted weight get a total weight, because
                    // CalculateTotalWeight rejects a null Weight.
                    if (packagingMaterialValue.Weight.HasValue)
                        CalculateTotalWeight(packagingMaterialValue, unitConverter, wds);
                    // A material without a measure leaves the description null.
                    packagingMaterialValue.MeasureDescription = packagingMaterialValue.PackagingMaterial.Measure?.DescriptionOrNoDescription;
                }
            }
        }

        /// <summary>
        /// Multiplies quantity by weight and converts from the material's weight unit to the unit
        /// system's composition unit, so quantity 4 with weight 0.5 gives 2 before conversion.
        /// Ensure.That stops the call when Weight is null.
        /// </summary>
        public static void CalculateTotalWeight(PackagingGroupMaterialValue packagingMaterialValue, Bestmix.Business.Helpers.UnitConverter.UnitConverter unitConverter, WorkingDataSet wds)
        {
            var msg = "Weight should be calculated before calculating total weight.";
            Ensure.That(packagingMaterialValue.Weight.HasValue, msg);

            packagingMaterialValue.TotalWeight = unitConverter.ConvertFromUnitToUnit(packagingMaterialValue.Quantity * packagingMaterialValue.Weight, packagingMaterialValue.PackagingMaterial.WeightUnitId, wds.UnitSystem.CompositionUnitId);
        }
    }
}
