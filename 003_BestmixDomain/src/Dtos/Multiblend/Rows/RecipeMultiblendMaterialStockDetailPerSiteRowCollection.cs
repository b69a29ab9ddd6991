using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

/// <summary>
///     Collection of stock constraints for multiblends.
/// </summary>
public class RecipeMultiblendMaterialStockDetailPerSiteRowCollection : NorrorelObservableCollection<RecipeMultiblendMaterialStockDetailPerSiteRow>
{
    /// <summary>
    ///     Initializes a new instance of the
    ///     <see cref="RecipeMultiblendMaterialStockDetailPerSiteRowCollection" />
    ///     class.
    /// </summary>
    public RecipeMultiblendMaterialStockDetailPerSiteRowCollection()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the
    ///     <see cref="RecipeMultiblendMaterialStockDetailPerSiteRowCollection" />
    ///     class.
    /// </summary>
    /// <param name="items">The items.</param>
    public RecipeMultiblendMaterialStockDetailPerSiteRowCollection(IEnumerable<RecipeMultiblendMaterialStockDetailPerSiteRow> items)
    {
        // The base constructor runs first, then items are added through AddRange; a null sequence
        // is passed straight through to AddRange.
        AddRange(items);
    }
}
