/*
 * Points at another domain object by a type name and an optional id, both stored; ReferenceType
 * resolves the name through NorrorelDomainType.GetByName on each read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// A reference to another domain object. Used by SettingCollections.
    /// </summary>
    public class EquationModelBlobValueReference
    {
        public EquationModelBlobValueReference()
        {
        }

        public EquationModelBlobValueReference(string typeName)
        {
            // A reference made from a type name alone has no id yet;
            // EquationModelSettingCollection.WithoutEmpty drops settings holding such a reference.
            ReferenceTypeName = typeName;
            ReferenceId = null;
        }

        [DatabaseField, JsonProperty]
        public string ReferenceTypeName { get; set; }

        [DatabaseField, JsonProperty]
        public int? ReferenceId { get; set; }

        [JsonIgnore] public NorrorelDomainType ReferenceType => NorrorelDomainType.GetByName(ReferenceTypeName);
    }
}
