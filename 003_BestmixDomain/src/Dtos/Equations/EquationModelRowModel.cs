using System;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Equations
{
    public class EquationModelRowModel : ICanBeSaved, IHasId, IHasAuditFields
    {
        public int Id { get; set; }
        public string Ts { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }
        public string DomainSubTypeName { get; set; }
        public string SettingsJson { get; set; }

        /// <summary>
        /// A null SettingsJson yields a new empty EquationModelSettings instead of null, so a row
        /// saved without settings still produces a settings object; any non-null string, even
        /// empty, is handed to FromJson.
        /// </summary>
        public EquationModel ToDomainObject()
        {
            return new EquationModel
            {
                Id = Id,
                Ts = Ts,
                CreatedOn = CreatedOn,
                CreatedBy = CreatedBy,
                ModifiedOn = ModifiedOn,
                ModifiedBy = ModifiedBy,
                DomainSubTypeName = DomainSubTypeName,
                EquationModelSettings = SettingsJson != null
                    ? SettingsJson.FromJson<EquationModelSettings>()
                    : new EquationModelSettings()
            };
        }
    }
}
