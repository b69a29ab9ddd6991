/*
 * ApprovalRole is a domain object filed by code and folder. It holds a product filter stored as
 * JSON, a stored subtype name and a collection of user values. Filter is parsed from
 * ConditionsFilterJson on first read and then cached, and the SetConditionsFilterJson overloads
 * replace the JSON and the cache together. GetCustomBlobReferences rebuilds UsedEntities from that
 * JSON and reports them, grouped by domain type, together with the folder, all with no delete
 * action. Removing such a reference always throws, and the parent-object methods pass save and new
 * marks on to each user value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class ApprovalRole : DomainObjectWithCodeDescFolder, IHasCustomBlobReferences, IHasDomainSubType<BestmixApprovalRoleType>, IParentDomainObject
    {
        #region fields

        /// <summary>
        /// Holds the parsed filter for the JSON present at first read; assigning
        /// ConditionsFilterJson directly does not replace it, so Filter only follows JSON changes
        /// made through SetConditionsFilterJson.
        /// </summary>
        Lazy<IFilter?> _conditionsFilterCache;

        int mFolderId;

        string mConditionsFilterJson;
        string mDomainSubTypeName;
        string mSubTypeName;
        ApprovalRoleUserValueCollection mApprovalRoleUserValues;

        NorrorelObservableCollection<UsedEntity> mUsedEntities;

        #endregion

        #region constructors

        public ApprovalRole()
        {
            // Parsing is deferred, so JSON loaded into the property after construction is still
            // what the first Filter read sees.
            _conditionsFilterCache = new Lazy<IFilter?>(DeserializeConditionsFilterBlob);

            UsedEntities = new NorrorelObservableCollection<UsedEntity>();
            ApprovalRoleUserValues = new ApprovalRoleUserValueCollection();
        }

        #endregion

        #region properties

        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Code); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get { return CreateSecurityKey(FolderId); }
        }

        [DatabaseField]
        [FieldToken("Field_Folder")]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [AlwaysAvailableField]
        [RefMapId(48)]
        [Browsable(false)]
        public override int FolderId
        {
            get { return mFolderId; }
            set
            {
                if (mFolderId == value)
                    return;

                mFolderId = value;
                // SecurityKey is built from FolderId, so listeners bound to it are told as well.
                NotifyOfPropertyChange("SecurityKey");
                NotifyOfPropertyChange("FolderId");
            }
        }

        [JsonIgnore]
        public IFilter? Filter
        {
            // The first read parses the JSON and later reads return the same object; null JSON
            // gives a null filter.
            get { return _conditionsFilterCache.Value; }
        }

        [DatabaseField]
        [RefMapId(159)]
        public string? ConditionsFilterJson
        {
            get { return mConditionsFilterJson; }
            set
            {
                // Ordinal comparison: an identical string, or null replaced by null, returns early
                // without a change notification.
                if (string.Equals(mConditionsFilterJson, value, StringComparison.Ordinal))
                    return;

                mConditionsFilterJson = value;
                NotifyOfPropertyChange("ConditionsFilterJson");
            }
        }

        [DatabaseField]
        [FieldToken("Field_Type")]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [ProtectedField]
        [AlwaysAvailableField]
        [EnumNameField("DomainSubType")]
        public string? DomainSubTypeName
        {
            get { return mDomainSubTypeName; }
            set
            {
                if (string.Equals(mDomainSubTypeName, value, StringComparison.Ordinal))
                    return;

                mDomainSubTypeName = value;
                // DomainSubType is computed from this name, so it is announced too.
                NotifyOfPropertyChange("DomainSubType");
                NotifyOfPropertyChange("DomainSubTypeName");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Type")]
        [OverviewField(10)]
        public NorrorelDomainSubType DomainSubType
        {
            get { return NorrorelDomainSubType.GetByName(DomainSubTypeName); }
        }

        [DatabaseField]
        [FieldToken("Field_SubType")]
        [AlwaysAvailableField]
        public string? SubTypeName
        {
            get { return mSubTypeName; }
            set
            {
                if (string.Equals(mSubTypeName, value, StringComparison.Ordinal))
                    return;

                mSubTypeName = value;
                NotifyOfPropertyChange("SubType");
                NotifyOfPropertyChange("SubTypeName");
            }
        }

        [JsonIgnore]
        public BestmixApprovalRoleSubType SubType
        {
            // Parsed from SubTypeName on every read, so it always reflects the stored name.
            get { return NorrorelEnum.GetByName<BestmixApprovalRoleSubType>(SubTypeName); }
            set
            {
                if (Equals(SubType, value))
                    return;

                // A null value clears the stored name through the null-conditional; the
                // SubTypeName setter raises its own notifications.
                SubTypeName = value?.Name;
                NotifyOfPropertyChange("SubType");
            }
        }

        [DatabaseField]
        [RefMapIgnore]
        public ApprovalRoleUserValueCollection ApprovalRoleUserValues
        {
            get { return mApprovalRoleUserValues; }
            set
            {
                if (Equals(mApprovalRoleUserValues, value))
                    return;

                mApprovalRoleUserValues = value;
                NotifyOfPropertyChange("ApprovalRoleUserValues");
            }
        }

        #endregion

        #region object functions

        private IFilter? DeserializeConditionsFilterBlob()
        {
            var json = ConditionsFilterJson;
            // Always deserializes as ProductFilter, whatever IFilter type produced the JSON.
            return json == null ? null : json.FromJson<ProductFilter>();
        }

        public void SetConditionsFilterJson(IFilter value)
        {
            // The cast requires a BlobObject, and a non-BlobObject argument throws. A null
            // argument yields null JSON, which clears the stored filter.
            SetConditionsFilterJson(((BlobObject)value)?.ToDbJson());
        }

        public void SetConditionsFilterJson(string json)
        {
            ConditionsFilterJson = json;
            // A fresh Lazy is created after the JSON is stored, so the next Filter read parses the
            // new text rather than returning the old cache.
            _conditionsFilterCache = new Lazy<IFilter?>(DeserializeConditionsFilterBlob);
        }

        public void SetDefaultFilter()
        {
            // The default is a product filter holding one empty group.
            SetConditionsFilterJson(new ProductFilter(new ProductFilterGroup()));
        }

        #endregion

        #region IHasCustomBlobReferences

        /// <summary>
        /// Overwritten with a new collection each time GetCustomBlobReferences runs.
        /// </summary>
        public NorrorelObservableCollection<UsedEntity> UsedEntities
        {
            get
            {
                return mUsedEntities;
            }

            set
            {
                if (Equals(mUsedEntities, value))
                    return;

                mUsedEntities = value;
                NotifyOfPropertyChange("UsedEntities");
            }
        }

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            EntityBlobReferenceCollection entityBlobReferences = new EntityBlobReferenceCollection();

            // UsedEntities ophalen uit blobvelden (bestaan 1 op 1 relatiecollections kunnen)
            UsedEntities = FilterReferenceHelper.GetUsedEntities(ConditionsFilterJson, BestmixQueryDefinitionType.ProductQueryDefinition.Name);

            // Groepeer per type entiteit
            foreach (IGrouping<string, UsedEntity> entities in UsedEntities.GroupBy(x => x.DomainTypeName))
            {
                // Example: used entities of type A with ids 1 and 2 and of type B with id 5 give
                // two merged collections, A with {1, 2} and B with {5}, both listed under the
                // field ConditionsFilterJson.
                entityBlobReferences.Merge(new EntityBlobReferenceCollection(
                    "ConditionsFilterJson",
                    NorrorelDomainType.GetByName(entities.Key),
                    entities.Select(x => x.Id),
                    NorrorelForeignKeyDeleteAction.NoAction));
            }
            // The folder is always referenced as well, under the same field name, even when the
            // filter uses no entities.
            entityBlobReferences.Merge(new EntityBlobReferenceCollection("ConditionsFilterJson", BestmixDomainType.Folder, new int[] { FolderId }, NorrorelForeignKeyDeleteAction.NoAction));

            return entityBlobReferences;
        }

        /// <summary>
        /// Always throws, so no reference reported by this object can be removed through this
        /// method.
        /// </summary>
        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            //Kan geen UsedEntity verwijdering blokkeren in deze class
            throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on ApprovalRole");
        }

        #endregion

        #region IParentDomainObject functions

        public void MarkChildDomainObjectsAsSaved()
        {
            foreach (ApprovalRoleUserValue approvalRoleUserValue in ApprovalRoleUserValues)
            {
                // Each child is given this role's Id as it is marked saved.
                approvalRoleUserValue.MarkAsSaved(Id);
            }
        }

        public void MarkChildDomainObjectsAsNew()
        {
            foreach (ApprovalRoleUserValue approvalRoleUserValue in ApprovalRoleUserValues)
            {
                approvalRoleUserValue.MarkAsNew();
            }
        }

        #endregion
    }
}
