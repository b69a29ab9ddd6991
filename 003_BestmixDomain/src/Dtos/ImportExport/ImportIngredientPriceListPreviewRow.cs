/*
 * Holds one preview row for an ingredient price list import. It pairs the current price (Value)
 * with the imported one (NewValue) for one ingredient within a price list and overlay. The domain
 * key combines the price list, ingredient and overlay ids, so each such triple identifies one row.
 * Related customers, site, units and the ingredient are looked up from their ids on each read, and
 * DisplayUnit joins unit descriptions into a price label. Setters store only real changes and
 * notify every computed member that depends on the changed field, such as Difference,
 * DifferencePercentage and DisplayUnit.
 */
using System;
using Bestmix.Domain.Helpers;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Bestmix.Domain.CodeGenerationAttributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.ImportExport
{
    public class ImportIngredientPriceListPreviewRow : BlobValue
    {
        private int ingredientPriceListId;
        private string ingredientPriceListCode;
        private MultiLanguageText ingredientPriceListDescription;
        private int customerId;
        private int ingredientId;
        private int priceListOverlayId;
        private int overlaySiteId;
        private int overlayCustomerId;
        private int currencyUnitId;
        private int priceWeightUnitId;

        private double? newValue;
        private double? value;

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // Key parts follow DomainKeyField order 1, 2, 3: price list, ingredient, overlay.
                // CustomerId and the overlay site and customer are not part of the key, so
                // changing them leaves the key unchanged.
                return CreateDomainKey(IngredientPriceListId, IngredientId, PriceListOverlayId);
            }
        }

        [DomainKeyField(1)]
        public int IngredientPriceListId
        {
            get
            {
                return ingredientPriceListId;
            }
            set
            {
                // Notifies the key and the looked-up IngredientPriceList, because both are derived
                // from this id.
                if (ingredientPriceListId != value)
                {
                    ingredientPriceListId = value;
                    NotifyOfPropertyChange("DomainKey");
                    NotifyOfPropertyChange("IngredientPriceList");
                    NotifyOfPropertyChange("IngredientPriceListId");
                }
            }
        }

        [JsonIgnore]
        public ListObjects.ListIngredientPricelist IngredientPriceList
        {
            get
            {
                return GetListObject<ListObjects.ListIngredientPricelist>(IngredientPriceListId);
            }
        }

        [CodeGeneration(NorrorelDataType.String, DefaultPropertyValue = "String.Empty")]
        public string IngredientPriceListCode
        {
            get
            {
                return ingredientPriceListCode;
            }
            set
            {
                // An ordinal, case-sensitive comparison decides whether the code changed.
                if (!string.Equals(ingredientPriceListCode, value, StringComparison.Ordinal))
                {
                    ingredientPriceListCode = value;
                    NotifyOfPropertyChange("IngredientPriceListCode");
                }
            }
        }

        [CodeGeneration(NorrorelDataType.MultiLanguageText, DefaultPropertyValue = "new MultiLanguageText()")]
        public MultiLanguageText IngredientPriceListDescription
        {
            get
            {
                return ingredientPriceListDescription;
            }
            set
            {
                // A change is detected with the type's != operator, and the new object is then
                // stored as given.
                if (ingredientPriceListDescription != value)
                {
                    ingredientPriceListDescription = value;
                    NotifyOfPropertyChange("IngredientPriceListDescription");
                }
            }
        }

        [CodeGeneration(NorrorelDataType.Numeric, DefaultPropertyValue = "Int32.MinValue")]
        public int CustomerId
        {
            get
            {
                return customerId;
            }
            set
            {
                if (customerId != value)
                {
                    customerId = value;
                    NotifyOfPropertyChange("Customer");
                    NotifyOfPropertyChange("CustomerId");
                }
            }
        }

        [JsonIgnore]
        public ListObjects.ListCustomer Customer
        {
            get
            {
                // Read fresh from CustomerId on each access, so it follows later changes to the
                // id.
                return GetListObject<ListObjects.ListCustomer>(CustomerId);
            }
        }

        [DomainKeyField(2)]
        public int IngredientId
        {
            get
            {
                return ingredientId;
            }
            set
            {
                // The ingredient feeds both the key and the price-base part of DisplayUnit, so
                // both are notified along with the Ingredient lookup.
                if (ingredientId != value)
                {
                    ingredientId = value;
                    NotifyOfPropertyChange("DomainKey");
                    NotifyOfPropertyChange("Ingredient");
                    NotifyOfPropertyChange("DisplayUnit");
                    NotifyOfPropertyChange("IngredientId");
                }
            }
        }

        [JsonIgnore]
        public ListObjects.ListIngredient Ingredient
        {
            get
            {
                return GetListObject<ListObjects.ListIngredient>(IngredientId);
            }
        }

        [DomainKeyField(3)]
        public int PriceListOverlayId
        {
            get
            {
                return priceListOverlayId;
            }
            set
            {
                // The overlay id has no looked-up object here, so only the key and the id itself
                // are notified.
                if (priceListOverlayId != value)
                {
                    priceListOverlayId = value;
                    NotifyOfPropertyChange("DomainKey");
                    NotifyOfPropertyChange("PriceListOverlayId");
                }
            }
        }

        [CodeGeneration(NorrorelDataType.Numeric, DefaultPropertyValue = "Int32.MinValue")]
        public int OverlaySiteId
        {
            get
            {
                return overlaySiteId;
            }
            set
            {
                if (overlaySiteId != value)
                {
                    overlaySiteId = value;
                    NotifyOfPropertyChange("OverlaySite");
                    NotifyOfPropertyChange("OverlaySiteId");
                }
            }
        }

        [JsonIgnore]
        public ListObjects.ListSite OverlaySite
        {
            get
            {
                // Overlay site and overlay customer are resolved independently of the key's
                // overlay id; each uses its own stored id.
                return GetListObject<ListObjects.ListSite>(OverlaySiteId);
            }
        }

        [CodeGeneration(NorrorelDataType.Numeric, DefaultPropertyValue = "Int32.MinValue")]
        public int OverlayCustomerId
        {
            get
            {
                return overlayCustomerId;
            }
            set
            {
                if (overlayCustomerId != value)
                {
                    overlayCustomerId = value;
                    NotifyOfPropertyChange("OverlayCustomer");
                    NotifyOfPropertyChange("OverlayCustomerId");
                }
            }
        }

        [JsonIgnore]
        public ListObjects.ListCustomer OverlayCustomer
        {
            get
            {
                return GetListObject<ListObjects.ListCustomer>(OverlayCustomerId);
            }
        }

        [CodeGeneration(NorrorelDataType.Numeric, DefaultPropertyValue = "Int32.MinValue")]
        public int CurrencyUnitId
        {
            get
            {
                return currencyUnitId;
            }
            set
            {
                // The currency unit is the first part of DisplayUnit, so the label is notified
                // together with the unit lookup.
                if (currencyUnitId != value)
                {
                    currencyUnitId = value;
                    NotifyOfPropertyChange("CurrencyUnit");
                    NotifyOfPropertyChange("DisplayUnit");
                    NotifyOfPropertyChange("CurrencyUnitId");
                }
            }
        }

        [JsonIgnore]
        public ListObjects.ListUnit CurrencyUnit
        {
            get
            {
                return GetListObject<ListObjects.ListUnit>(CurrencyUnitId);
            }
        }

        [CodeGeneration(NorrorelDataType.Numeric, DefaultPropertyValue = "Int32.MinValue")]
        public int PriceWeightUnitId
        {
            get
            {
                return priceWeightUnitId;
            }
            set
            {
                // The weight unit is the second part of DisplayUnit, so the label is notified as
                // well.
                if (priceWeightUnitId != value)
                {
                    priceWeightUnitId = value;
                    NotifyOfPropertyChange("PriceWeightUnit");
                    NotifyOfPropertyChange("DisplayUnit");
                    NotifyOfPropertyChange("PriceWeightUnitId");
                }
            }
        }

        [JsonIgnore]
        public ListObjects.ListUnit PriceWeightUnit
        {
            get
            {
                return GetListObject<ListObjects.ListUnit>(PriceWeightUnitId);
            }
        }

        [JsonIgnore]
        public string DisplayUnit
        {
            get
            {
                // Every part uses null-conditional access, and interpolation writes a null as an
                // empty string, so a missing lookup leaves a gap instead of throwing. Example: a
                // currency description "EUR", a weight unit "kg" and no price base on the
                // ingredient give "EUR / kg " with a trailing space.
                return $"{CurrencyUnit?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription} {Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue}";
            }
        }

        [CanBeNull]
        [CodeGeneration(NorrorelDataType.Numeric, DefaultPropertyValue = "null")]
        public double? NewValue
        {
            get
            {
                return newValue;
            }
            set
            {
                // Changing NewValue or Value alters Difference and DifferencePercentage, so both
                // are notified before the property itself.
                if (!Nullable.Equals(newValue, value))
                {
                    newValue = value;
                    NotifyOfPropertyChange("Difference");
                    NotifyOfPropertyChange("DifferencePercentage");
                    NotifyOfPropertyChange("NewValue");
                }
            }
        }

        [CanBeNull]
        [CodeGeneration(NorrorelDataType.Numeric, DefaultPropertyValue = "null")]
        public double? Value
        {
            get
            {
                return value;
            }
            set
            {
                if (!Nullable.Equals(this.value, value))
                {
                    this.value = value;
                    NotifyOfPropertyChange("Difference");
                    NotifyOfPropertyChange("DifferencePercentage");
                    NotifyOfPropertyChange("Value");
                }
            }
        }

        [JsonIgnore]
        public double? Difference
        {
            get
            {
                // Lifted subtraction yields null when either side is null. Example: NewValue 12.5
                // and Value 10 give 2.5; Value null gives null.
                return NewValue - Value;
            }
        }

        [JsonIgnore]
        public double? DifferencePercentage
        {
            get
            {
                // The percentage is left to the shared helper, which receives the old Value and
                // the Difference rather than the new value.
                return CompareDifferenceHelper.CalculateDifferencePercentage(Value, Difference);
            }
        }

    }
}
