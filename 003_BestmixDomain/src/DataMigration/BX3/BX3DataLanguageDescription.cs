/*
 * Holds one translated short description keyed by IdLang, of the type held in
 * BX3DataLanguage.DataLanguageDescriptions. ReadData reads ordinals 0 to 2.
 */
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3DataLanguageDescription : IDataMigrationMappingMaster
    {
        public string? IdLang { get; set; }
        public string? Languagecode { get; set; }
        public string? DescriptionShort { get; set; }

        public void ReadData(IDataReader reader)
        {
            IdLang = SqlDataReaderHelper.GetCode(reader, 0);
            Languagecode = SqlDataReaderHelper.GetCode(reader, 1);
            DescriptionShort = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
        }
    }
}
