/*
 * Stores a domain object as zipped JSON together with its type name, creation time, description
 * and a user-snapshot flag, and rebuilds the object on demand.
 */
namespace Bestmix.Domain.Dtos
{
    using System;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.DomainObjects;
    using Norrorel.Framework.Extensions;
    using Newtonsoft.Json;

    public class SnapshotData
    {
        #region privates
        private DomainObject _entity;
        #endregion

        #region publics
        public string DomainTypeName { get; set; }

        public string Value { get; set; }

        public DateTime CreatedOn { get; set; }

        public bool UserSnapShot { get; set; }

        public string Description { get; set; }

        [JsonIgnore]
        public NorrorelDomainType DomainType
        {
            get
            {
                return NorrorelDomainType.GetByName(DomainTypeName);
            }
        }

        [JsonIgnore]
        public DomainObject Entity => GetEntity();
        #endregion

        #region publicmethods

        public DomainObject GetEntity()
        {
            if (_entity == null)
            {
                // Value is unzipped and deserialized into the CLR type of DomainType, then cached.
                // Later changes to Value or DomainTypeName do not affect a cached entity. If the
                // result is not a DomainObject, the cast yields null and the next call tries
                // again.
                _entity = Value.Unzip().FromJson(DomainType.DomainObjectType) as DomainObject;
            }

            return _entity;
        }

        #endregion


    }
}
