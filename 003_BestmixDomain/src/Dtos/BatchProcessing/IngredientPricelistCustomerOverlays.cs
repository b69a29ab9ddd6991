using System.Collections.Generic;
using PropertyChanged;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    /// <summary>
    /// Stellt eine Sammlung von Preis-Overlays für unterschiedliche Kunden
    /// für einen inviduellen Ingredient- und Preisliste-Schlüssel dar.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class IngredientPricelistCustomerOverlays
    {
        /// <summary>
        /// The JSON keys "IPL", "I" and "O" are short on purpose to keep the size down. Together,
        /// the pricelist id and ingredient id identify the entry.
        /// </summary>
        private int _ingredientPricelistId;
        private int _ingredientId;
        /// <summary>
        /// Starts as an empty list, so Overlays is not null unless it is explicitly assigned null.
        /// </summary>
        private List<CustomerPriceOverlay> _overlays = new List<CustomerPriceOverlay>();

        public IngredientPricelistCustomerOverlays()
        {
            
        }

        /// <summary>
        /// Overlays stays empty after this constructor, and callers add entries afterwards.
        /// </summary>
        public IngredientPricelistCustomerOverlays(int ingredientPricelistId, int ingredientId)
        {
            IngredientPricelistId = ingredientPricelistId;
            IngredientId = ingredientId;
        }

        /// <summary>
        /// Der Schlüssel für die Preisliste, für die das Kunden-spezifische Preis-Overlay abgelegt ist.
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
        /// Der Schlüssel für den Ingredient des Ingredient-Preises, für den das Kunden-spezifische Preis-Overlay abgelegt ist.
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
        /// Die Kunden-spezifischen Preis-Overlays für einen bestimmten Ingredient- und Preislistenschlüssel.
        /// </summary>
        [JsonProperty("O")]
        public List<CustomerPriceOverlay> Overlays
        {
            get
            {
                return _overlays;
            }
            // This settable list, unlike the site variant's read-only one, lets the serializer
            // replace the list, including with null.
            set
            {
                if (Equals(_overlays, value))
                    return;

                _overlays = value;
            }
        }
    }
}
