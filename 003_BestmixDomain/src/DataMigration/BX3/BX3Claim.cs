/*
 * Holds a claim row with audit fields, a group code, descriptions and a list of
 * BX3DeclarationDescription entries for the claim. ReadData fills only the six scalar columns by
 * position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Claim : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public List<BX3Description> Descriptions { get; set; }
        public List<BX3DeclarationDescription> ClaimDescriptions { get; set; } = new List<BX3DeclarationDescription>();
        public string GroupCode { get; set; }
        
        public string DomainKey { get; set; }

        /// <summary>
        /// The column order is Id, Code, CreatedBy, CreatedOn, ModifiedBy, ModifiedOn. GroupCode
        /// and DomainKey are not read here, so they keep whatever value they had before the call.
        /// </summary>
        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = reader.GetCode(1);
            CreatedBy = reader.GetStringWithNullCheck(2);
            CreatedOn = reader.GetDateTime(3);
            ModifiedBy = reader.GetStringWithNullCheck(4);
            ModifiedOn = reader.GetDateTime(5);
        }
    }
}
