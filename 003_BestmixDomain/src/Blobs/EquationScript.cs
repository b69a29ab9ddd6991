/*
 * Holds an equation script's text and the domain type name it is parsed against, and reports the
 * entities the script refers to as blob references. GetCustomBlobReferences builds a KeywordParser
 * from DomainTypeName, reads (type name, id) pairs out of the text, and merges one reference
 * collection per type name with delete action None. DomainTypeName is marked as a non-database
 * field and feeds the parser, so it has to be set before references are requested. Removing a
 * reference is refused by throwing. Each setter raises a change notification only when the value
 * actually differs.
 */
using Jaldatia.EquationKeywordParser.KeywordParser;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class EquationScript : BlobObject, IHasCustomBlobReferences
    {
        private string _domainTypeName;
        private string _equationScriptText;
        private NorrorelObservableCollection<UsedEntity> _usedEntities;

        public EquationScript()
        {
            // UsedEntities starts as an empty collection rather than null.
            UsedEntities = new NorrorelObservableCollection<UsedEntity>();
        }

        [NonDatabaseField]
        public string DomainTypeName
        {
            get { return _domainTypeName; }
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so setting the
                // same name again raises no notification.
                if (string.Equals(_domainTypeName, value))
                    return;

                _domainTypeName = value;
                NotifyOfPropertyChange();
            }
        }

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            var returnValue = new EntityBlobReferenceCollection();

            // Null, empty or whitespace-only text returns an empty collection without building a
            // parser.
            if (string.IsNullOrWhiteSpace(EquationScriptText))
                return returnValue;
            
            var keywordParser = new KeywordParser(DomainTypeName);
            var returnList = keywordParser.GetUsedEntitiesFromEquationWithIds(EquationScriptText);

            if (returnList.Any())
            {
                // Item1 is the entity type name and Item2 the id. For example, (X,3), (X,4) and
                // (Y,3) produce two merges, one for X with ids 3 and 4 and one for Y with id 3.
                // Duplicate ids are passed on as they come.
                foreach (var group in returnList.GroupBy(x => x.Item1))
                {
                    returnValue.Merge(new EntityBlobReferenceCollection(blobFieldName,
                        NorrorelDomainType.GetByName(group.Key),
                        group.Select(x => x.Item2),
                        NorrorelForeignKeyDeleteAction.None));
                }
            }

            return returnValue;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // This always throws, so script references cannot be removed one by one.
            throw new Norrorel.Framework.Exceptions.NorrorelException(NorrorelExceptionCode.Database,
                "Cannot remove a blocking relation on EquationScript");
        }

        /// <summary>
        /// The text is serialized under the short JSON key EqScript.
        /// </summary>
        [JsonProperty("EqScript")]
        [DatabaseField]
        public string EquationScriptText
        {
            get { return _equationScriptText; }
            set
            {
                if (string.Equals(_equationScriptText, value))
                    return;

                _equationScriptText = value;
                NotifyOfPropertyChange();
            }
        }

        public NorrorelObservableCollection<UsedEntity> UsedEntities
        {
            get { return _usedEntities; }
            set
            {
                // Equals compares the collections themselves, so replacing one with an equal
                // collection raises no notification.
                if (Equals(_usedEntities, value))
                    return;

                _usedEntities = value;
                NotifyOfPropertyChange();
            }
        }
    }
}
