/*
 * Holds one reference to a nutrient selection table, keyed and identified by its table id, with a
 * flag marking it as the default, plus a collection of such entries. The collection turns its
 * entries into blob references, and the flag decides the delete rule: default entries get Restrict
 * and the others get Cascade. When a referenced table is removed, RemoveCustomBlobReference drops
 * the matching non-default entry and throws for a default one, matching those rules. Each setter
 * raises change notices only when the value really changes.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Enums;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Properties;
using System.Collections.Concurrent;


namespace Bestmix.Domain.Blobs
{
    public class NutrientSelectionTableSelectionValue : BlobValue
    {
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The key is built from the table id alone, so two entries for the same table
                // share a key.
                return CreateDomainKey(NutrientSelectionTableId);
            }
        }

        private int _nutrientSelectionTableId;

        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_NutrientSelectionTable")]
        public int NutrientSelectionTableId
        {
            get
            {
                return _nutrientSelectionTableId;
            }
            set
            {
                // Assigning the current value returns early, so no notices fire; a real change
                // also notifies DomainKey, NutrientSelectionTable and EntityId, because all three
                // are computed from this id.
                if (_nutrientSelectionTableId == value) return;
                _nutrientSelectionTableId = value;

                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("NutrientSelectionTable");
                NotifyOfPropertyChange("EntityId");
                NotifyOfPropertyChange("NutrientSelectionTableId");
            }
        }

        [JsonIgnore]
        public ListNutrientSelectionTable NutrientSelectionTable
        {
            get
            {
                // Looked up again on every read from the current id rather than cached, so it
                // follows id changes.
                return GetListObject<ListNutrientSelectionTable>(NutrientSelectionTableId);
            }
        }

        [JsonIgnore]
        public int EntityId
        {
            get
            {
                // Mirrors the table id; RemoveCustomBlobReference matches entries by this value.
                return NutrientSelectionTableId;
            }
        }

        private bool _isDefault;

        [JsonProperty("Def")]
        [DatabaseField]
        [FieldToken("Field_Default")]
        public bool IsDefault
        {
            get
            {
                return _isDefault;
            }
            set
            {
                if (_isDefault == value) return;
                _isDefault = value;
                NotifyOfPropertyChange("IsDefault");
            }
        }

        public override string ToString()
        {
            // The display text comes from the looked-up table, so it depends on that lookup.
            return NutrientSelectionTable.DisplayValue;
        }
    }

    public class NutrientSelectionTableSelectionValueCollection : BlobValueCollection<NutrientSelectionTableSelectionValue>,
                                                              IHasCustomBlobReferences
    {
        #region Constructors

        public NutrientSelectionTableSelectionValueCollection()
        { }

        public NutrientSelectionTableSelectionValueCollection(IEnumerable<NutrientSelectionTableSelectionValue> content)
        {
            AddRange(content);
        }

        #endregion

        #region IHasCustomBlobReferences Members

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            var references = new EntityBlobReferenceCollection();
            // Entries are split by the flag, and Distinct collapses repeated ids within each
            // group; for entries (5, default), (7), (7), this gives one Restrict reference for 5
            // and one Cascade reference for 7.
            references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.NutrientSelectionTable, this.Where(x => x.IsDefault).Select(x => x.NutrientSelectionTableId).Distinct(), NorrorelForeignKeyDeleteAction.Restrict));
            references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.NutrientSelectionTable, this.Where(x => !x.IsDefault).Select(x => x.NutrientSelectionTableId).Distinct(), NorrorelForeignKeyDeleteAction.Cascade));
            return references;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // SingleOrDefault throws if two entries carry the same id; no match returns 0, meaning
            // nothing was removed.
            NutrientSelectionTableSelectionValue value = this.SingleOrDefault(x => x.EntityId == id);
            if (value == null) return 0;
            // A default entry holds a Restrict reference, so it is not dropped silently; the
            // exception stops the removal.
            if (value.IsDefault)
            {
                throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on Default Nutrient selection table");
            }
            // The return value counts removed entries, which is 1 here.
            Remove(value);
            return 1;
        }

        #endregion

        public bool HasSelectedDefault()
        {
            // True when at least one entry is flagged; it does not check that exactly one is.
            return this.Any(x => x.IsDefault);
        }
    }
}
