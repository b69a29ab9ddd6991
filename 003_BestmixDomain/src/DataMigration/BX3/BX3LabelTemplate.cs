/*
 * Maps a label template row from a data reader. It reads the identity and audit fields, a flag for
 * marking missing translations, a language separator and language code, and the product by code,
 * version, company and plant. Descriptions starts as an empty list, while GroupCode and DomainKey
 * are not read here.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3LabelTemplate : IDataMigrationItem
    {
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();

        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public bool MarkMissingTranslations { get; set; }
        public string LanguageSeparator { get; set; }
        public string LanguageCode { get; set; }
        public string ProductCode { get; set; }
        public int? ProductVersion { get; set; }
        public string ProductCompanyCode { get; set; }
        public string ProductPlantCode { get; set; }
        public string GroupCode { get; set; }
        public string DomainKey { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            // Creation and modification dates use GetDateTime, which does no null handling, so
            // both columns must be filled.
            CreatedOn = reader.GetDateTime(3);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            ModifiedOn = reader.GetDateTime(5);
            // The flag's helper gets false as its extra argument.
            MarkMissingTranslations = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 6, false);
            LanguageSeparator = SqlDataReaderHelper.GetStringWithNullCheck(reader, 7);
            LanguageCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 8);
            // The product codes are read as plain strings rather than through GetCode, unlike Code
            // at column 1.
            ProductCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 9);
            ProductVersion = SqlDataReaderHelper.GetIntWithNullCheck(reader, 10);
            ProductCompanyCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 11);
            ProductPlantCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 12);
        }
    }
}
