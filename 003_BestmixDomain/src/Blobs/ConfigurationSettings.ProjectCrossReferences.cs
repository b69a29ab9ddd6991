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
        /// The short JSON name is the persisted key; renaming it would stop existing stored
        /// settings from loading into this property.
        /// </summary>
        [JsonProperty("RelRatProjTemp")]
        [FieldToken("Field_RationProjectTemplate")]
        [DatabaseField()]
        [ProtectedField()]
        public int? RationProjectTemplateCrossReferenceTableId
        {
            get
            {
                return scr;
            }
            set
            {
                // Equal values return before notifying, so setting the same id (including null to
                // null) raises no change events.
                if (Nullable.Equals(scr, value)) return;
                scr = value;
                // The derived table property is notified along with the id, because its value is
                // looked up from the id on every read.
                NotifyOfPropertyChange("RationProjectTemplateCrossReferenceTable");
                NotifyOfPropertyChange("RationProjectTemplateCrossReferenceTableId");
            }
        }

        /// <summary>
        /// Not serialized: only the id is stored, and the table is resolved again from it on each
        /// access.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable RationProjectTemplateCrossReferenceTable => GetListObject<ListCrossReferenceTable>(RationProjectTemplateCrossReferenceTableId);

        /// <summary>
        /// The JSON key is the stored name for this id, so keep it unchanged for compatibility with
        /// saved data.
        /// </summary>
        [JsonProperty("RelRecProj")]
        [FieldToken("Field_RecipeProject")]
        [DatabaseField()]
        [ProtectedField()]
        public int? RecipeProjectCrossReferenceTableId
        {
            get
            {
                return scs;
            }
            set
            {
                if (Nullable.Equals(scs, value)) return;
                scs = value;
                // Listeners bound to the resolved table must refresh when the id changes, so both
                // names are raised.
                NotifyOfPropertyChange("RecipeProjectCrossReferenceTable");
                NotifyOfPropertyChange("RecipeProjectCrossReferenceTableId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable RecipeProjectCrossReferenceTable => GetListObject<ListCrossReferenceTable>(RecipeProjectCrossReferenceTableId);

        /// <summary>
        /// "RelRatProj" differs from the template key "RelRatProjTemp"; the two ids persist under
        /// separate keys and must stay distinct.
        /// </summary>
        [JsonProperty("RelRatProj")]
        [FieldToken("Field_RationProject")]
        [DatabaseField()]
        [ProtectedField()]
        public int? RationProjectCrossReferenceTableId
        {
            get
            {
                return sct;
            }
            set
            {
                if (Nullable.Equals(sct, value)) return;
                sct = value;
                NotifyOfPropertyChange("RationProjectCrossReferenceTable");
                NotifyOfPropertyChange("RationProjectCrossReferenceTableId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable RationProjectCrossReferenceTable => GetListObject<ListCrossReferenceTable>(RationProjectCrossReferenceTableId);

        /// <summary>
        /// The persisted key for the recipe to price list cross-reference table id; null means none
        /// is selected.
        /// </summary>
        [JsonProperty("RelRecPrli")]
        [FieldToken("Field_RecipePricelist")]
        [DatabaseField()]
        [ProtectedField()]
        public int? RecipePricelistCrossReferenceTableId
        {
            get
            {
                return scu;
            }
            set
            {
                if (Nullable.Equals(scu, value)) return;
                scu = value;
                NotifyOfPropertyChange("RecipePricelistCrossReferenceTable");
                NotifyOfPropertyChange("RecipePricelistCrossReferenceTableId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable RecipePricelistCrossReferenceTable => GetListObject<ListCrossReferenceTable>(RecipePricelistCrossReferenceTableId);

        /// <summary>
        /// The persisted key for the multiblend project cross-reference table id; null means none
        /// is selected.
        /// </summary>
        [JsonProperty("RelMulPro")]
        [FieldToken("Field_MultiblendProject")]
        [DatabaseField()]
        [ProtectedField()]
        public int? MultiblendProjectCrossReferenceTableId
        {
            get
            {
                return scv;
            }
            set
            {
                if (Nullable.Equals(scv, value)) return;
                scv = value;
                NotifyOfPropertyChange("MultiblendProjectCrossReferenceTable");
                NotifyOfPropertyChange("MultiblendProjectCrossReferenceTableId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable MultiblendProjectCrossReferenceTable => GetListObject<ListCrossReferenceTable>(MultiblendProjectCrossReferenceTableId);
    }
}
