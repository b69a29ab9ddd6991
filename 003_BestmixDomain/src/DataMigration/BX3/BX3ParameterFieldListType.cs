/*
 * Reads a field list type row for one language: the key, code and language code, then formatted
 * text, binary picture data, a plain description and a multi-language flag at ordinals 3 to 6. The
 * text and the picture each go through their own helper rather than the string reader.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3ParameterFieldListType : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string LanguageCode { get; set; }
        public string Text { get; set; }
        public byte[] Picture { get; set; }
        public string Description { get; set; }
        public bool MultiLanguage { get; set; }
        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            LanguageCode = SqlDataReaderHelper.GetCode(reader, 2);
            Text = SqlDataReaderHelper.GetFormattedText(reader, 3);
            Picture = SqlDataReaderHelper.GetBinaryData(reader, 4);
            Description = SqlDataReaderHelper.GetStringWithNullCheck(reader, 5);
            MultiLanguage = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 6, false);
        }
    }
}
