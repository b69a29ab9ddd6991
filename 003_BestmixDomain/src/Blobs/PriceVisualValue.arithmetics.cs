/*
 * Holds one price visualisation entry: a nullable value, a nullable fixed cost, an overlay mode, a
 * persisted flag, a read-only flag, and customer and site ids. Each setter raises a
 * property-change notification only when the value actually changes. Every instance takes a
 * sequence number from a static counter when it is constructed, and only ToString shows that
 * number. Clone copies all public state into a fresh instance, which therefore gets its own new
 * sequence number, and the non-generic ICloneable.Clone forwards to it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Procision;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Klasa opisuje element wartości wizualizacji (koszty, zakup itp.)
    /// </summary>
    public class PriceVisualValue : OverwritableObject, IMetaModelObject, ICloneable
    {
        #region POLA STATYCZNE

        /// <summary>
        /// Shared by all instances and incremented once per construction, so the first object built
        /// gets 1, the second 2, and so on; nothing resets or decrements it.
        /// </summary>
        private static int _refcounter = 0;

        #endregion

        #region POLA PRYWATNE

        /// <summary>
        /// Sequence number captured from _refcounter in the constructor; Clone does not copy it,
        /// and it appears only in ToString.
        /// </summary>
        private int _ref;

        #endregion

        #region KONSTRUKTORY

        public PriceVisualValue()
        {
            // The counter is incremented before it is read, so after three constructions the third
            // object holds 3 and the counter also holds 3.
            _refcounter++;
            _ref = _refcounter;
        }

        #endregion

        #region WŁASNOŚCI PUBLICZNE

        /// <summary>
        /// Wartość wizualizacji
        /// </summary>
        [DatabaseField]
        [JsonProperty("V")]
        public double? Value
        {
            get => _value;
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the values, so
                // assigning null over null, or the same number again, raises no notification.
                if (Nullable.Equals(_value, value)) return;

                _value = value;
                NotifyOfPropertyChange("Value");
            }
        }

        /// <summary>
        /// Wartość stałego kosztu
        /// </summary>
        [DatabaseField]
        [JsonProperty("FCV")]
        public double? FixedCostValue
        {
            get => _fixedCostValue;
            set
            {
                if (Nullable.Equals(_fixedCostValue, value)) return;

                _fixedCostValue = value;
                NotifyOfPropertyChange("FixedCostValue");
            }
        }

        /// <summary>
        /// Mówi czy ten element został zapisany w bazie
        /// </summary>
        [DatabaseField]
        [JsonProperty("InDB")]
        public bool IsActuallyPersistedInDatabase
        {
            get => _isActuallyInDatabase;
            set
            {
                if (_isActuallyInDatabase == value) return;

                _isActuallyInDatabase = value;
                NotifyOfPropertyChange("IsActuallyPersistedInDatabase");
            }
        }

        /// <summary>
        /// Tryb nakładki ceny
        /// </summary>
        [DatabaseField]
        [JsonProperty("Ovl")]
        public PriceOverlayMode OverlayMode
        {
            get => _overlayMode;
            set
            {
                if (_overlayMode == value) return;

                _overlayMode = value;
                NotifyOfPropertyChange("OverlayMode");
            }
        }

        /// <summary>
        /// Serialized under "RO" but, unlike the properties above, not marked DatabaseField; the
        /// same holds for CustomerId and SiteId.
        /// </summary>
        [JsonProperty("RO")]
        public bool IsReadonly { get => _isReadonly; set {
                if (_isReadonly == value) return;
                _isReadonly = value;
                NotifyOfPropertyChange("IsReadonly");
            }
        }

        [JsonProperty("CId")]
        public int CustomerId { get => _customerId; set {
                if (_customerId == value) return;
                _customerId = value;
                NotifyOfPropertyChange("CustomerId");
            } }

        [JsonProperty("SId")]
        public int SiteId { get => _siteId; set {
                if (_siteId == value) return;
                _siteId = value;
                NotifyOfPropertyChange("SiteId");
            }
        }


        #endregion

        #region PRZESŁONIĘTE WŁASNOŚCI PUBLICZNE

        public override string ToString()
        {
            return $"_ref = {_ref}, Value={Value}, FixedCostValue={FixedCostValue}, IsActuallyPersistedInDatabase={IsActuallyPersistedInDatabase}";
        }

        #endregion

        #region FUNKCJE PUBLICZNE

        /// <summary>
        /// Assigns through the setters, so the new object raises notifications only for properties
        /// that differ from its own defaults; its _ref comes from its own constructor call, not
        /// from this instance.
        /// </summary>
        public PriceVisualValue Clone()
        {
            var retVal = new PriceVisualValue();
            retVal.Value = Value;
            retVal.IsActuallyPersistedInDatabase = IsActuallyPersistedInDatabase;
            retVal.Value = Value;
            retVal.FixedCostValue = FixedCostValue;
            retVal.OverlayMode = OverlayMode;
            retVal.IsReadonly = IsReadonly;
            retVal.CustomerId = CustomerId;
            retVal.SiteId = SiteId;
            return retVal;
        }

        #endregion

        #region IMPLEMENTACJA INTERFACE'U

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion


        #region POLA PRYWATNE

        double? _value = null;
        double? _fixedCostValue = null;
        bool _isActuallyInDatabase = false;
        PriceOverlayMode _overlayMode;
        bool _isReadonly;
        /// <summary>
        /// Both ids default to -1, not 0, so a fresh instance reports -1 until they are assigned,
        /// and copying -1 in Clone raises no notification.
        /// </summary>
        int _customerId = -1;
        int _siteId = -1;

        #endregion

    }
}
