/*
 * Groups one material's per-site price overlays within one price list for Json.NET serialization,
 * with property change notification woven in by the PropertyChanged attribute.
 */
using Bestmix.Domain.Dtos.BatchProcessing;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using PropertyChanged;

namespace Bestmix.Domain.Dtos.MaterialPriceLists
{
    /// <inheritdoc cref="INotifyPropertyChanged" />
    [AddINotifyPropertyChangedInterface]
    public class MaterialPriceListSiteOverlays
    {
        /// <summary>
        /// Short JSON key; renaming the property is harmless, but changing this string breaks
        /// existing serialized data.
        /// </summary>
        [JsonProperty("MPL")]
        public int MaterialPriceListId { get; set; }

        [JsonProperty("MID")]
        public int MaterialId { get; set; }

        [JsonProperty("MTN")]
        public string MaterialTypeName { get; set; }

        /// <summary>
        /// Get-only and created empty, so the list is filled, never replaced.
        /// </summary>
        [JsonProperty("O")]
        public List<SitePriceOverlay> Overlays { get; } = new();

        public MaterialPriceListSiteOverlays()
        {
        }

        public MaterialPriceListSiteOverlays(int materialPriceListId, int materialId, string materialTypeName)
        {
            MaterialPriceListId = materialPriceListId;
            MaterialId = materialId;
            MaterialTypeName = materialTypeName;
        }
    }
}
