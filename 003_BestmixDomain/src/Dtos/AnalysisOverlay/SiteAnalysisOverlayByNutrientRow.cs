/*
 * Stores nutrient overlay values for one ingredient at one site under a named analysis base, keyed
 * by nutrient id. Setters skip unchanged values. When a value changes, each setter raises
 * notifications for the derived site, ingredient, analysis base or key that depends on it. The
 * site and ingredient objects are resolved by id through GetListObject on each read and, like the
 * other derived members, left out of JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AnalysisOverlay
{
    public class SiteAnalysisOverlayByNutrientRow : OverwritableObjectWithListObjects
    {
        private int _siteId;
        private int _ingredientId;
        private string _analysisBaseName;

        /// <summary>
        /// DomainKey is built from SiteId, so it is refreshed along with Site.
        /// </summary>
        public int SiteId { get { return _siteId; } set { if (_siteId == value) return; _siteId = value; NotifyOfPropertyChange("Site"); NotifyOfPropertyChange("DomainKey"); NotifyOfPropertyChange("SiteId"); } }
        [JsonIgnore]
        public ListSite Site { get { return GetListObject<ListSite>(SiteId, true); } }
        public int IngredientId { get { return _ingredientId; } set { if (_ingredientId == value) return; _ingredientId = value; NotifyOfPropertyChange("Ingredient"); NotifyOfPropertyChange("DomainKey"); NotifyOfPropertyChange("IngredientId"); } }
        [JsonIgnore]
        public ListIngredient Ingredient { get { return GetListObject<ListIngredient>(IngredientId, true); } }
        public string AnalysisBaseName { get { return _analysisBaseName; } set { if (string.Equals(_analysisBaseName, value, StringComparison.Ordinal)) return; _analysisBaseName = value; NotifyOfPropertyChange("AnalysisBase"); NotifyOfPropertyChange("AnalysisBaseName"); } }
        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBase { get { return BestmixAnalysisBase.GetByName(AnalysisBaseName); } }

        public Dictionary<int, AnalysisOverlayValue> OverlaysByNutrientId
        {
            get
            {
                return _overlaysByNutrientId;
            }
            set
            {
                // The check compares references, so only assigning a new dictionary raises
                // notifications. Editing entries in the existing dictionary notifies nobody.
                if (Equals(_overlaysByNutrientId, value))
                    return;
                _overlaysByNutrientId = value;
                NotifyOfPropertyChange("HasPersistedValue");
                NotifyOfPropertyChange("OverlaysByNutrientId");
            }
        }
        [JsonIgnore]
        public bool HasPersistedValue
        {
            get
            {
                // The row counts as persisted if at least one nutrient overlay is; with no
                // overlays the result is false.
                return OverlaysByNutrientId.Values.Any(x => x.HasPersistedValue);
            }
        }
        [JsonIgnore]
        public string DomainKey
        {
            get
            {
                // Ingredient first, then site: IngredientId 12 with SiteId 3 gives "12_3". A
                // customer row for customer 3 builds the same text, so the two key spaces can
                // overlap.
                return string.Format("{0}_{1}", IngredientId, SiteId);
            }
        }
        private Dictionary<int, AnalysisOverlayValue> _overlaysByNutrientId = new Dictionary<int, AnalysisOverlayValue>();
    }
}
