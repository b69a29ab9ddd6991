/*
 * Holds one external ingredient constraint header read from a data reader. ReadData fills the
 * audit fields, code and type from seven columns. Descriptions and Terms start empty, and
 * GroupCode and DomainKey are left for other code to set.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3ExternalIngredientConstraint : IDataMigrationItem
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public short Type { get; set; }
        public string DomainKey { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public List<BX3ExternalIngredientConstraintTerm> Terms { get; set; } = new List<BX3ExternalIngredientConstraintTerm>();

        public void ReadData(IDataReader reader)
        {
            this.Id = Convert.ToInt64(reader[0]);
            this.Code = SqlDataReaderHelper.GetCode(reader, 1);
            this.CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            this.CreatedOn = reader.GetDateTime(3);
            // The type column is read as a byte and widened to short. GetByte is called directly,
            // so a null in column 4 fails the read.
            this.Type = reader.GetByte(4);
            this.ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 5);
            this.ModifiedOn = reader.GetDateTime(6);
        }
    }
}
