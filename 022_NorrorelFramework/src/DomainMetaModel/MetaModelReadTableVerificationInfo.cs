/*
 * Describes how one BLOB property of a domain type maps onto a read table: its JSON field, the
 * table entity and its id field, or a set of JSON-to-database composite key pairs. An entry can
 * also be marked unsupported, with a reason. The two derived members are JsonIgnore'd, so only the
 * stored names and flags are serialized.
 */
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.DomainMetaModel
{
    public class MetaModelReadTableVerificationInfo
    {
        public string                      DomainTypeName                    { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public Norrorel.Framework.NorrorelEnums.NorrorelDomainType  DomainType        => Norrorel.Framework.NorrorelEnums.NorrorelDomainType.GetByName(DomainTypeName);
        
        public string                      BlobPropertyName                  { get; set; }
        
        public string                      JsonFieldName                     { get; set; }
        
        public bool                        IsListReadTable                   { get; set; }
        
        public string                      ReadTableEntityName               { get; set; }
        public string                      ReadTableIdFieldName              { get; set; }

        /// <summary>
        /// Each pair names a JSON field and the database column it maps to.
        /// </summary>
        public (string JsonFieldName, string DatabaseFieldName)[] CompositeKeyFieldNames        { get; set; }
        
        [Newtonsoft.Json.JsonIgnore]
        public bool UsesCompositeKey => CompositeKeyFieldNames.IsNotNullOrEmpty();
        
        public bool                        IsNotSupported                    { get; set; }
        public string                      ReasonNotSupported                { get; set; }
    }
}
