/*
 * Holds one claim value row: an id, the claim nutrient code, and two small numeric values that are
 * read as bytes and stored as shorts.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3ClaimValue : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string ClaimNutrientCode { get; set; }
        public short ClaimValue { get; set; }
        public short ClaimDeclarationValue { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            ClaimNutrientCode = reader.GetCode(1);
            ClaimValue = reader.GetByte(2);
            // The ?? operator turns a null from column 3 into 0, so the property always gets a
            // number.
            ClaimDeclarationValue = reader.GetByteWithNullCheck(3) ?? 0;
        }
    }
}
