using System;
using Newtonsoft.Json;
using PropertyChanged;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    /// <summary>
    /// Stellt ein geändertes Preis-Overlay für einen Ingredient-Preis
    /// zu einem Kunden dar. Ziel der Klasse ist die Minimierung der
    /// übertragenen Datenmenge zum Client.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class CustomerPriceOverlay
    {
        /// <summary>
        /// These setters raise no notifications themselves. The class attribute weaves
        /// INotifyPropertyChanged in at build time.
        /// </summary>
        private int _customerId;
        private double? _value;

        /// <summary>
        /// Der Schlüssel für den Kunden, für den das Kunden-spezifische Preis-Overlay abgelegt ist.
        /// </summary>
        [JsonProperty("C")]
        public int CustomerId
        {
            get
            {
                return _customerId;
            }
            set
            {
                if (_customerId == value)
                    return;

                _customerId = value;
            }
        }

        /// <summary>
        /// Das Kunden-spezifische Preis-Overlay.
        /// </summary>
        [JsonProperty("V")]
        public double? Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (Nullable.Equals(_value, value))
                    return;

                _value = value;
            }
        }

        /// <summary>
        /// Parameterless constructor used for deserialization.
        /// </summary>
        public CustomerPriceOverlay()
        {
            
        }

        /// <summary>
        /// Value may be null, and a null value is stored as is.
        /// </summary>
        public CustomerPriceOverlay(int customerId, double? value)
        {
            CustomerId = customerId;
            Value = value;
        }
    }
}
