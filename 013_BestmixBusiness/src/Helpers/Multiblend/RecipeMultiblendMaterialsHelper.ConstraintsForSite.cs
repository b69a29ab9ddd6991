/*
 * Builds and looks up per-site constraint rows for a multiblend recipe, each keyed by a material
 * or contract, a site and a mapped dimension. The Get...ForSite queries pick the listed materials
 * whose existing market or consumption constraint shows a non-negligible visual consumption. The
 * GetOrCreate methods return a matching row from the recipe's collections, or else a new row that
 * is in use with zero consumption, with the visual consumption also zeroed only when a solution is
 * available. The product-only creators build rows that are not in use and carry just the product's
 * visual consumption for the site. The CalculateMinMax methods fill visual minimum and maximum
 * values, scaled by a base-to-unit factor when a converter is supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Utilities;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class RecipeMultiblendMaterialsHelper
    {
        /// <summary>
        /// Joins the market constraints for this site and dimension against materialTypedIds and
        /// keeps those whose visual consumption exceeds 0.00001, with null counted as zero. Results
        /// follow the order of the constraint collection, and a material listed twice in
        /// materialTypedIds is returned twice.
        /// </summary>
        public List<NorrorelTypedId> GetUsedMarketMaterialsForSite(List<NorrorelTypedId> materialTypedIds,
            int siteId
            , int? mappedDimensionId
           )
        {
            // Equals on the nullable dimension treats two nulls as equal, so a null
            // mappedDimensionId selects only rows that have no dimension.
            var usedMaterialList =
                from x in _entity.MaterialMarketConstraints
                where x.SiteId == siteId
                      && Equals(x.DimensionId, mappedDimensionId)
                join y in materialTypedIds on x.MaterialTypedId equals y
                where x.VisualConsumption.GetValueOrDefault() > 0.00001
                select x.MaterialTypedId;
            return usedMaterialList.ToList();
        }

        /// <summary>
        /// Applies the same site, dimension and 0.00001 visual-consumption filter as the market
        /// query above, but to the ordinary consumption constraints.
        /// </summary>
        public List<NorrorelTypedId> GetUsedConsumptionMaterialsForSite(List<NorrorelTypedId> materialTypedIds,
            int siteId
            , int? mappedDimensionId
           )
        {
            var usedMaterialList =
                from x in _entity.MaterialConstraints
                where x.SiteId == siteId
                      && Equals(x.DimensionId, mappedDimensionId)
                join y in materialTypedIds on x.MaterialTypedId equals y
                where x.VisualConsumption.GetValueOrDefault() > 0.00001
                select x.MaterialTypedId;
            return usedMaterialList.ToList();
        }

        /// <summary>
        /// The lookup matches on material, site, stock type and mapped dimension; only when it
        /// finds nothing is a new row built.
        /// </summary>
        public FormulaProjectMaterialStockConstraint GetOrCreateMaterialStockConstraintForSite(BestmixStockSubType stockType, 
            NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId, bool solutionAvailable,
            Dictionary<int, double?> visualProductConsumptionBySiteId, 
            Dictionary<int,Dictionary<NorrorelTypedId, double?>> visualPreviousSolutionConsumptionByMaterialTypedIdBySiteId)
        {
            var materialStockConstraint =
                _entity.MaterialStockConstraints.Find(materialTypedId, siteId, stockType, mappedDimensionId);
            
            if (materialStockConstraint == null)
            {
                // Without a solution, VisualConsumption is left at its default instead of being
                // set to zero.
                if (!solutionAvailable)
                {
                    materialStockConstraint = new FormulaProjectMaterialStockConstraint(materialTypedId.DomainTypeName, materialTypedId.Id,
                        siteId, stockType, mappedDimensionId)
                        { Use = true, Consumption = 0.0 };
                }
                else
                {
                    materialStockConstraint = new FormulaProjectMaterialStockConstraint(materialTypedId.DomainTypeName, materialTypedId.Id,
                        siteId, stockType, mappedDimensionId)
                        { Use = true, Consumption = 0.0, VisualConsumption = 0.0 };
                }
            }

            // This runs for found rows as well as new ones, so an existing row has its product
            // consumption overwritten on every call; a null dictionary yields null.
            materialStockConstraint.VisualProductConsumption = visualProductConsumptionBySiteId?.GetValueForKey(siteId);
            // A two-level lookup, first by site and then by material, where a null at either level
            // leaves the value null.
            materialStockConstraint.VisualPreviousSolutionConsumption =
                visualPreviousSolutionConsumptionByMaterialTypedIdBySiteId?.GetValueForKey(siteId)?.GetValueForKey(materialTypedId);
            return materialStockConstraint;
        }

        /// <summary>
        /// Static and reads only the recipe passed in; the match is on id, sub-type name, site and
        /// mapped dimension.
        /// </summary>
        public static FormulaProjectInternalMaterialConstraint GetOrCreateInternalMaterialConstraintForSite(RecipeMultiblend recipeMultiblend,
            int id, string domainSubTypeName, int siteId, int? mappedDimensionId, bool solutionAvailable)
        {
            var internalMaterialConstraint =
                recipeMultiblend.InternalMaterialConstraints.Find(id, domainSubTypeName, siteId, mappedDimensionId);

            if (internalMaterialConstraint == null)
            {
                if (!solutionAvailable)
                {
                    // Without a solution the new row is returned at once with VisualValue left
                    // unset; both branches end up returning the new row.
                    return new FormulaProjectInternalMaterialConstraint(id, domainSubTypeName,
                        siteId, mappedDimensionId)
                    { Value = 0.0, NumberUsed = 0 };
                }
                else
                {
                    internalMaterialConstraint = new FormulaProjectInternalMaterialConstraint(id, domainSubTypeName,
                        siteId, mappedDimensionId)
                    { Value = 0.0, VisualValue = 0.0, NumberUsed = 0 };
                }
            }

            return internalMaterialConstraint;
        }

        /// <summary>
        /// Always builds a fresh row and never looks up an existing one; Use is false, and both
        /// consumption and visual consumption are zero, so only the product's visual consumption
        /// for the site is carried.
        /// </summary>
        public FormulaProjectMaterialConstraint CreateProductOnlyMaterialConsumptionConstraintForSite(
            NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId,
            Dictionary<int, double?> visualProductConsumptionBySiteId)
        {
            var materialConstraint = new FormulaProjectMaterialConstraint(materialTypedId.DomainTypeName,
                materialTypedId.Id,
                siteId, mappedDimensionId)
                { Use = false, Consumption = 0.0, VisualConsumption = 0.0 };

            materialConstraint.VisualProductConsumption = visualProductConsumptionBySiteId?.GetValueForKey(siteId);
            return materialConstraint;
        }

        /// <summary>
        /// Same shape as the consumption version, but it yields a market constraint row.
        /// </summary>
        public FormulaProjectMaterialMarketConstraint CreateProductOnlyMaterialMarketConstraintForSite(
            NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId,
            Dictionary<int, double?> visualProductConsumptionBySiteId)
        {
            var materialConstraint = new FormulaProjectMaterialMarketConstraint(materialTypedId.DomainTypeName,
                materialTypedId.Id,
                siteId, mappedDimensionId)
                { Use = false, Consumption = 0.0, VisualConsumption = 0.0 };

            materialConstraint.VisualProductConsumption = visualProductConsumptionBySiteId?.GetValueForKey(siteId);

            return materialConstraint;
        }

        /// <summary>
        /// Same as the other product-only creators, with the stock type added to the row's key.
        /// </summary>
        public FormulaProjectMaterialStockConstraint CreateProductOnlyMaterialStockConstraintForSite(
            BestmixStockSubType stockType, NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId,
            Dictionary<int, double?> visualProductConsumptionBySiteId)
        {
            var materialConstraint = new FormulaProjectMaterialStockConstraint(materialTypedId.DomainTypeName,
                materialTypedId.Id,
                siteId, stockType, mappedDimensionId)
                { Use = false, Consumption = 0.0, VisualConsumption = 0.0 };

            materialConstraint.VisualProductConsumption = visualProductConsumptionBySiteId?.GetValueForKey(siteId);
            return materialConstraint;
        }

        /// <summary>
        /// A single factor is computed by converting 1 from base units and is then multiplied into
        /// every limit. For example, if 1 converts to 1000, a Minimum of 2.5 becomes a
        /// VisualMinimum of 2500. A null conversion defaults the factor to 0, which turns every
        /// non-null limit into 0.
        /// </summary>
        public void CalculateMinMaxVisualValues<T>(IEnumerable<T> materialConstraints, UnitConverterConsumption unitConverter)
            where T : IHasMinMaxLowerUpperLimit, IHasVisualMinMax
        {
            var valueToMultiplyWithforBaseToSystem =
                unitConverter.ConvertValueFromBaseToUnitSystem(1).GetValueOrDefault();

            foreach (var materialConstraint in materialConstraints)
            {
                // A null limit stays null rather than becoming zero.
                materialConstraint.VisualMinimum = materialConstraint?.Minimum != null
                    ? materialConstraint.Minimum * valueToMultiplyWithforBaseToSystem
                    : null;
                materialConstraint.VisualMaximum = materialConstraint?.Maximum != null
                    ? materialConstraint.Maximum * valueToMultiplyWithforBaseToSystem
                    : null;
            }
        }

        /// <summary>
        /// Only MainComb internal constraints get visual limits, copied without unit scaling; all
        /// other types keep whatever visual values they already hold.
        /// </summary>
        public void CalculateMinMaxVisualValues(IEnumerable<FormulaProjectInternalMaterialConstraint> internalMaterialConstraints)
        {
            foreach (var internalMaterialConstraint in internalMaterialConstraints)
            {
                if (internalMaterialConstraint.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb)
                {
                    internalMaterialConstraint.VisualMinimum = internalMaterialConstraint?.Minimum;
                    internalMaterialConstraint.VisualMaximum = internalMaterialConstraint?.Maximum;
                }
            }
        }

        public async Task CalculateMinMaxConsumptionAndSensitivityVisualValues<T>(
            IEnumerable<T> materialConstraints)
            where T : IHasMinMaxLowerUpperLimit, IHasVisualMinMax, IHasRestrictionSensitivity, IHasConsumption
        {
            //Construct converter for min/max
            UnitConverterConsumption unitConverter = 
                await UnitConverterFactory.BuildUnitConsumptionConverter(_businessServices);
            // The converter is built once and reused, so the min/max limits and the consumption
            // and sensitivity values share the same unit system.
            CalculateMinMaxVisualValues(materialConstraints, unitConverter);

            //construct the converter value for consumption and sensitivity
            double? unitConversionFactorConsumption =
                unitConverter.ConvertValueFromBaseToUnitSystem(1);
            // Unlike the min/max path, this factor is passed on as nullable rather than defaulted
            // to 0.
            VisualizeConsumptionAndSensitivity(true, unitConversionFactorConsumption,
                materialConstraints);
        }

        /// <summary>
        /// A transfer constraint belongs to the requested row when it is for that material and the
        /// project holds the material with the requested concentrate flag.
        /// </summary>
        public static bool ValidateConstraint(RecipeMultiblend recipeMultiblend, IHasTransfer constraint,
            NorrorelTypedId materialTypedId, bool isConcentrate)
        {
            // Returns false when the recipe holds no materials, even if the constraint's material
            // matches.
            return constraint.MaterialTypedId == materialTypedId
                   && recipeMultiblend.Materials.Any(x => x.MaterialTypedId == materialTypedId && x.IsConcentrate == isConcentrate);
        }

        public static FormulaProjectContractMaterialConstraint GetOrCreateContractConstraintForSite(RecipeMultiblend recipeMultiblend,
            NorrorelTypedId contractTypedId, int siteId, int? mappedDimensionId, bool solutionAvailable,
            Dictionary<int, Dictionary<NorrorelTypedId, double?>> visualPreviousSolutionConsumptionByContractTypedIdBySiteId)
        {
            // The lookup matches on contract, site and mapped dimension.
            FormulaProjectContractMaterialConstraint contractConstraint =
                recipeMultiblend.ContractMaterialConstraints.Find(contractTypedId, siteId, mappedDimensionId);
            
            // Missing rows are created the same way as stock rows: in use, with zero consumption,
            // and with zero visual consumption only when a solution is available.
            if (contractConstraint == null)
            {
                if (!solutionAvailable)
                {
                    contractConstraint = new FormulaProjectContractMaterialConstraint(contractTypedId.DomainTypeName,
                        contractTypedId.Id,
                        siteId, mappedDimensionId)
                        { Use = true, Consumption = 0.0 };
                }
                else
                {
                    contractConstraint = new FormulaProjectContractMaterialConstraint(contractTypedId.DomainTypeName,
                        contractTypedId.Id,
                        siteId, mappedDimensionId)
                        { Use = true, Consumption = 0.0, VisualConsumption = 0.0 };
                }
            }
            
            // Set on found and new rows alike, using a lookup by site and then by contract;
            // contract rows get no product consumption value.
            contractConstraint.VisualPreviousSolutionConsumption =
                visualPreviousSolutionConsumptionByContractTypedIdBySiteId?.GetValueForKey(siteId)?.GetValueForKey(contractTypedId);
            return contractConstraint;
        }
    }
}
