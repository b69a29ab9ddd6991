/*
 * Holds one data language with its audit fields and two child lists that start empty. ReadData
 * fills only IdLang and the audit columns, so Id, Code, GroupCode and DomainKey are not set by it.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3DataLanguage : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string? Code { get; set; }
        public string? GroupCode { get; set; }
        public string? IdLang { get; set; }
        public string? CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string? ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }

        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();

        public List<BX3DataLanguageDescription> DataLanguageDescriptions { get; set; } = new List<BX3DataLanguageDescription>();

        public string? DomainKey { get; set; }

        public void ReadData(IDataReader reader)
        {
            // Ordinal 0 here is the language code read through GetCode, not a numeric id, so the
            // audit fields sit one position earlier than in the other headers, at ordinals 1 to 4.
            IdLang = SqlDataReaderHelper.GetCode(reader, 0);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 1);
            CreatedOn = reader.GetDateTime(2);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 3);
            ModifiedOn = reader.GetDateTime(4);
        }
    }
}
