/*
 * Stores nutrient overlay values for one ingredient and one customer under a named analysis base,
 * keyed by nutrient id. Every id or name setter returns early when the value is unchanged.
 * Otherwise it raises change notifications for itself and for each derived property that reads it,
 * so bound views refresh the looked-up customer, ingredient, analysis base and key together. The
 * derived properties are marked JsonIgnore, so Newtonsoft serializes only the ids, the base name
 * and the overlay dictionary.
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
    public class CustomerAnalysisOverlayByNutrientRow : OverwritableObjectWithListObjects
    {
        private int _customerId;
        private int _ingredientId;
        private string _analysisBaseName;

        /// <summary>
        /// Customer and DomainKey are both computed from this id, so they are notified along with
        /// it.
        /// </summary>
        public int CustomerId { get { return _customerId; } set { if (_customerId == value) return; _customerId = value; NotifyOfPropertyChange("Customer"); NotifyOfPropertyChange("DomainKey"); NotifyOfPropertyChange("CustomerId"); } }
        [JsonIgnore]
        public ListCustomer Customer { get { return GetListObject<ListCustomer>(CustomerId, true); } }
        public int IngredientId { get { return _ingredientId; } set { if (_ingredientId == value) return; _ingredientId = value; NotifyOfPropertyChange("Ingredient"); NotifyOfPropertyChange("DomainKey"); NotifyOfPropertyChange("IngredientId"); } }
        [JsonIgnore]
        public ListIngredient Ingredient { get { return GetListObject<ListIngredient>(IngredientId, true); } }
        /// <summary>
        /// The ordinal comparison is case-sensitive, so a change in letter case alone still counts
        /// as a change.
        /// </summary>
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
                // Dictionary does not override Equals, so this is a reference check. A different
                // dictionary with the same entries still notifies, but adding to the current
                // dictionary in place raises nothing.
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
                // An empty dictionary gives false.
                return OverlaysByNutrientId.Values.Any(x => x.HasPersistedValue);
            }
        }
        [JsonIgnore]
        public string DomainKey
        {
            get
            {
                // The ingredient comes first, so IngredientId 12 and CustomerId 7 give "12_7". The
                // analysis base is not part of the key.
                return string.Format("{0}_{1}", IngredientId, CustomerId);
            }
        }
        private Dictionary<int, AnalysisOverlayValue> _overlaysByNutrientId = new Dictionary<int, AnalysisOverlayValue>();
    }
}
