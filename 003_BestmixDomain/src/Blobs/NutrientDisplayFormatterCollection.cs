/*
 * Keeps NutrientDisplayFormatter entries keyed by nutrient id, with a map built over this
 * collection for lookups by that id.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs;

public class NutrientDisplayFormatterCollection : BlobValueCollection<int, NutrientDisplayFormatter>
{
    private readonly ObservableCollectionMap<int, NutrientDisplayFormatter> _nutrientIdMap;

    public NutrientDisplayFormatterCollection() {
        // The map reads keys with the same selector as GetKey, so both agree on NutrientId.
        _nutrientIdMap = new ObservableCollectionMap<int, NutrientDisplayFormatter>(x => x.NutrientId, this);
    }

    public NutrientDisplayFormatterCollection(IEnumerable<NutrientDisplayFormatter> content) : this() {
        AddRange(content);
    }

    public override BlobValueCollection<int, NutrientDisplayFormatter> WithoutEmpty() {
        // Returns a new collection holding only entries whose IsNotEmptyOrDefault is true; this
        // one is left unchanged.
        return new NutrientDisplayFormatterCollection(this.Where(x => x.IsNotEmptyOrDefault));
    }

    public NutrientDisplayFormatter GetByNutrientId(int nutrientId) =>
        _nutrientIdMap.GetValue(nutrientId);


    protected override int GetKey(NutrientDisplayFormatter value) => value.NutrientId;

    protected override ObservableCollectionMap<int, NutrientDisplayFormatter> GetObservableCollectionMap() =>
        _nutrientIdMap;

    /// <summary>
    /// Domain keys are parsed with Convert.ToInt32, which throws FormatException on non-numeric
    /// text.
    /// </summary>
    protected override int ConvertDomainKeyToKey(string domainKey) =>
        Convert.ToInt32(domainKey);
}
