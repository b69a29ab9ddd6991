/*
 * Holds one language's short and long description for a parent row. BX3CompoundPricelist,
 * BX3DataLanguage, BX3DeclarationCategory and BX3DeclarationIngredient each keep a Descriptions
 * list of this type. ReadData reads ordinals 0 to 3.
 */
using System;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Description : IDataMigrationMappingMaster
    {
        public long IdOfParent { get; set; }
        public string? Languagecode { get; set; }
        public string? DescriptionShort { get; set; }
        public string? DescriptionLong { get; set; }

        public void ReadData(IDataReader reader)
        {
            IdOfParent = Convert.ToInt64(reader[0]);
            Languagecode = SqlDataReaderHelper.GetCode(reader, 1);
            DescriptionShort = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            DescriptionLong = SqlDataReaderHelper.GetStringWithNullCheck(reader, 3);
        }
    }
}
