/*
 * Holds overlay values for each customer on an analysis overlay row. The per-customer dictionary
 * doubles as the base class's entity-keyed view. A second, string-keyed dictionary holds overlays
 * for customer and site pairs, keyed through CreateLinkedSiteOverlayKey.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AnalysisOverlay
{
    public class CustomerAnalysisOverlayRow : AnalysisOverlayRow
    {
        public Dictionary<int, AnalysisOverlayValue> OverlaysByCustomerId
        {
            get
            {
                return _overlaysByCustomerId;
            }
            set
            {
                if (Equals(_overlaysByCustomerId, value))
                    return;
                _overlaysByCustomerId = value;
                // The override below returns this same dictionary, so its listeners must hear of
                // the swap too.
                NotifyOfPropertyChange("OverlaysByOverlayEntityId");
                NotifyOfPropertyChange("OverlaysByCustomerId");
            }
        }
        [JsonIgnore]
        public override Dictionary<int, AnalysisOverlayValue> OverlaysByOverlayEntityId
        {
            get
            {
                return OverlaysByCustomerId;
            }
        }
        public Dictionary<string, AnalysisOverlayValue> OverlaysBySiteIdByCustomerId
        {
            get
            {
                return _overlaysBySiteIdByCustomerId;
            }
            set
            {
                if (Equals(_overlaysBySiteIdByCustomerId, value))
                    return;
                _overlaysBySiteIdByCustomerId = value;
                NotifyOfPropertyChange("OverlaysBySiteIdByCustomerId");
            }
        }
        /// <summary>
        /// Builds the key for the site dictionary with the customer first: customer 7 and site 3
        /// give "7_3". Lookups must use the same order.
        /// </summary>
        public static string CreateLinkedSiteOverlayKey(int customerId, int siteId)
        {
            return string.Format("{0}_{1}", customerId, siteId);
        }

        private Dictionary<int, AnalysisOverlayValue> _overlaysByCustomerId = new Dictionary<int, AnalysisOverlayValue>();
        private Dictionary<string, AnalysisOverlayValue> _overlaysBySiteIdByCustomerId = new Dictionary<string, AnalysisOverlayValue>();
    }
}
