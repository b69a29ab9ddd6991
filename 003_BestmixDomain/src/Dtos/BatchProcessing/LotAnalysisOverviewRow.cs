/*
 * Holds one nutrient's analysis values for a lot, one on product and one on dry matter, tied to a
 * unit system. The ids and values are serialized under short JSON names, while Lot, Nutrient and
 * NutrientDisplayFormatter are ignored by JSON and rebuilt from the ids on each read.
 * NutrientDisplayFormatter depends on both NutrientId and UnitSystemId, so each of those setters
 * notifies for it as well as for itself.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class LotAnalysisOverviewRow : OverwritableObjectWithListObjects
    {
        private int _lotId;
        private int _nutrientId;
        private int _unitSystemId;
        private double? _displayValueOnProduct;
        private double? _displayValueOnDryMatter;

        public LotAnalysisOverviewRow()
        {
        }

        /// <summary>
        /// Short names such as "LID" keep the serialized row small, and renaming any of them
        /// changes the JSON that readers of this data must match.
        /// </summary>
        [JsonProperty("LID")]
        public int LotId
        {
            get
            {
                return _lotId;
            }
            set
            {
                if (_lotId == value)
                    return;

                _lotId = value;
                NotifyOfPropertyChange("Lot");
                NotifyOfPropertyChange("LotId");
            }
        }

        [JsonIgnore]
        public ListLot Lot
        {
            get { return GetListObject<ListLot>(LotId); }
        }

        [JsonProperty("NID")]
        public int NutrientId
        {
            get
            {
                return _nutrientId;
            }
            set
            {
                if (_nutrientId == value)
                    return;

                _nutrientId = value;
                NotifyOfPropertyChange("Nutrient");
                NotifyOfPropertyChange("NutrientDisplayFormatter");
                NotifyOfPropertyChange("NutrientId");
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient
        {
            get { return GetListObject<ListNutrient>(NutrientId); }
        }

        [JsonProperty("USID")]
        public int UnitSystemId
        {
            get { return _unitSystemId; }
            set
            {
                if (_unitSystemId == value)
                    return;

                _unitSystemId = value;
                NotifyOfPropertyChange("NutrientDisplayFormatter");
                NotifyOfPropertyChange("UnitSystemId");
            }
        }

        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter
        {
            // Looks up the unit system first, then asks it for the formatter of the current
            // nutrient, so the result follows both ids as they are at the time of reading.
            get
            {
                var unitSystem = GetListObject<ListUnitSystem>(UnitSystemId);
                return unitSystem.GetFormatter(NutrientId);
            }
        }

        [JsonProperty("DOP")]
        public double? DisplayValueOnProduct
        {
            get { return _displayValueOnProduct; }
            set
            {
                // Two nulls count as equal, so setting an empty value again raises no
                // notification.
                if (Equals(_displayValueOnProduct, value))
                    return;

                _displayValueOnProduct = value;
                NotifyOfPropertyChange("DisplayValueOnProduct");
            }
        }

        [JsonProperty("DODM")]
        public double? DisplayValueOnDryMatter
        {
            get { return _displayValueOnDryMatter; }
            set
            {
                if (Equals(_displayValueOnDryMatter, value))
                    return;

                _displayValueOnDryMatter = value;
                NotifyOfPropertyChange("DisplayValueOnDryMatter");
            }
        }
    }
}
