/*
 * Holds one description row that carries a type number. ReadData fills it column by column from a
 * data reader, and Key pairs the parent id with the description type.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3DescriptionWithType : IDataMigrationMappingMaster
    {
        public long IdOfParent { get; set; }
        public string Languagecode { get; set; }
        public string DescriptionShort { get; set; }
        public string DescriptionLong { get; set; }
        public int DescriptionType { get; set; }
        /// <summary>
        /// Key is computed on each access from the current values. The language code is not part of
        /// it, so rows for the same parent and type in different languages share one key.
        /// </summary>
        public (long id, int type) Key => (IdOfParent, DescriptionType);

        public void ReadData(IDataReader reader)
        {
            this.IdOfParent = Convert.ToInt64(reader[0]);
            this.Languagecode = SqlDataReaderHelper.GetCode(reader, 1);
            this.DescriptionShort = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            this.DescriptionLong = SqlDataReaderHelper.GetStringWithNullCheck(reader, 3);
            // The nullable int from column 4 is unwrapped with Value, so a null type column makes
            // the read fail instead of defaulting.
            this.DescriptionType = SqlDataReaderHelper.GetIntWithNullCheck(reader, 4).Value;
        }
    }
}
