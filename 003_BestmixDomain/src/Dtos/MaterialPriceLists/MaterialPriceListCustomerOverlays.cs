/*
 * Carries one material's customer price overlays within a material price list: the price list id,
 * the material id, a material type name and a list of CustomerPriceOverlay entries. Each setter
 * compares the new value with the stored one and raises PropertyChanged only when it differs, so
 * bound views refresh once per real change. The JsonProperty attributes give Newtonsoft.Json short
 * keys ("MPL", "MID", "MTN", "O"), so the serialized text uses these keys and not the property
 * names; renaming a key breaks reading data written with the old one.
 */
using Bestmix.Domain.Dtos.BatchProcessing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Bestmix.Domain.Dtos.MaterialPriceLists
{
    public class MaterialPriceListCustomerOverlays : INotifyPropertyChanged
    {
        #region FIELDS
        private int materialPriceListId;
        private int materialId;
        private string materialTypeName;
        /// <summary>
        /// Starts as an empty list, so a new instance returns an empty Overlays and not null,
        /// unless null is assigned later.
        /// </summary>
        private List<CustomerPriceOverlay> overlays = new List<CustomerPriceOverlay>();
        #endregion

        /// <summary>
        /// The field: target puts NonSerialized on the event's generated backing field, so binary
        /// serialization skips the subscribers and stores only the data fields.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #region PROPERTIES

        [JsonProperty("MPL")]
        public int MaterialPriceListId
        {
            get
            {
                return materialPriceListId;
            }
            set
            {
                if (materialPriceListId == value)
                {
                    return;
                }
                materialPriceListId = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("MID")]
        public int MaterialId
        {
            get
            {
                return materialId;
            }
            set
            {
                if (materialId == value)
                {
                    return;
                }
                materialId = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("MTN")]
        public string MaterialTypeName
        {
            get
            {
                return materialTypeName;
            }
            set
            {
                // Ordinal comparison is case-sensitive, so changing "abc" to "ABC" counts as a
                // change and raises the event; two nulls compare equal and raise nothing.
                if (String.Equals(materialTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                materialTypeName = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("O")]
        public List<CustomerPriceOverlay> Overlays
        {
            get
            {
                return overlays;
            }
            set
            {
                // For a List this compares references, so assigning a new list with the same items
                // still raises the event, while adding or removing items in the current list
                // raises nothing.
                if (Object.Equals(overlays, value))
                {
                    return;
                }
                overlays = value;
                OnPropertyChanged();
            }
        }
        #endregion PROPERTIES

        #region CONSTRUCTOR
        public MaterialPriceListCustomerOverlays()
        {
        }

        /// <summary>
        /// Assigns through the setters, so values equal to the defaults (0 or null) are skipped; no
        /// handler can be attached yet, so no event reaches anyone here.
        /// </summary>
        public MaterialPriceListCustomerOverlays(int materialPriceListId, int materialId, string materialTypeName)
        {
            MaterialPriceListId = materialPriceListId;
            MaterialId = materialId;
            MaterialTypeName = materialTypeName;
        }
        #endregion

        /// <summary>
        /// Copying the event to a local first means a handler removed between the null check and
        /// the call cannot cause a null reference; CallerMemberName fills in the calling property's
        /// name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
