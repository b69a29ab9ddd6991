/*
 * Lets a collection typed to one overlay subclass be enumerated as base MaterialPriceListOverlay
 * items through IMaterialOverlayPriceValues.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// オーバーレイの価格値コレクションクラス
    /// </summary>
    public class MaterialOverlayPriceValues<TPriceOverlay> : OverwritableCollection<TPriceOverlay>, IMaterialOverlayPriceValues
        where TPriceOverlay : MaterialPriceListOverlay, IMaterialPriceListOverlay, new()
    {
        #region IEnumerable

        /// <summary>
        /// The constraint makes TPriceOverlay a reference type derived from the base overlay, so
        /// the typed enumerator converts to the base-type one.
        /// </summary>
        IEnumerator<MaterialPriceListOverlay> IEnumerable<MaterialPriceListOverlay>.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
