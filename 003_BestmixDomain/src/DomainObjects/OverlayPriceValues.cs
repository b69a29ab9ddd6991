/*
 * Typed collection of pricelist overlays, built on the overwritable collection and limited to
 * overlay subclasses with a parameterless constructor. It can also be enumerated as plain
 * IngredientPricelistOverlay objects.
 */
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// A collection of <see cref="IngredientPricelistOverlay"/> objects.
    /// </summary>
    public class OverlayPriceValues<TPriceOverlay> : OverwritableCollection<TPriceOverlay>, IOverlayPriceValues, IEnumerable<IngredientPricelistOverlay>
        where TPriceOverlay : IngredientPricelistOverlay, IIngredientPricelistOverlay, new()
    {
        /// <summary>
        /// This explicit implementation reuses the collection's own enumerator. The conversion
        /// works because enumerators are covariant and each element is an
        /// IngredientPricelistOverlay.
        /// </summary>
        IEnumerator<IngredientPricelistOverlay> IEnumerable<IngredientPricelistOverlay>.GetEnumerator()
            => GetEnumerator();
    }
}
