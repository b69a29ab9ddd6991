/*
 * Holds one origin entry of the type held in BX3DeclarationValue.Origins: two ids, a code, the
 * IsParameter flag and a parameter code. The flag at ordinal 3 uses GetBoolean and must be
 * non-null.
 */
using System;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3DeclarationOrigin : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public long ParentId { get; set; }
        public string? Code { get; set; }
        public bool IsParameter { get; set; }
        public string? ParameterCode { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            ParentId = Convert.ToInt64(reader[1]);
            Code = SqlDataReaderHelper.GetCode(reader, 2);
            IsParameter = reader.GetBoolean(3);
            ParameterCode = SqlDataReaderHelper.GetCode(reader, 4);
        }
    }
}
