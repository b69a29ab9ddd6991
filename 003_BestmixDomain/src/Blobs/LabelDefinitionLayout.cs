/*
 * Holds a label layout as an XML string and turns the domain entities that layout uses into blob
 * references. GetCustomBlobReferences first refreshes UsedEntities through
 * LabelDefinitionReferenceHelper, then builds one reference set per domain type, so UsedEntities
 * reflects the layout as of the last reference request. RemoveCustomBlobReference refuses every
 * removal, so these references can only change when the XML changes.
 */
namespace Bestmix.Domain.Blobs
{
    using System.Linq;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.BlobInterfaces;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.Enums;
    using Norrorel.Framework.Exceptions;

    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Dtos;
    using Bestmix.Domain.Helpers;

    using Newtonsoft.Json;

    public class LabelDefinitionLayout : BlobObject, IHasCustomBlobReferences
    {
        #region

        private string xml;

        private NorrorelObservableCollection<UsedEntity> usedEntities;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// UsedEntities starts as an empty collection, so it is not null before the first
        /// GetCustomBlobReferences call.
        /// </summary>
        public LabelDefinitionLayout()
        {
            this.UsedEntities = new NorrorelObservableCollection<UsedEntity>();
        }

        #endregion

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            var result = new EntityBlobReferenceCollection();
            var referenceHelper = new LabelDefinitionReferenceHelper();

            // The helper reads the layout itself, so the list is rebuilt on every call rather than
            // trusted from earlier state; assigning it goes through the property setter and
            // notifies only when the new collection differs.
            this.UsedEntities = referenceHelper.GetUsedEntities(this);

            // Grouping by DomainTypeName gives one reference set per type; for example (Nutrient
            // 3), (Nutrient 7), (Material 2) give a Nutrient set with ids 3 and 7 and a Material
            // set with id 2.
            foreach (var usedEntity in this.UsedEntities.GroupBy(x => x.DomainTypeName))
            {
                // Each group's type name is resolved with NorrorelDomainType.GetByName, and the
                // Keep delete action is passed for every group.
                result.Merge(new EntityBlobReferenceCollection(blobFieldName, NorrorelDomainType.GetByName(usedEntity.Key), usedEntity.Select(x => x.Id), NorrorelForeignKeyDeleteAction.Keep));
            }
            
            return result;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Always throws with the Database exception code, whatever type or id is passed.
            throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on LabelDefinitionLayout");
        }
        
        [DatabaseField]
        [JsonProperty("Xml")]
        public string Xml
        {
            get => this.xml;
            set
            {
                if (string.Equals(this.xml, value))
                {
                    return;
                }

                this.xml = value;
                this.NotifyOfPropertyChange(() => this.Xml);
            }
        }
        
        public NorrorelObservableCollection<UsedEntity> UsedEntities
        {
            get => this.usedEntities;
            set
            {
                if (Equals(this.usedEntities, value))
                {
                    return;
                }

                this.usedEntities = value;
                this.NotifyOfPropertyChange("UsedEntities");
            }
        }
    }
}
