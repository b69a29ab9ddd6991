/*
 * Reads one entry of a parameter field list: the key, code, language code and long description,
 * and at ordinal 4 the id of the field list it belongs to.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3ParameterFieldList : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string LanguageCode { get; set; }
        public string DescriptionLong { get; set; }
        public long IdFieldList { get; set; }
        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            LanguageCode = SqlDataReaderHelper.GetCode(reader, 2);
            DescriptionLong = SqlDataReaderHelper.GetStringWithNullCheck(reader, 3);
            // Converted like Id, so any numeric key type is accepted, but a DBNull throws
            // InvalidCastException.
            IdFieldList = Convert.ToInt64(reader[4]);
        }
    }
}
