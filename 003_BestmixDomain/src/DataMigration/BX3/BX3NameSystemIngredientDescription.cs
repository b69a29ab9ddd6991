/*
 * Maps one row of ingredient descriptions from a data reader, at column positions 0 to 4: the id,
 * ingredient code, language code, and the short and long description texts.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3NameSystemIngredientDescription : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string IngredientCode { get; set; }
        public string LanguageCode { get; set; }
        public string DescriptionShort { get; set; }
        public string DescriptionLong { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            IngredientCode = SqlDataReaderHelper.GetCode(reader, 1);
            LanguageCode = SqlDataReaderHelper.GetCode(reader, 2);
            // The texts use GetStringWithNullCheck, while the two codes above go through GetCode.
            DescriptionShort = SqlDataReaderHelper.GetStringWithNullCheck(reader, 3);
            DescriptionLong = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
        }
    }
}
