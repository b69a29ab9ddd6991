/*
 * Carries price figures for one site: a value, a fixed cost value, a minimum and a maximum, each
 * nullable. They use short JSON keys, and the class raises its own PropertyChanged event. Each
 * setter skips unchanged values. Otherwise it stores the value and raises the event with the
 * property's name through OnPropertyChanged.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using PropertyChanged;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class SitePriceOverlay : INotifyPropertyChanged
    {
        private int _siteId;
        private double? _value;
        private double? _fixedCostValue;
        private double? _minimum;
        private double? _maximum;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The short keys S, V, FCV, Min and Max are the serialized names. Renaming a C# property
        /// leaves the JSON shape as it is, but changing a key stops JSON written with the old key
        /// from mapping onto that property.
        /// </summary>
        [JsonProperty("S")]
        public int SiteId
        {
            get
            {
                return _siteId;
            }
            set
            {
                // Plain int comparison, so reassigning the same site id raises nothing.
                if (_siteId == value)
                {
                    return;
                }

                _siteId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SiteId)));
            }
        }

        [JsonProperty("V")]
        public double? Value
        {
            get
            {
                return _value;
            }
            set
            {
                // object.Equals on double? treats null to null and 3.0 to 3.0 as unchanged, and
                // NaN to NaN also counts as unchanged.
                if (Equals(_value, value))
                {
                    return;
                }

                _value = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        [JsonProperty("FCV")]
        public double? FixedCostValue
        {
            get
            {
                return _fixedCostValue;
            }
            set
            {
                if (Equals(_fixedCostValue, value))
                {
                    return;
                }

                _fixedCostValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FixedCostValue)));
            }
        }

        [JsonProperty("Min")]
        public double? Minimum
        {
            get
            {
                return _minimum;
            }
            set
            {
                if (Equals(_minimum, value))
                {
                    return;
                }

                _minimum = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Minimum)));
            }
        }

        [JsonProperty("Max")]
        public double? Maximum
        {
            get
            {
                return _maximum;
            }
            set
            {
                if (Equals(_maximum, value))
                {
                    return;
                }

                _maximum = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Maximum)));
            }
        }

        public SitePriceOverlay()
        {
        }

        /// <summary>
        /// Assigns through the setters, so arguments equal to the defaults, such as site 0 or a
        /// null amount, are skipped. No handler can be attached yet, so nothing is raised during
        /// construction.
        /// </summary>
        public SitePriceOverlay(int siteId, double? value, double? fixedCostValue, double? minimum, double? maximum)
        {
            SiteId = siteId;
            Value = value;
            FixedCostValue = fixedCostValue;
            Minimum = minimum;
            Maximum = maximum;
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional invoke does nothing when no handlers are attached. The method
            // is protected so derived types can raise the event for their own properties.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
