/*
 * Holds one extra-information value row, choosing how column 4 is read from the type found in
 * column 2.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3ExtraInformationValues : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string LibraryCode { get; set; }
        public string LanguageCode { get; set; }
        public string Value { get; set; }
        public short? Type { get; set; }
        public byte[] Picture { get; set; }

        public void ReadData(IDataReader reader)
        {
            this.Id = Convert.ToInt64(reader[0]);
            this.LibraryCode = SqlDataReaderHelper.GetCode(reader, 1);
            var type = SqlDataReaderHelper.GetShortWithNullCheck(reader, 2);
            this.LanguageCode = SqlDataReaderHelper.GetCode(reader, 3);
            // Only type 2 reads column 4 as plain text. Any other value, including a null type,
            // takes the formatted-text read; for example, type 1 and null both go to
            // GetFormattedText.
            if(type == 2)
            {
                this.Value = SqlDataReaderHelper.GetPlainText(reader, 4);
            } else
            {
                this.Value = SqlDataReaderHelper.GetFormattedText(reader, 4);
            }
            this.Picture = SqlDataReaderHelper.GetBinaryData(reader, 5);
        }
    }
}
