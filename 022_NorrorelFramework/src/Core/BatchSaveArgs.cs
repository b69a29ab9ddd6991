/*
 * Carries a batch of typed domain objects to save, the field names to write, and a flag for saving
 * audit fields as given. It also exposes the same list through the non-generic interface.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Norrorel.Framework.Core
{
    public class BatchSaveArgs<TDomainObject> : CustomFunctionArgument, IBatchSaveArgs where TDomainObject : class, IDomainObject
    {
        public List<TDomainObject> Entities { get; set; }
        public string[] FieldsToSave { get; set; }

        public bool SaveAuditFieldsAsIs { get; set; }

        /// <summary>
        /// Unsafe.As returns the same list object viewed as a list of the interface type, with no
        /// copy or type check. This view is kept out of JSON.
        /// </summary>
        [JsonIgnore]
        List<IDomainObject> IBatchSaveArgs.Entities => Unsafe.As<List<IDomainObject>>(Entities);

        public BatchSaveArgs() { }

        public BatchSaveArgs(List<TDomainObject> entities, string[] fieldsToSave, bool saveAuditFieldsAsIs)
        {
            Entities = entities;
            FieldsToSave = fieldsToSave;
            SaveAuditFieldsAsIs = saveAuditFieldsAsIs;
        }
    }
}
