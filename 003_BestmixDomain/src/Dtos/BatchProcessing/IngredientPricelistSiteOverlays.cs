using System.Collections.Generic;
using Newtonsoft.Json;
using PropertyChanged;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    /// <summary>
    /// Stellt eine Sammlung von Preis-Overlays für unterschiedliche Sites
    /// für einen inviduellen Ingredient- und Preisliste-Schlüssel dar.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class IngredientPricelistSiteOverlays
    {
        /// <summary>
        /// Same short JSON layout as the customer variant, but the entries are site overlays.
        /// </summary>
        private int _ingredientPricelistId;
        private int _ingredientId;

        public IngredientPricelistSiteOverlays()
        {
            
        }

        public IngredientPricelistSiteOverlays(int ingredientPricelistId, int ingredientId)
        {
            IngredientPricelistId = ingredientPricelistId;
            IngredientId = ingredientId;
        }

        /// <summary>
        /// Der Schlüssel für die Preisliste, für die das Site-spezifische Preis-Overlay abgelegt ist.
        /// </summary>
        [JsonProperty("IPL")]
        public int IngredientPricelistId
        {
            get
            {
                return _ingredientPricelistId;
            }
            set
            {
                if (_ingredientPricelistId == value)
                    return;

                _ingredientPricelistId = value;
            }
        }

        /// <summary>
        /// Der Schlüssel für den Ingredient des Ingredient-Preises, für den das Site-spezifische Preis-Overlay abgelegt ist.
        /// </summary>
        [JsonProperty("I")]
        public int IngredientId
        {
            get
            {
                return _ingredientId;
            }
            set
            {
                if (_ingredientId == value)
                    return;

                _ingredientId = value;
            }
        }

        /// <summary>
        /// Die Site-spezifischen Preis-Overlays für einen bestimmten Ingredient- und Preislistenschlüssel.
        /// </summary>
        [JsonProperty("O")]
        public List<SitePriceOverlay> Overlays { get; } = new List<SitePriceOverlay>();
    }
}
