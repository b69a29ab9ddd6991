/*
 * Holds one language's formatted text for a parent row, read from ordinals 0 to 2. The text goes
 * through the helper's GetFormattedText rather than the plain string reader that BX3Description
 * uses.
 */
using System;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3DescriptionFormatted : IDataMigrationMappingMaster
    {
        public long IdOfParent { get; set; }
        public string? Languagecode { get; set; }
        public string? FormattedText { get; set; }

        public void ReadData(IDataReader reader)
        {
            IdOfParent = Convert.ToInt64(reader[0]);
            Languagecode = SqlDataReaderHelper.GetCode(reader, 1);
            FormattedText = SqlDataReaderHelper.GetFormattedText(reader, 2);
        }
    }
}
