/*
 * Expands a list of packaging values, each naming either a single packaging material or a
 * packaging group, into per-material contributions carrying quantity and weight, and derives
 * weight and price totals from them. The async GetFlattenedMaterials loads the referenced groups
 * from the domain object cache first. It then loads the materials referenced directly or as group
 * members, and hands both dictionaries to the synchronous overload that does the expansion. The
 * formula weight and price methods work from a packaging set and a formula instead, turning volume
 * units into weight through the formula's density.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Packaging;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers;

public class PackagingCompositionHelper
{
    private readonly IBestmixSharedBusinessServices _sharedBusinessServices;
    private readonly UnitConverter.UnitConverter _unitConverter;
    private readonly UnitConverterPrice _priceConverter;
    private readonly WorkingDataSet _wds;

    public PackagingCompositionHelper(
        IBestmixSharedBusinessServices sharedBusinessServices,
        UnitConverter.UnitConverter unitConverter,
        UnitConverterPrice priceConverter,
        WorkingDataSet wds)
    {
        _sharedBusinessServices = sharedBusinessServices;
        _unitConverter = unitConverter;
        _priceConverter = priceConverter;
        _wds = wds;
    }

    public async Task<List<PackagingMaterialContribution>> GetFlattenedMaterials(List<PackagingValue> packagingValues)
    {
        var packagingGroupsById = await GetPackagingGroupsById(packagingValues);
        var packagingMaterialsById = await GetPackagingMaterialsById(packagingValues, packagingGroupsById);

        return GetFlattenedMaterials(packagingValues, packagingGroupsById, packagingMaterialsById);
    }

    /// <summary>
    /// Entries whose id is absent from the dictionaries are skipped silently, and a value that is
    /// neither material nor group adds nothing.
    /// </summary>
    public List<PackagingMaterialContribution> GetFlattenedMaterials(List<PackagingValue> packagingValues, Dictionary<int, PackagingGroup> packagingGroupsById, Dictionary<int, PackagingMaterial> packagingMaterialsById)
    {
        List<PackagingMaterialContribution> contributions = new List<PackagingMaterialContribution>();

        foreach (PackagingValue combination in packagingValues)
        {
            if (combination.IsPackagingMaterial)
            {
                if (packagingMaterialsById.TryGetValue(combination.MaterialId, out var pm))
                {
                    // A null quantity counts as zero, so the material still appears in the result
                    // with zero weight.
                    double quantity = combination.Quantity ?? 0;
                    contributions.Add(new PackagingMaterialContribution(pm, quantity, Weight: (pm.Weight ?? 0) * quantity));
                }
            }
            else if (combination.IsPackagingGroup)
            {
                if (packagingGroupsById.TryGetValue(combination.MaterialId, out var pg))
                {
                    foreach (PackagingGroupMaterialValue groupMaterialValue in pg.PackagingMaterialValues)
                    {
                        if (packagingMaterialsById.TryGetValue(groupMaterialValue.PackagingMaterialId, out var pm))
                        {
                            // Member quantities scale by the outer quantity: a group used 3 times
                            // holding 2 of a material gives quantity 6 and weight 6 times that
                            // material's weight, with a null weight counting as 0.
                            var quantity = (groupMaterialValue.Quantity ?? 0) * (combination.Quantity ?? 0);
                            contributions.Add(new PackagingMaterialContribution(pm, quantity, Weight: (pm.Weight ?? 0) * quantity));
                        }
                    }
                }
            }
        }

        return contributions;
    }

    public double GetPackagingSetWeight(IEnumerable<PackagingMaterialContribution> contributions)
    {
        return contributions.Sum(x => x.Weight);
    }

    /// <summary>
    /// For a volume unit the set's weight is read as a volume and multiplied by density, so 2 with
    /// density 1.5 gives 3, and a missing density gives null. Otherwise the stored weight is
    /// returned only when a unit is set.
    /// </summary>
    public double? GetFormulaWeight(PackagingSet packagingSet, Formula formula)
    {
        if (packagingSet.WeightUnit?.UnitType.Name == BestmixUnitType.VolumeUnit.Name)
        {
            if (formula.Density == null) return null;

            return (packagingSet.Weight ?? 0) * formula.Density.Value;
        }

        return packagingSet.WeightUnit is null ? null : packagingSet.Weight;
    }

    public double? GetFormulaPrice(PackagingSet packagingSet, Formula formula)
    {
        double? weightInKg;

        if (packagingSet.WeightUnit?.UnitType.Name == BestmixUnitType.VolumeUnit.Name)
        {
            if (formula.Density == null) return null;

            // Volume times density is passed through the unit converter with the set's own weight
            // unit id.
            weightInKg = _unitConverter.ConvertValueFromBaseToUnit(packagingSet.Weight * formula.Density.Value, packagingSet.WeightUnitId, false);
        }
        else
        {
            weightInKg = packagingSet.VisualWeight;
        }

        // A missing weight counts as zero here, so the price becomes zero rather than null unless
        // the total price or a factor is null.
        var weightInFormulaPriceUnit = formula.VisualTotalPriceOnProduct * (weightInKg ?? 0);
        // Ratio of the working data set's price weight unit factor to the set's weight unit
        // factor; if either unit is missing the ratio, and so the returned price, is null.
        var packagingSetWeightFactor = _wds.PriceWeightUnit?.Factor / packagingSet.WeightUnit?.Factor;

        return weightInFormulaPriceUnit * packagingSetWeightFactor;
    }

    async Task<Dictionary<int, PackagingGroup>> GetPackagingGroupsById(List<PackagingValue> packagingValues)
    {
        // Only group-type entries are looked up here.
        var packagingGroupIds = packagingValues.Where(x => x.IsPackagingGroup).Select(x => x.MaterialId).ToList();
        return (await _sharedBusinessServices.DomainObjectCache.Cache<PackagingGroup>(packagingGroupIds))
            .ToDictionary(x => x.Id, x => x);
    }

    async Task<Dictionary<int, PackagingMaterial>> GetPackagingMaterialsById(List<PackagingValue> packagingValues, Dictionary<int, PackagingGroup> packagingGroupsById)
    {
        // Member ids come from the loaded groups, so this must run after GetPackagingGroupsById;
        // Distinct makes a material referenced both directly and via a group be requested once.
        var packagingMaterialIds = packagingValues.Where(x => x.IsPackagingMaterial).Select(x => x.MaterialId)
            .Concat(packagingGroupsById.Values.SelectMany(x => x.PackagingMaterialValues).Select(x => x.PackagingMaterialId))
            .Distinct()
            .ToList();

        return (await _sharedBusinessServices.DomainObjectCache.Cache<PackagingMaterial>(packagingMaterialIds))
            .ToDictionary(x => x.Id, x => x);
    }

    /// <summary>
    /// A null price list gives null rather than zero.
    /// </summary>
    public double? GetPackagingSetPrice(IEnumerable<PackagingMaterialContribution> contributions, MaterialPriceList? materialPriceList)
    {
        if (materialPriceList is null) return null;

        return contributions.Sum(contribution =>
        {
            // Only price values of the packaging material type with the contribution's material id
            // match; when none does, the price counts as zero.
            var packagingMaterialValue = materialPriceList.MaterialPriceValues.FirstOrDefault(x =>
                x.MaterialTypeName == BestmixDomainType.PackagingMaterial.Name
                && x.MaterialId == contribution.PackagingMaterial.Id);
            // The stored value is converted into the working data set's currency before being
            // multiplied by the quantity.
            var price = _priceConverter.ConvertValueFromBaseToUnitSystem(packagingMaterialValue?.Value, materialPriceList, _wds.CurrencyId, false);

            return (price ?? 0) * contribution.Quantity;
        });
    }
}

/// <summary>
/// Weight is set by GetFlattenedMaterials to the material's weight times Quantity.
/// </summary>
public sealed record PackagingMaterialContribution(PackagingMaterial PackagingMaterial, double Quantity, double Weight);
