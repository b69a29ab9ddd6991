/*
 * Holds the nullable ids that choose a cross-reference table for ration project templates, recipe
 * projects, ration projects, recipe price lists and multiblend projects within the configuration
 * settings blob. Each id carries a short JSON key and database and protected-field attributes.
 * Each id is paired with a JSON-ignored property that turns it into a ListCrossReferenceTable
 * through GetListObject. Setters ignore an assignment equal to the current value. Otherwise they
 * raise change notifications for both the resolved table and the id, so anything bound to either
 * one refreshes together.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions 
    {
        /// <summary>
        /// The JSON key is the short name, not the property name, so JSON written with this key
        /// binds here; changing the key would leave earlier JSON unread for this id.
        /// </summary>
        [JsonProperty("RelRatProjTemp")]
        [FieldToken("Field_RationProjectTemplate")]
        [DatabaseField()]
        [ProtectedField()]
        public int? RationProjectTemplateCrossReferenceTableId
        {
            get
            {
                return _rationProjectTemplateCrossReferenceTableId;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal and null against a number as
                // different, so assigning null twice raises nothing, while going from 5 to null
                // raises both notifications.
                if (Nullable.Equals(_rationProjectTemplateCrossReferenceTableId, value)) return;
                _rationProjectTemplateCrossReferenceTableId = value;
                // The resolved table has no field or setter of its own, so its change is announced
                // here, whenever the id it is computed from moves.
                NotifyOfPropertyChange("RationProjectTemplateCrossReferenceTable");
                NotifyOfPropertyChange("RationProjectTemplateCrossReferenceTableId");
            }
        }

        /// <summary>
        /// Not serialized and not cached: every read passes the current id to GetListObject, so
        /// only the id is persisted.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable RationProjectTemplateCrossReferenceTable => GetListObject<ListCrossReferenceTable>(RationProjectTemplateCrossReferenceTableId);

        [JsonProperty("RelRecProj")]
        [FieldToken("Field_RecipeProject")]
        [DatabaseField()]
        [ProtectedField()]
        public int? RecipeProjectCrossReferenceTableId
        {
            get
            {
                return _recipeProjectCrossReferenceTableId;
            }
            set
            {
                if (Nullable.Equals(_recipeProjectCrossReferenceTableId, value)) return;
                _recipeProjectCrossReferenceTableId = value;
                NotifyOfPropertyChange("RecipeProjectCrossReferenceTable");
                NotifyOfPropertyChange("RecipeProjectCrossReferenceTableId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable RecipeProjectCrossReferenceTable => GetListObject<ListCrossReferenceTable>(RecipeProjectCrossReferenceTableId);

        /// <summary>
        /// Follows the same pattern as the template id: its own short JSON key, a skip on equal
        /// values, then a notification for the table and then one for the id.
        /// </summary>
        [JsonProperty("RelRatProj")]
        [FieldToken("Field_RationProject")]
        [DatabaseField()]
        [ProtectedField()]
        public int? RationProjectCrossReferenceTableId
        {
            get
            {
                return _rationProjectCrossReferenceTableId;
            }
            set
            {
                if (Nullable.Equals(_rationProjectCrossReferenceTableId, value)) return;
                _rationProjectCrossReferenceTableId = value;
                NotifyOfPropertyChange("RationProjectCrossReferenceTable");
                NotifyOfPropertyChange("RationProjectCrossReferenceTableId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable RationProjectCrossReferenceTable => GetListObject<ListCrossReferenceTable>(RationProjectCrossReferenceTableId);

        [JsonProperty("RelRecPrli")]
        [FieldToken("Field_RecipePricelist")]
        [DatabaseField()]
        [ProtectedField()]
        public int? RecipePricelistCrossReferenceTableId
        {
            get
            {
                return _recipePricelistCrossReferenceTableId;
            }
            set
            {
                if (Nullable.Equals(_recipePricelistCrossReferenceTableId, value)) return;
                _recipePricelistCrossReferenceTableId = value;
                NotifyOfPropertyChange("RecipePricelistCrossReferenceTable");
                NotifyOfPropertyChange("RecipePricelistCrossReferenceTableId");
            }
        }

        /// <summary>
        /// Like the other resolved tables, this only passes a possibly null id on to GetListObject
        /// and adds no null handling of its own.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable RecipePricelistCrossReferenceTable => GetListObject<ListCrossReferenceTable>(RecipePricelistCrossReferenceTableId);

        [JsonProperty("RelMulPro")]
        [FieldToken("Field_MultiblendProject")]
        [DatabaseField()]
        [ProtectedField()]
        public int? MultiblendProjectCrossReferenceTableId
        {
            get
            {
                return _multiblendProjectCrossReferenceTableId;
            }
            set
            {
                if (Nullable.Equals(_multiblendProjectCrossReferenceTableId, value)) return;
                _multiblendProjectCrossReferenceTableId = value;
                NotifyOfPropertyChange("MultiblendProjectCrossReferenceTable");
                NotifyOfPropertyChange("MultiblendProjectCrossReferenceTableId");
            }
        }

        /// <summary>
        /// Any handling of a null or unknown id here is left to GetListObject.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable MultiblendProjectCrossReferenceTable => GetListObject<ListCrossReferenceTable>(MultiblendProjectCrossReferenceTableId);
    }
}
