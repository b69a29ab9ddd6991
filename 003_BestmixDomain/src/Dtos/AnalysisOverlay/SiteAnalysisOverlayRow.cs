/*
 * Holds overlay values for each site on an analysis overlay row, keyed by site id, and exposes
 * that dictionary as the base class's entity-keyed view.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AnalysisOverlay
{
    public class SiteAnalysisOverlayRow : AnalysisOverlayRow
    {
        public Dictionary<int, AnalysisOverlayValue> OverlaysBySiteId
        {
            get
            {
                return _overlaysBySiteId;
            }
            set
            {
                if (Equals(_overlaysBySiteId, value))
                    return;
                _overlaysBySiteId = value;
                // OverlaysByOverlayEntityId returns this dictionary, so its listeners are notified
                // of the replacement too.
                NotifyOfPropertyChange("OverlaysByOverlayEntityId");
                NotifyOfPropertyChange("OverlaysBySiteId");
            }
        }
        [JsonIgnore]
        public override Dictionary<int, AnalysisOverlayValue> OverlaysByOverlayEntityId
        {
            get
            {
                return OverlaysBySiteId;
            }
        }

        private Dictionary<int, AnalysisOverlayValue> _overlaysBySiteId = new Dictionary<int, AnalysisOverlayValue>();
    }
}
