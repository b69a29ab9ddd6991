/*
 * A keyed collection of ingredient overlays, with a map by nutrient id that is built over the
 * collection itself. The delegate constructor creates one overlay per nutrient, and all of them
 * share the same get and set delegates.
 */
namespace Bestmix.Domain.Dtos.Formulas;

using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using NorrorelEnums;
using DomainObjectInterfaces;

public partial class ScriptFormulaIngredientOverlayCollection : BlobValueCollection<int, ScriptFormulaIngredientOverlay>
{
    private readonly ObservableCollectionMap<int, ScriptFormulaIngredientOverlay> _nutrientIdMap;

    public ScriptFormulaIngredientOverlayCollection()
    {
        _nutrientIdMap = new ObservableCollectionMap<int, ScriptFormulaIngredientOverlay>(x => x.Id, this);
    }

    public ScriptFormulaIngredientOverlayCollection(
        IEnumerable<INutrient> nutrients,
        Func<int, BestmixAnalysisBase, double?> getAnalysisValue,
        Action<int, BestmixAnalysisBase, double?> setAnalysisValue) : this()
    {
        AddRange(nutrients
            .Select(x => new ScriptFormulaIngredientOverlay(x.Id, getAnalysisValue, setAnalysisValue)));
    }

    public bool TryGetByNutrientId(int nutrientId, out ScriptFormulaIngredientOverlay? value)
    {
        return _nutrientIdMap.TryGetValue(nutrientId, out value);
    }

    public ScriptFormulaIngredientOverlay? GetByNutrientId(int nutrientId)
    {
        return _nutrientIdMap.GetValue(nutrientId);
    }

    /// <summary>
    /// Returns the same Id the map indexes by, which keeps the base collection's key in line with
    /// the lookups.
    /// </summary>
    protected override int GetKey(ScriptFormulaIngredientOverlay value)
    {
        return value.Id;
    }

    protected override ObservableCollectionMap<int, ScriptFormulaIngredientOverlay> GetObservableCollectionMap()
    {
        return _nutrientIdMap;
    }

    protected override int ConvertDomainKeyToKey(string domainKey)
    {
        // A domain key is the decimal text of the id, so "42" gives 42. Non-numeric text makes
        // Convert.ToInt32 throw.
        return Convert.ToInt32(domainKey);
    }
}
