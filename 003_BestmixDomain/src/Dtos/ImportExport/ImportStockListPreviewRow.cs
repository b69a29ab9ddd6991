/*
 * Holds one preview row for a stock list import. It pairs the current value (Value) with the
 * imported value (NewValue) for one ingredient in a stock list. The domain key is the stock list
 * id plus the ingredient id. The customer, ingredient, unit and stock list are looked up from
 * their ids on each read. Setters store only real changes and notify dependent computed members,
 * and Difference and DifferencePercentage are derived exactly as in the price list preview row.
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
    public class ImportStockListPreviewRow : BlobValue
    {
        private int stockListId;
        private string stockListCode;
        private string stockListDescription;
        private int customerId;
        private int ingredientId;
        private int unitId;

        private double? newValue;
        private double? value;

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // Key parts are stock list then ingredient, per DomainKeyField 1 and 2; customer
                // and unit are not part of the key, so one key exists per ingredient in a stock
                // list.
                return CreateDomainKey(StockListId, IngredientId);
            }
        }

        [DomainKeyField(1)]
        public int StockListId
        {
            get
            {
                return stockListId;
            }
            set
            {
                // Notifies the key and the looked-up StockList, both of which derive from this id.
                if (stockListId != value)
                {
                    stockListId = value;
                    NotifyOfPropertyChange("DomainKey");
                    NotifyOfPropertyChange("StockList");
                    NotifyOfPropertyChange("StockListId");
                }
            }
        }

        [JsonIgnore]
        public ListObjects.ListStocklist StockList
        {
            get
            {
                return GetListObject<ListObjects.ListStocklist>(StockListId);
            }
        }

        [CodeGeneration(NorrorelDataType.String, DefaultPropertyValue = "String.Empty")]
        public string StockListCode
        {
            get
            {
                return stockListCode;
            }
            set
            {
                // An ordinal, case-sensitive comparison decides whether the code changed; the
                // description below is compared the same way.
                if (!string.Equals(stockListCode, value, StringComparison.Ordinal))
                {
                    stockListCode = value;
                    NotifyOfPropertyChange("StockListCode");
                }
            }
        }

        [CodeGeneration(NorrorelDataType.String, DefaultPropertyValue = "String.Empty")]
        public string StockListDescription
        {
            get
            {
                return stockListDescription;
            }
            set
            {
                if (!string.Equals(stockListDescription, value, StringComparison.Ordinal))
                {
                    stockListDescription = value;
                    NotifyOfPropertyChange("StockListDescription");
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
                if (ingredientId != value)
                {
                    // Unlike the price list preview, the ingredient here feeds no display label,
                    // so only the key and the Ingredient lookup are notified.
                    ingredientId = value;
                    NotifyOfPropertyChange("DomainKey");
                    NotifyOfPropertyChange("Ingredient");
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

        [CodeGeneration(NorrorelDataType.Numeric, DefaultPropertyValue = "Int32.MinValue")]
        public int UnitId
        {
            get
            {
                return unitId;
            }
            set
            {
                // The unit only affects the Unit lookup; nothing else in the row reads it.
                if (unitId != value)
                {
                    unitId = value;
                    NotifyOfPropertyChange("Unit");
                    NotifyOfPropertyChange("UnitId");
                }
            }
        }

        [JsonIgnore]
        public ListObjects.ListUnit Unit
        {
            get
            {
                return GetListObject<ListObjects.ListUnit>(UnitId);
            }
        }

        /// <summary>
        /// The code-generation attribute here names no default value, unlike the other numeric
        /// properties.
        /// </summary>
        [CodeGeneration(NorrorelDataType.Numeric)]
        public double? NewValue
        {
            get
            {
                return newValue;
            }
            set
            {
                // Both computed differences read NewValue, so they are notified before the
                // property itself; Value below does the same.
                if (!Nullable.Equals(newValue, value))
                {
                    newValue = value;
                    NotifyOfPropertyChange("Difference");
                    NotifyOfPropertyChange("DifferencePercentage");
                    NotifyOfPropertyChange("NewValue");
                }
            }
        }

        [CodeGeneration(NorrorelDataType.Numeric)]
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
                // Example: NewValue 40 and Value 50 give -10; a null on either side gives null.
                return NewValue - Value;
            }
        }

        [JsonIgnore]
        public double? DifferencePercentage
        {
            get
            {
                // Delegates to the shared helper with the old Value and the Difference, so both
                // preview row types compute percentages the same way.
                return CompareDifferenceHelper.CalculateDifferencePercentage(Value, Difference);
            }
        }
    }
}
