/*
 * Keeps PackagingValue entries, copies them, and flattens them into one list of materials.
 * ConsolidatePackagingValues skips deleted entries. It turns each packaging group into its
 * historical parts, multiplied by the group's quantity. AddOrMergeMaterial then adds up quantities
 * for entries that share a MaterialId.
 */
using Norrorel.Framework.Blobs;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Bestmix.Domain.Blobs;

public class PackagingValueCollection : BlobValueCollection<PackagingValue>, ICloneable
{
    public PackagingValueCollection()
    {
    }

    public PackagingValueCollection(IEnumerable<PackagingValue> content)
    {
        AddRange(content);
    }

    public PackagingValueCollection Clone()
    {
        var result = new PackagingValueCollection();
        // Each item goes through PackagingValue.Clone, so the copies lose deletion flags and
        // historical fields.
        result.AddRange(this.Select(x => x.Clone()));
        return result;
    }

    object ICloneable.Clone() => Clone();

    public List<PackagingValue> ConsolidatePackagingValues()
    {
        var result = new List<PackagingValue>();

        foreach (var packagingValue in this.Where(x => !x.IsDeleted))
        {
            if (!packagingValue.IsPackagingGroup)
            {
                AddOrMergeMaterial(result, packagingValue);
            }
            else
            {
                // A null history adds nothing. Group quantity 3 with a part of 0.5 gives 1.5, and
                // a null quantity on either side counts as 0.
                foreach (var historicalPackagingValue in packagingValue.HistoricalPackagingValues ?? [])
                {
                    AddOrMergeMaterial(result, new PackagingValue
                    {
                        MaterialId = historicalPackagingValue.MaterialId,
                        MaterialTypeName = historicalPackagingValue.MaterialTypeName,
                        Quantity = historicalPackagingValue.Quantity.GetValueOrDefault() * packagingValue.Quantity.GetValueOrDefault(),
                        HistoricalWeight = historicalPackagingValue.HistoricalWeight,
                        HistoricalPrice = historicalPackagingValue.HistoricalPrice
                    });
                }
            }
        }

        return result;
    }

    private static void AddOrMergeMaterial(List<PackagingValue> result, PackagingValue material)
    {
        // Entries match on MaterialId only. When two type names share an id, they merge, and the
        // first entry's type, weight and price are kept.
        var existingMaterial = result.FirstOrDefault(x =>
            x.MaterialId == material.MaterialId);

        if (existingMaterial == null)
        {
            // A copy of the first entry for an id is kept as given, including its historical
            // weight and price.
            var copy = material.Clone();
            // Clone leaves weight and price unset, so they are copied here.
            copy.HistoricalWeight = material.HistoricalWeight;
            copy.HistoricalPrice = material.HistoricalPrice;
            result.Add(copy);
        }
        else
        {
            // Later entries only add their quantity, with null counted as 0. For example, 2 and
            // then 4 make 6, and two nulls make 0.
            existingMaterial.Quantity = existingMaterial.Quantity.GetValueOrDefault() + material.Quantity.GetValueOrDefault();
        }
    }
}
