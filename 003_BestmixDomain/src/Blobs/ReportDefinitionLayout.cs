/*
 * Stores a report definition layout as an XML string and reports, when asked, which domain
 * entities that XML refers to, so they can be recorded as blob references. GetCustomBlobReferences
 * reparses Xml through ReportDefinitionReferenceHelper and replaces UsedEntities with the result.
 * It then groups the entities by domain type name and merges one reference collection per type.
 * Removing such a reference is always refused with an exception.
 */
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	[UsedImplicitly]
	public class ReportDefinitionLayout : BlobObject, IHasCustomBlobReferences
    {
	    public ReportDefinitionLayout()
	    {
		    // Starts non-null so UsedEntities can be read before GetCustomBlobReferences has ever
		    // run.
		    UsedEntities = new NorrorelObservableCollection<UsedEntity>();
	    }

		public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
		{
			var list = new EntityBlobReferenceCollection();
			var usedEntityHelper = new ReportDefinitionReferenceHelper();
            // Each call overwrites UsedEntities as a side effect, so the collection reflects the
            // Xml as of the last call, not the current Xml.
            UsedEntities = usedEntityHelper.GetUsedEntities(Xml);
            // For example, entities of type A with ids 3 and 5 and of type B with id 2 form two
            // groups, giving one merged collection for A with ids 3 and 5 and one for B with id 2.
            foreach (var entityCollection in UsedEntities.GroupBy(x => x.DomainTypeName))
			{
				list.Merge(new EntityBlobReferenceCollection(blobFieldName,
					NorrorelDomainType.GetByName(entityCollection.Key),
					entityCollection.Select(x => x.Id),
					NorrorelForeignKeyDeleteAction.ExecuteOnParent));
			}
			return list;
		}

	    public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
	    {
	        // Always throws, so a single reference cannot be dropped through this blob.
	        throw new NorrorelException(NorrorelExceptionCode.Database,
	            "Cannot remove a blocking relation on ReportDefinitonLayout");
	    }

        private string _xml;

        [DatabaseField]
        [JsonProperty("Xml")]
        public string Xml
        {
            get { return _xml; }
            set
            {
                if (string.Equals(_xml, value)) return;
                _xml = value;
                NotifyOfPropertyChange("Xml");
            }
        }

        private NorrorelObservableCollection<UsedEntity> _usedEntities;

        public NorrorelObservableCollection<UsedEntity> UsedEntities
        {
            get { return _usedEntities; }
            set
            {
                if (Equals(_usedEntities, value)) return;
                _usedEntities = value;
                NotifyOfPropertyChange("UsedEntities");
            }
        }
    }
}
