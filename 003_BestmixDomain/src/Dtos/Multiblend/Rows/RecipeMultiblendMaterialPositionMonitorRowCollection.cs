using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

/// <summary>
///     Collection of stock constraints for multiblends.
/// </summary>
public class RecipeMultiblendMaterialPositionMonitorRowCollection : OverwritableCollection<RecipeMultiblendMaterialPositionMonitorRow>
{
    /// <summary>
    ///     Initializes a new instance of the
    ///     <see cref="RecipeMultiblendMaterialPositionMonitorRowCollection" />
    ///     class.
    /// </summary>
    public RecipeMultiblendMaterialPositionMonitorRowCollection()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the
    ///     <see cref="RecipeMultiblendMaterialPositionMonitorRowCollection" />
    ///     class.
    /// </summary>
    /// <param name="items">The items.</param>
    public RecipeMultiblendMaterialPositionMonitorRowCollection(IEnumerable<RecipeMultiblendMaterialPositionMonitorRow> items) : base(items)
    {
    }

    /// <summary>
    ///     Find an stock day by typed id
    /// </summary>
    /// <param name="materialTypedId">The material typed id.</param>
    /// <param name="stockType">The stock type.</param>
    /// <param name="siteId">The site id.</param>
    /// <returns>System.Nullable{RecipeMultiblendMaterialPositionMonitorRow}.</returns>
    public RecipeMultiblendMaterialPositionMonitorRow? Find(NorrorelTypedId materialTypedId, int siteId, BestmixStockSubType stockType)
    {
        // A throwaway row is built only to compute its domain key, so lookup uses exactly the same
        // key rules as stored rows; any change to how the row builds DomainKey changes what Find
        // can match.
        var key = new RecipeMultiblendMaterialPositionMonitorRow
        {
            Id = materialTypedId.Id,
            MaterialTypeName = materialTypedId.DomainTypeName,
            SiteId = siteId,
            StockTypeName = stockType.Name
        };

        // Returns null when no row carries this key; only material, type name, site and stock type
        // feed the key here.
        return GetByDomainKey(key.DomainKey);
    }
}
