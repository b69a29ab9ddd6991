/*
 * Holds one language's short, long and declaration texts for a declaration owner. The description
 * lists of both BX3DeclarationCategory and BX3DeclarationIngredient use this type. The parent id
 * at ordinal 0 must be non-null for Convert.ToInt64, and the three texts may be null.
 */
using System;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3DeclarationDescription : IDataMigrationMappingMaster
    {
        public long IdOfParent { get; set; }
        public string? LanguageCode { get; set; }
        public string? DescriptionShort { get; set; }
        public string? DescriptionLong { get; set; }
        public string? DeclarationDescription { get; set; }

        public void ReadData(IDataReader reader)
        {
            IdOfParent = Convert.ToInt64(reader[0]);
            LanguageCode = SqlDataReaderHelper.GetCode(reader, 1);
            DescriptionShort = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            DescriptionLong = SqlDataReaderHelper.GetStringWithNullCheck(reader, 3);
            DeclarationDescription = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
        }
    }
}
