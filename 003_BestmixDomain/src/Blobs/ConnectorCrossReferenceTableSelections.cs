/*
 * Records which cross-reference table is selected for each kind of data: ingredients, sites,
 * customers, nutrients, result nutrients, units, parameters, recipes, product masters, languages
 * and origins. It also holds a flag for ingredient prefixes. Each selection is a nullable id in a
 * private field, with a short JSON key and database and protected-field attributes. Each table id
 * has a JSON-ignored companion that resolves it to a ListCrossReferenceTable through
 * GetListObject. Setters skip unchanged values and notify the companion and then the id, so the
 * ids are the only state kept and resolved tables are never stored.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    [Serializable]
    public class ConnectorCrossReferenceTableSelections : BlobObject
    {
        /// <summary>
        /// Starts as null until assigned or read from JSON under the key IngCR.
        /// </summary>
        private int? ingredientCrossReferenceId;

        [JsonProperty("IngCR")]
        [FieldToken("Field_Ingredient")]
        [DatabaseField()]
        [ProtectedField()]
        public int? IngredientCrossReferenceId
        {
            get
            {
                return ingredientCrossReferenceId;
            }
            set
            {
                // Nullable.Equals compares by value and handles null: 3 then 3 raises nothing, 3
                // then null raises both notifications.
                if (Nullable.Equals(ingredientCrossReferenceId, value)) return;
                ingredientCrossReferenceId = value;
                // The companion property is notified because its result is computed from this id
                // on each read.
                NotifyOfPropertyChange("IngredientCrossReference");
                NotifyOfPropertyChange("IngredientCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable IngredientCrossReference => GetListObject<ListCrossReferenceTable>(IngredientCrossReferenceId);

        private int? siteCrossReferenceId;

        /// <summary>
        /// The JSON key SiteCR is what serialized data uses for this id, not the property name.
        /// </summary>
        [JsonProperty("SiteCR")]
        [FieldToken("Field_Site")]
        [DatabaseField()]
        [ProtectedField()]
        public int? SiteCrossReferenceId
        {
            get
            {
                return siteCrossReferenceId;
            }
            set
            {
                if (Nullable.Equals(siteCrossReferenceId, value)) return;
                siteCrossReferenceId = value;
                NotifyOfPropertyChange("SiteCrossReference");
                NotifyOfPropertyChange("SiteCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable SiteCrossReference => GetListObject<ListCrossReferenceTable>(SiteCrossReferenceId);

        private int? customerCrossReferenceId;

        [JsonProperty("CustCR")]
        [FieldToken("Field_Customer")]
        [DatabaseField()]
        [ProtectedField()]
        public int? CustomerCrossReferenceId
        {
            get
            {
                return customerCrossReferenceId;
            }
            set
            {
                // An equal value returns early, so reassigning the current customer id raises no
                // notifications.
                if (Nullable.Equals(customerCrossReferenceId, value)) return;
                customerCrossReferenceId = value;
                NotifyOfPropertyChange("CustomerCrossReference");
                NotifyOfPropertyChange("CustomerCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable CustomerCrossReference => GetListObject<ListCrossReferenceTable>(CustomerCrossReferenceId);

        private int? nutrientCrossReferenceId;

        [JsonProperty("NutrCR")]
        [FieldToken("Field_Nutrient")]
        [DatabaseField()]
        [ProtectedField()]
        public int? NutrientCrossReferenceId
        {
            get
            {
                return nutrientCrossReferenceId;
            }
            set
            {
                if (Nullable.Equals(nutrientCrossReferenceId, value)) return;
                nutrientCrossReferenceId = value;
                NotifyOfPropertyChange("NutrientCrossReference");
                NotifyOfPropertyChange("NutrientCrossReferenceId");
            }
        }

        /// <summary>
        /// Resolved from NutrientCrossReferenceId alone and independent of the result nutrient
        /// selection below.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable NutrientCrossReference => GetListObject<ListCrossReferenceTable>(NutrientCrossReferenceId);


        /// <summary>
        /// Kept apart from the nutrient selection, so the two can point at different tables even
        /// though both carry the same field token.
        /// </summary>
        private int? myFeedPrintResultNutrientCrossReferenceId;

        /// <summary>
        /// Stored under its own key MFPRNutrCR, so it serializes separately from NutrCR.
        /// </summary>
        [JsonProperty("MFPRNutrCR")]
        [FieldToken("Field_Nutrient")]
        [DatabaseField()]
        [ProtectedField()]
        public int? MyFeedPrintResultNutrientCrossReferenceId
        {
            get
            {
                return myFeedPrintResultNutrientCrossReferenceId;
            }
            set
            {
                if (Nullable.Equals(myFeedPrintResultNutrientCrossReferenceId, value)) return;
                myFeedPrintResultNutrientCrossReferenceId = value;
                NotifyOfPropertyChange("MyFeedPrintResultNutrientCrossReference");
                NotifyOfPropertyChange("MyFeedPrintResultNutrientCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable MyFeedPrintResultNutrientCrossReference => GetListObject<ListCrossReferenceTable>(MyFeedPrintResultNutrientCrossReferenceId);

        private int? unitCrossReferenceId;

        /// <summary>
        /// The unit selection follows the same pattern: JSON key UnitCR, a skip on equal values,
        /// then a notification for the table and then one for the id.
        /// </summary>
        [JsonProperty("UnitCR")]
        [FieldToken("Field_Unit")]
        [DatabaseField()]
        [ProtectedField()]
        public int? UnitCrossReferenceId
        {
            get
            {
                return unitCrossReferenceId;
            }
            set
            {
                if (Nullable.Equals(unitCrossReferenceId, value)) return;
                unitCrossReferenceId = value;
                NotifyOfPropertyChange("UnitCrossReference");
                NotifyOfPropertyChange("UnitCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable UnitCrossReference => GetListObject<ListCrossReferenceTable>(UnitCrossReferenceId);

        /// <summary>
        /// Backing value for the parameter selection, read and written only through
        /// ParameterCrossReferenceId.
        /// </summary>
        private int? parameterCrossReferenceId;
        [JsonProperty("ParamCR")]
        [FieldToken("Field_Parameter")]
        [DatabaseField()]
        [ProtectedField()]
        public int? ParameterCrossReferenceId
        {
            get
            {
                return parameterCrossReferenceId;
            }
            set
            {
                if (Nullable.Equals(parameterCrossReferenceId, value)) return;
                parameterCrossReferenceId = value;
                NotifyOfPropertyChange("ParameterCrossReference");
                NotifyOfPropertyChange("ParameterCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable ParameterCrossReference => GetListObject<ListCrossReferenceTable>(ParameterCrossReferenceId);

        private int? recipeCrossReferenceId;

        [JsonProperty("RecipeCR")]
        [FieldToken("Field_Recipe")]
        [DatabaseField()]
        [ProtectedField()]
        public int? RecipeCrossReferenceId
        {
            get
            {
                return recipeCrossReferenceId;
            }
            set
            {
                // Assigning the same recipe id again returns before any notification is raised.
                if (Nullable.Equals(recipeCrossReferenceId, value)) return;
                recipeCrossReferenceId = value;
                NotifyOfPropertyChange("RecipeCrossReference");
                NotifyOfPropertyChange("RecipeCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable RecipeCrossReference => GetListObject<ListCrossReferenceTable>(RecipeCrossReferenceId);

        private int? productMasterCrossReferenceId;

        [JsonProperty("ProdMasCR")]
        [FieldToken("Field_ProductMaster")]
        [DatabaseField()]
        [ProtectedField()]
        public int? ProductMasterCrossReferenceId
        {
            get
            {
                return productMasterCrossReferenceId;
            }
            set
            {
                if (Nullable.Equals(productMasterCrossReferenceId, value)) return;
                productMasterCrossReferenceId = value;
                NotifyOfPropertyChange("ProductMasterCrossReference");
                NotifyOfPropertyChange("ProductMasterCrossReferenceId");
            }
        }

        /// <summary>
        /// Passes ProductMasterCrossReferenceId to GetListObject on every read.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable ProductMasterCrossReference => GetListObject<ListCrossReferenceTable>(ProductMasterCrossReferenceId);

        private int? languageCrossReferenceId;

        /// <summary>
        /// Stored under the key LangCR; the field token is the same as the product master's.
        /// </summary>
        [JsonProperty("LangCR")]
        [FieldToken("Field_ProductMaster")]
        [DatabaseField()]
        [ProtectedField()]
        public int? LanguageCrossReferenceId
        {
            get
            {
                return languageCrossReferenceId;
            }
            set
            {
                if (Nullable.Equals(languageCrossReferenceId, value)) return;
                languageCrossReferenceId = value;
                NotifyOfPropertyChange("LanguageCrossReference");
                NotifyOfPropertyChange("LanguageCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable LanguageCrossReference => GetListObject<ListCrossReferenceTable>(LanguageCrossReferenceId);


        /// <summary>
        /// Has three states, null, true and false, and is a flag, not a table id.
        /// </summary>
        private bool? usePrefixesForIngredient;

        [JsonProperty("PrefixCR")]
        [FieldToken("Field_Prefix")]
        [DatabaseField()]
        [ProtectedField()]
        public bool? UsePrefixesForIngredient
        {
            get
            {
                return usePrefixesForIngredient;
            }
            set
            {
                // Nullable.Equals counts null and false as different, so moving from false to null
                // still raises the notification.
                if (Nullable.Equals(usePrefixesForIngredient, value)) return;
                usePrefixesForIngredient = value;
                // Only this name is raised, because no other property is computed from the flag.
                NotifyOfPropertyChange("UsePrefixesForIngredient");
            }
        }

        private int? originCrossReferenceId;
        /// <summary>
        /// The origin selection uses the same pattern as the other ids, under the key OriginCR.
        /// </summary>
        [JsonProperty("OriginCR")]
        [FieldToken("Field_Origin")]
        [DatabaseField()]
        [ProtectedField()]
        public int? OriginCrossReferenceId
        {
            get
            {
                return originCrossReferenceId;
            }
            set
            {
                if (Nullable.Equals(originCrossReferenceId, value)) return;
                originCrossReferenceId = value;
                NotifyOfPropertyChange("OriginCrossReference");
                NotifyOfPropertyChange("OriginCrossReferenceId");
            }
        }

        /// <summary>
        /// Like every companion here, it holds no state and reflects the current origin id on each
        /// read.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable OriginCrossReference => GetListObject<ListCrossReferenceTable>(OriginCrossReferenceId);
    }
}
