/*
 * Holds one price row for an ingredient on an ingredient pricelist, scoped to a site or a
 * customer. It carries a price value, a fixed cost, a currency, a price weight unit, a read-only
 * flag and a PriceVisualValue. Its key joins pricelist, ingredient, site and customer, and that
 * string also serves as DomainKey and DisplayValue, so changing any of the four ids announces all
 * three. The list objects and the DisplayUnit label are computed on read from the ids. JSON uses
 * short names for the ids and flags, ignores Value, FixedCostValue and the computed members, and
 * writes VisualValue under its own name.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingIngredientPricelistPricesBaseRow : BatchProcessingRowBase, IHasIngredientPricelistPrice, IHasDisplayValue, IHasDomainKey
    {
        private int _currencyId;

        private double? _fixedCostValue;
        private int _ingredientId;
        private int _ingredientPricelistId;
        private bool _isReadonly;
        private int _priceWeightUnitId;
        private double? _value;
        private int _customerId;

        private int _siteId;
        /// <summary>
        /// Assigned in the constructor, so a new row starts with an empty PriceVisualValue instead
        /// of null.
        /// </summary>
        private PriceVisualValue _visualValue;


        public BatchProcessingIngredientPricelistPricesBaseRow()
        {
            VisualValue = new PriceVisualValue();
        }

        /// <summary>
        /// These short JSON names are the serialized contract; renaming one stops that field from
        /// being read from JSON written with the old name.
        /// </summary>
        [JsonProperty("IPL")]
        public int IngredientPricelistId
        {
            get => _ingredientPricelistId;
            set
            {
                if (_ingredientPricelistId == value)
                {
                    return;
                }

                _ingredientPricelistId = value;

                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => IngredientPricelist);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("I")]
        public int IngredientId
        {
            get => _ingredientId;
            set
            {
                if (_ingredientId == value)
                {
                    return;
                }

                _ingredientId = value;

                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(nameof(Ingredient));
                // DisplayUnit ends with the ingredient's price base, so it depends on the
                // ingredient as well as on the two units.
                NotifyOfPropertyChange(nameof(DisplayUnit));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Four-part key: pricelist 3, ingredient 42, site -1 and customer 12 give "3|42|-1|12".
        /// </summary>
        [JsonIgnore]
        public override string Id => $"{IngredientPricelistId}|{IngredientId}|{SiteId}|{CustomerId}";

        [JsonIgnore]
        public string DomainKey => Id;

        [JsonIgnore]
        public string DisplayValue => Id;


        /// <summary>
        /// Ignored by JSON, so the numeric price is not part of the serialized row; VisualValue,
        /// which has no attribute, is written instead.
        /// </summary>
        [JsonIgnore]
        public double? Value
        {
            get => _value;
            set
            {
                // Nullable comparison: null to null is unchanged, while null to 0 counts as a
                // change.
                if (_value == value)
                {
                    return;
                }

                _value = value;

                NotifyOfPropertyChange();
            }
        }


        [JsonIgnore]
        public double? FixedCostValue
        {
            get => _fixedCostValue;
            set
            {
                if (_fixedCostValue == value)
                {
                    return;
                }

                _fixedCostValue = value;

                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListIngredientPricelist IngredientPricelist =>
            GetListObject<ListIngredientPricelist>(IngredientPricelistId);

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);


        [JsonProperty("CR")]
        public int CurrencyId
        {
            get => _currencyId;
            set
            {
                if (_currencyId == value)
                {
                    return;
                }

                _currencyId = value;

                NotifyOfPropertyChange(nameof(CurrencyUnit));
                NotifyOfPropertyChange(nameof(DisplayUnit));
                NotifyOfPropertyChange();
            }
        }


        [JsonProperty("PWU")]
        public int PriceWeightUnitId
        {
            get => _priceWeightUnitId;
            set
            {
                if (_priceWeightUnitId == value)
                {
                    return;
                }

                _priceWeightUnitId = value;

                NotifyOfPropertyChange(nameof(PriceWeightUnit));
                NotifyOfPropertyChange(nameof(DisplayUnit));
                NotifyOfPropertyChange();
            }
        }

        public PriceVisualValue VisualValue
        {
            get => _visualValue;
            set
            {
                if (Equals(_visualValue, value))
                {
                    return;
                }

                _visualValue = value;

                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListUnit CurrencyUnit => GetListObject<ListUnit>(CurrencyId);

        [JsonIgnore]
        public ListUnit PriceWeightUnit => GetListObject<ListUnit>(PriceWeightUnitId);


        [JsonProperty("R")]
        public bool IsReadonly
        {
            get => _isReadonly;
            set
            {
                if (_isReadonly == value)
                {
                    return;
                }

                _isReadonly = value;

                NotifyOfPropertyChange();
            }
        }


        [JsonProperty("S")]
        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value)
                {
                    return;
                }

                _siteId = value;

                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => Site);
                // OverlayEntityId chooses between site and customer, so both the site and the
                // customer setters re-announce it.
                NotifyOfPropertyChange(() => OverlayEntityId);
                NotifyOfPropertyChange(() => SiteId);
            }
        }

        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        [JsonProperty("C")]
        public int CustomerId
        {
            get => _customerId;
            set
            {
                if (_customerId == value)
                {
                    return;
                }

                _customerId = value;

                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => OverlayEntityId);
                NotifyOfPropertyChange(() => Customer);
                NotifyOfPropertyChange(() => CustomerId);
            }
        }

        /// <summary>
        /// A site id of -1 scopes the row to a customer. SiteId -1 with CustomerId 12 gives 12,
        /// while SiteId 4 gives 4 whatever the customer.
        /// </summary>
        [JsonIgnore]
        public int OverlayEntityId => SiteId == -1 ? CustomerId : SiteId;

        [JsonIgnore]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

        /// <summary>
        /// Built as "&lt;currency&gt; / &lt;weight unit&gt; &lt;price base&gt;". Each part uses
        /// null-conditional access, so a missing unit or ingredient leaves that part empty instead
        /// of throwing. With no currency unit, for example, the text starts with " / ".
        /// </summary>
        [JsonIgnore]
        public string DisplayUnit => $"{CurrencyUnit?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription} {Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue}";
    }
}
