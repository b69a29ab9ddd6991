/*
 * Computes, for a packaging set, a weight-weighted average of each packaging property across all
 * the materials it contains, and writes the results into the set's property values. The async
 * entry point gathers the non-deleted packaging rows and loads the referenced packaging groups
 * through the shared cache. It then loads the materials referenced either directly or inside those
 * groups, so the groups must be loaded first. The synchronous overload flattens the rows into
 * material weight contributions and sums property value times weight per property id. It divides
 * each sum by the total weight of all contributions, then updates or adds one set value per
 * requested property.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.ListObjects.Packaging;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs.Packaging;

namespace Bestmix.Business.Helpers;

public class PackagingPropertyCalculatorHelper
{
    private readonly IBestmixSharedBusinessServices _sharedBusinessServices;

    public PackagingPropertyCalculatorHelper(IBestmixSharedBusinessServices sharedBusinessServices)
    {
        _sharedBusinessServices = sharedBusinessServices;
    }
    
    public async Task CalculatePackagingProperties(PackagingSet packagingSet, IEnumerable<ListPackagingProperty> packagingProperties)
    {
        // Deleted rows are dropped here, so they contribute neither weight nor property values to
        // any average.
        List<PackagingValue> packagingValues = packagingSet.Packaging.Where(x => !x.IsDeleted).ToList();
        Dictionary<int, PackagingGroup> packagingGroupsById = await GetPackagingGroupsById(packagingValues);
        // Runs after the group lookup because the material ids listed inside the loaded groups are
        // part of what gets cached.
        Dictionary<int, PackagingMaterial> packagingMaterialsById = await GetPackagingMaterialsById(packagingValues, packagingGroupsById);
        
        CalculatePackagingProperties(packagingSet, packagingProperties, packagingValues, packagingGroupsById, packagingMaterialsById);
    }
    
    public void CalculatePackagingProperties(PackagingSet packagingSet, IEnumerable<ListPackagingProperty> packagingProperties, List<PackagingValue> packagingValues, Dictionary<int, PackagingGroup>? packagingGroupsById, Dictionary<int, PackagingMaterial>? packagingMaterialsById)
    {
        // Step 1: Calculate weighted average for all packaging properties
        Dictionary<int, double?> weightedAveragesByPropertyId = CalculateWeightedAverageValuesByPropertyId(packagingValues, packagingGroupsById, packagingMaterialsById);

        // Step 2: Apply calculated values to packaging properties in the packaging set
        Dictionary<int, PackagingSetPropertyValue> packagingSetPropertiesByPropertyId = packagingSet.PackagingSetPropertyValues.ToDictionary(x => x.PackagingPropertyId);
        
        // Only properties in the supplied list are written, and averages for other property ids
        // are discarded. The lookup built just above throws if the set already holds two values
        // with the same property id.
        foreach (ListPackagingProperty packagingProperty in packagingProperties)
        {
            // A property that no contributing material has a value for is missing from the
            // averages, so TryGetValue leaves calculatedValue null and the stored value is
            // overwritten with null rather than kept.
            weightedAveragesByPropertyId.TryGetValue(packagingProperty.Id, out double? calculatedValue);
            
            if (packagingSetPropertiesByPropertyId.TryGetValue(packagingProperty.Id, out PackagingSetPropertyValue? packagingSetPropertyValue))
            {
                packagingSetPropertyValue.Value = calculatedValue;
            }
            else
            {
                // A set with no value yet for this property gets a new one appended that carries
                // the computed result, which may be null.
                packagingSet.PackagingSetPropertyValues.Add(new PackagingSetPropertyValue()
                {
                    PackagingPropertyId = packagingProperty.Id, 
                    Value = calculatedValue
                });
            }
             
        }
    }


    
    /// <summary>
    /// Example: material A with weight 2 and row quantity 3 contributes 6. A group holding 4 of
    /// material B (weight 1), used twice, contributes 8, for a total of 14. If property P is 10 on
    /// A and 5 on B, the sum is 60 + 40 = 100 and the average is 100 / 14 ≈ 7.14. A material
    /// without P still adds its weight to the 14, which lowers P's average.
    /// </summary>
    public Dictionary<int, double?> CalculateWeightedAverageValuesByPropertyId(List<PackagingValue> packagingValues, Dictionary<int, PackagingGroup> packagingGroupsById, Dictionary<int, PackagingMaterial> packagingMaterialsById)
    {
        // Step 1: Flatten packaging structure into material-level entries: contribution = property material weight * quantity.
        List<PackagingMaterialWeightContribution> packagingMaterialWeightContributions = GetPackagingMaterialWeightContributions(packagingValues, packagingGroupsById, packagingMaterialsById);

        // Step 2: Calculate total packaging weight used as denominator in weighted averages.
        double totalPackagingWeight = GetTotalPackagingWeight(packagingMaterialWeightContributions);

        // Step 3: Sum weighted contributions for each property id.
        Dictionary<int, double> weightedPropertySums = GetWeightedPropertyValueSums(packagingMaterialWeightContributions);

        // Step 4: Convert weighted sums to weighted averages and return as nullable values.
        Dictionary<int, double?> weightedAveragesByPropertyId = new();

        foreach (KeyValuePair<int, double> weightedPropertySumPair in weightedPropertySums)
        {
            weightedAveragesByPropertyId[weightedPropertySumPair.Key] = CalculateWeightedAveragePropertyValue(weightedPropertySumPair.Value, totalPackagingWeight);
        }

        return weightedAveragesByPropertyId;
    }

    private async Task<Dictionary<int, PackagingGroup>> GetPackagingGroupsById(List<PackagingValue> packagingValues)
    {
        List<int> packagingGroupIds = packagingValues.Where(x => x.IsPackagingGroup)
            .Select(x => x.MaterialId).ToList();
        
        // Group rows carry the group's id in MaterialId, so those ids are what is fetched from the
        // domain object cache.
        return (await _sharedBusinessServices.DomainObjectCache.Cache<PackagingGroup>(packagingGroupIds)).ToDictionary(x => x.Id, x => x);
    }

    private async Task<Dictionary<int, PackagingMaterial>> GetPackagingMaterialsById(List<PackagingValue> packagingValues, Dictionary<int, PackagingGroup> packagingGroupsById)
    {
        List<int> materialIdsUsedInPackaging = packagingValues.Where(x => x.IsPackagingMaterial).Select(x => x.MaterialId).ToList();
        List<int> materialIdsUsedInPackagingGroups = packagingGroupsById.Values.SelectMany(x => x.PackagingMaterialValues).Select(x => x.PackagingMaterialId).ToList();
        // Distinct keeps a material from being requested twice when it is used directly and inside
        // a group, or by several groups.
        List<int> materialIdsToCache = materialIdsUsedInPackaging.Concat(materialIdsUsedInPackagingGroups).Distinct().ToList();
        
        return (await _sharedBusinessServices.DomainObjectCache.Cache<PackagingMaterial>(materialIdsToCache)).ToDictionary(x => x.Id, x => x);
    }

    private static List<PackagingMaterialWeightContribution> GetPackagingMaterialWeightContributions(List<PackagingValue> packagingValues, Dictionary<int, PackagingGroup> packagingGroupsById, Dictionary<int, PackagingMaterial> packagingMaterialsById)
    {
        List<PackagingMaterialWeightContribution> packagingMaterialWeightContributions = new();

        foreach (PackagingValue packagingValue in packagingValues)
        {
            // Rows that are neither material nor group, or whose material or group was not loaded,
            // add nothing.
            if (packagingValue.IsPackagingMaterial)
            {
                // For packaging material entries: weight contribution = material weight * quantity.
                if (packagingMaterialsById.TryGetValue(packagingValue.MaterialId, out PackagingMaterial? packagingMaterial))
                {
                    // A null weight or quantity counts as zero. This gives a zero-weight
                    // contribution that changes neither the numerator nor the denominator.
                    double packagingMaterialWeight = (packagingMaterial.Weight ?? 0) * (packagingValue.Quantity ?? 0);
                    packagingMaterialWeightContributions.Add(new PackagingMaterialWeightContribution(packagingMaterial, packagingMaterialWeight));
                }
            }
            else if (packagingValue.IsPackagingGroup && packagingGroupsById.TryGetValue(packagingValue.MaterialId, out PackagingGroup? packagingGroup))
            {
                // For packaging group entries: expand each group material row and include packaging instance quantity.
                foreach (PackagingGroupMaterialValue packagingGroupMaterialValue in packagingGroup.PackagingMaterialValues)
                {
                    if (packagingMaterialsById.TryGetValue(packagingGroupMaterialValue.PackagingMaterialId, out PackagingMaterial? packagingMaterial))
                    {
                        // The material weight is multiplied by its quantity per group and by how
                        // many groups the row uses, e.g. 1 × 4 × 2 = 8.
                        double packagingMaterialWeight = (packagingMaterial.Weight ?? 0) * (packagingGroupMaterialValue.Quantity ?? 0) * (packagingValue.Quantity ?? 0);
                        packagingMaterialWeightContributions.Add(new PackagingMaterialWeightContribution(packagingMaterial, packagingMaterialWeight));
                    }
                }
            }
        }

        return packagingMaterialWeightContributions;
    }

    private static double GetTotalPackagingWeight(IEnumerable<PackagingMaterialWeightContribution> packagingMaterialWeightContributions)
    {
        return packagingMaterialWeightContributions.Sum(x => x.Weight);
    }

    private static Dictionary<int, double> GetWeightedPropertyValueSums(IEnumerable<PackagingMaterialWeightContribution> packagingMaterialWeightContributions)
    {
        Dictionary<int, double> weightedPropertySumsByPropertyId = new Dictionary<int, double>();

        foreach (PackagingMaterialWeightContribution packagingMaterialWeightContribution in packagingMaterialWeightContributions)
        {
            // Null property values are skipped, so a material lacking a value adds nothing to that
            // property's sum but still counts in the total weight.
            foreach (PackagingPropertyValue packagingPropertyValue in packagingMaterialWeightContribution.PackagingMaterial.PackagingPropertyValues.Where(x => x.Value.HasValue))
            {
                // TryAdd seeds the running sum at zero the first time a property id is seen, so
                // the next line can accumulate without an existence check.
                weightedPropertySumsByPropertyId.TryAdd(packagingPropertyValue.PackagingPropertyId, 0d);
                weightedPropertySumsByPropertyId[packagingPropertyValue.PackagingPropertyId] += packagingPropertyValue.Value!.Value * packagingMaterialWeightContribution.Weight;
            }
        }

        return weightedPropertySumsByPropertyId;
    }

    private static double CalculateWeightedAveragePropertyValue(double weightedPropertyValueSum, double totalPackagingWeight)
    {
        // A total weight of zero, for example when all weights or quantities are missing, yields 0
        // for every property instead of dividing by zero.
        return totalPackagingWeight == 0 ? 0 : weightedPropertyValueSum / totalPackagingWeight;
    }

    /// <summary>
    /// Pairs a material with its effective weight, so property lookup and weighting share one flat
    /// list.
    /// </summary>
    private sealed record PackagingMaterialWeightContribution(PackagingMaterial PackagingMaterial, double Weight)
    {
    }
}
