/*
 * Holds one analysis-method row read from a data reader, with audit fields and a list of
 * descriptions. ReadData fills six scalar columns by position and leaves GroupCode, Descriptions
 * and DomainKey untouched.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3AnalysisMethod : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public string GroupCode { get; set; }

        public string DomainKey { get; set; }

        /// <summary>
        /// Reads by ordinal, so the query must return Id, Code, CreatedBy, CreatedOn, ModifiedBy
        /// and ModifiedOn in exactly that order.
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
