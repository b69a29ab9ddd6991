/*
 * Stores a selection of recipe templates as a blob. Each value holds a template id and a default
 * flag, written to JSON under short names. It forwards its display text and all of its security
 * state to the list object that the id resolves to. Changing the id raises a change notification
 * for every property derived from it, because they all read through that lookup. The collection
 * reports its template ids as blob references, split into default and non-default entries with
 * different delete actions. It also lets a non-default entry be dropped when its referenced
 * template is removed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class SubRecipeTemplatesSelectionValue : BlobValue, ISecurityItem, ICanBeBlockedBySecurity
    {
        /// <summary>
        /// Backing field for TemplateId. It is written only through the property setter, so the
        /// derived properties are always notified when it changes.
        /// </summary>
        private int _templateId;
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(TemplateId);

        [DomainKeyField(1)]
        [ProtectedField]
        [RequiredField]
        [JsonProperty("Id")]
        [DatabaseField]
        [FieldToken("Field_NutrientSelectionTable")]
        public int TemplateId
        {
            get
            {
                return _templateId;
            }
            set
            {
                if (_templateId != value)
                {
                    // Each property that reads RecipeTemplate depends on this id, so each one is
                    // notified. TemplateId itself is notified last.
                    _templateId = value;
                    NotifyOfPropertyChange(nameof(DomainKey));
                    NotifyOfPropertyChange(nameof(RecipeTemplate));
                    NotifyOfPropertyChange(nameof(BlockedBySecurity));
                    NotifyOfPropertyChange(nameof(Permission));
                    NotifyOfPropertyChange(nameof(HasReadPermission));
                    NotifyOfPropertyChange(nameof(HasUpdatePermission));
                    NotifyOfPropertyChange(nameof(HasDeletePermission));
                    NotifyOfPropertyChange(nameof(EntityId));
                    NotifyOfPropertyChange(nameof(TemplateId));
                }
            }
        }
        [JsonIgnore]
        public ListRecipeTemplate RecipeTemplate => GetListObject<ListRecipeTemplate>(TemplateId, true);

        [JsonIgnore]
        public int EntityId => TemplateId;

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
                if (_isDefault != value)
                {
                    _isDefault = value;
                    NotifyOfPropertyChange(nameof(IsDefault));
                }
            }
        }

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get
            {
                return RecipeTemplate.BlockedBySecurity;
            }
            set
            {
                // Assigning the value already held does nothing. Any other value throws
                // NotSupportedException, because the flag is read from the referenced template and
                // cannot be stored here.
                if (BlockedBySecurity != value)
                {
                    throw new System.NotSupportedException();
                }
            }
        }

        [JsonIgnore]
        public EntityPermission Permission
        {
            get
            {
                return RecipeTemplate.Permission;
            }
            set
            {
                // Same rule as BlockedBySecurity: only the template's current permission may be
                // assigned, and a different one throws.
                if (Permission != value)
                {
                    throw new System.NotSupportedException();
                }
            }
        }

        [JsonIgnore]
        public bool HasReadPermission
        {
            get
            {
                return RecipeTemplate.HasReadPermission;
            }
        }

        [JsonIgnore]
        public bool HasUpdatePermission
        {
            get
            {
                return RecipeTemplate.HasUpdatePermission;
            }
        }

        [JsonIgnore]
        public bool HasDeletePermission
        {
            get
            {
                return RecipeTemplate.HasDeletePermission;
            }
        }

        public override string ToString()
        {
            // Shows the referenced template's display value rather than the id.
            return RecipeTemplate.DisplayValue;
        }
    }

    public class SubRecipeTemplatesSelectionValueCollection : BlobValueCollection<SubRecipeTemplatesSelectionValue>, IHasCustomBlobReferences
    {
        public SubRecipeTemplatesSelectionValueCollection()
            : base()
        { }
        public SubRecipeTemplatesSelectionValueCollection(IEnumerable<SubRecipeTemplatesSelectionValue> content)
            : base()
        { this.AddRange(content); }

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            EntityBlobReferenceCollection references = new EntityBlobReferenceCollection();
            // Default entries are registered with UpdateR and non-default entries with Restrict.
            // Distinct collapses repeated ids, so default ids 4, 4, 7 yield references 4 and 7
            // once each. An id present both as default and as non-default appears in both groups.
            references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.RecipeTemplate, this.Where(x => x.IsDefault).Select(x => x.TemplateId).Distinct(), NorrorelForeignKeyDeleteAction.UpdateR));
            references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.RecipeTemplate, this.Where(x => !x.IsDefault).Select(x => x.TemplateId).Distinct(), NorrorelForeignKeyDeleteAction.Restrict));
            return references;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Matches on EntityId, which equals TemplateId. SingleOrDefault throws if two entries
            // share the id. The return value counts removed entries: 0 when the id is absent, 1
            // after a removal.
            SubRecipeTemplatesSelectionValue entityToRemove = this.SingleOrDefault(x => x.EntityId == id);
            if (entityToRemove == null) return 0;
            // A default entry is never removed here. The method throws a database exception
            // instead of returning a count.
            if (entityToRemove.IsDefault)
            {
                throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on Default SubRecipe template");
            }
            else
            {
                Remove(entityToRemove);
                return 1;
            }
        }
    }
}
