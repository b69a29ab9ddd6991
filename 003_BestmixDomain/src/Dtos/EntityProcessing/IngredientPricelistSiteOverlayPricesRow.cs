/*
 * One pricelist row holding the per-site overlay prices of a single ingredient, with one
 * SiteOverlayPriceVisualValue per site. Setters raise notifications for the computed display
 * members that depend on them. Change tracking works by taking a JSON snapshot through
 * SetSnapshot. HasChanges then compares the current JSON with that snapshot, or reports a flag the
 * caller forced.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.EntityProcessing
{
    public class IngredientPricelistSiteOverlayPricesRow : OverwritableObjectWithListObjects, IMetaModelObject
    {
        private int _ingredientId;
        private List<SiteOverlayPriceVisualValue> _visualValues;
        private int _currencyId;
        private int _priceWeightUnitId;
                
        private string _originalSnapshot;
        private bool _isChanged;

        [JsonIgnore]
        public bool HasChanges => _isChanged || _originalSnapshot != this.ToJson();

        // must be called after full initialization !!!
        public void SetSnapshot(bool isChanged)
        {
            // Any property set after this point makes the JSON differ from the snapshot and counts
            // as a change. Passing true marks the row as changed even when the JSON is equal.
            _originalSnapshot = this.ToJson();
            _isChanged = isChanged;
        }
        
        public void SetHasChanges(bool isChanged = false)
        {
            // Only the forced flag changes here. A JSON difference from the snapshot still makes
            // HasChanges true.
            _isChanged = isChanged;
        }
        
        public IngredientPricelistSiteOverlayPricesRow()
        {
            // Starting with an empty list lets HasValues work on a new row; it returns false.
            VisualValues = new List<SiteOverlayPriceVisualValue>();
        }
        
        [JsonIgnore]
        public string Id => $"{IngredientId}";
        public int IngredientId
        {
            get => _ingredientId;
            set
            {
                if (_ingredientId == value) return;
                _ingredientId = value;
                // Id, Ingredient and DisplayUnit are all derived from IngredientId.
                NotifyOfPropertyChange("Id");
                NotifyOfPropertyChange("Ingredient");
                NotifyOfPropertyChange("DisplayUnit");
                NotifyOfPropertyChange("IngredientId");
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);
        
        public List<SiteOverlayPriceVisualValue> VisualValues
        {
            get => _visualValues;
            set
            {
                // List<T> does not override Equals, so this compares references. Editing the list
                // in place raises no notification.
                if (Equals(_visualValues, value)) return;
                _visualValues = value;
                NotifyOfPropertyChange("HasValues");
                NotifyOfPropertyChange("VisualValues");
            }
        }

        public int CurrencyId
        {
            get => _currencyId;
            set
            {
                if (_currencyId == value) return;
                _currencyId = value;
                NotifyOfPropertyChange("CurrencyUnit");
                NotifyOfPropertyChange("DisplayUnit");
                NotifyOfPropertyChange("CurrencyId");
            }
        }

        public int PriceWeightUnitId
        {
            get => _priceWeightUnitId;
            set
            {
                if (_priceWeightUnitId == value) return;
                _priceWeightUnitId = value;
                NotifyOfPropertyChange("PriceWeightUnit");
                NotifyOfPropertyChange("DisplayUnit");
                NotifyOfPropertyChange("PriceWeightUnitId");
            }
        }

        [JsonIgnore]
        public ListUnit CurrencyUnit => GetListObject<ListUnit>(CurrencyId);

        [JsonIgnore]
        public ListUnit PriceWeightUnit => GetListObject<ListUnit>(PriceWeightUnitId);

        [JsonIgnore]
        public string DisplayUnit =>
            $"{CurrencyUnit?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription} {Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue}";

        [JsonIgnore]
        public bool HasValues => VisualValues.Any(x => x.VisualValue.Value.HasValue || x.VisualValue.FixedCostValue.HasValue);
    }
    
    /// <summary>
    /// One site's price entry inside a row. The constructor starts it with an empty
    /// PriceVisualValue.
    /// </summary>
    public class SiteOverlayPriceVisualValue : OverwritableObjectWithListObjects, IMetaModelObject
    {
        private PriceVisualValue _visualValue;
        private bool _isReadonly;
        private int _siteId;

        public SiteOverlayPriceVisualValue()
        {
            VisualValue = new PriceVisualValue();
        }
        
        public PriceVisualValue VisualValue
        {
            get => _visualValue;
            set
            {
                if (Equals(_visualValue, value)) return;
                _visualValue = value;
                NotifyOfPropertyChange("VisualValue");
            }
        }

        public bool IsReadonly
        {
            get => _isReadonly;
            set
            {
                if (_isReadonly == value) return;
                _isReadonly = value;
                NotifyOfPropertyChange("IsReadonly");
            }
        }

        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value) return;
                _siteId = value;
                // Site is looked up from SiteId, so both are notified.
                NotifyOfPropertyChange("Site");
                NotifyOfPropertyChange("SiteId");
            }
        }
        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);
    }
}
