/*
 * Represents one equation record read from a data reader. ReadData fills the scalar fields by
 * column position, while the child lists (ingredient links, nutrients, coefficients, parameters,
 * plants) start empty and are filled by other code. Columns must arrive in the order ReadData
 * reads them, with DomainTypeName at index 7, ahead of the modified fields at 8 and 9.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Equation : IDataMigrationItem
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public byte[] EquationBinary { get; set; }
        public bool EncryptMethod { get; set; }
        public byte[] Password { get; set; }
        public List<BX3IngredientEquationLink> IngredientLinks { get; set; } = new List<BX3IngredientEquationLink>();
        public List<BX3Nutrient> Nutrients { get; set; } = new List<BX3Nutrient>();
        public List<BX3Coefficient> Coefficients { get; set; } = new List<BX3Coefficient>();
        public List<BX3Parameter> Parameters { get; set; } = new List<BX3Parameter>();
        public List<BX3Plant> Plants { get; set; } = new List<BX3Plant>();
        public string GroupCode { get; set; }
        /// <summary>
        /// Unlike the other lists this one starts null, so code adding to it must assign a list
        /// first.
        /// </summary>
        public List<BX3Description> Descriptions { get; set; }
        public string DomainKey { get; set; }
        public string DomainTypeName { get; set; }

        public void ReadData(IDataReader reader)
        {
            this.Id = Convert.ToInt64(reader[0]);
            this.Code = SqlDataReaderHelper.GetCode(reader, 1);
            this.CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            // GetDateTime is called directly, so columns 3 and 9 must not be null.
            this.CreatedOn = reader.GetDateTime(3);
            this.EquationBinary = SqlDataReaderHelper.GetBinaryData(reader, 4);
            // A null column compares unequal to 0 and gives false. A value of 0 gives true, and 1
            // gives false.
            this.EncryptMethod = SqlDataReaderHelper.GetIntWithNullCheck(reader, 5) == 0;
            this.Password = SqlDataReaderHelper.GetBinaryData(reader, 6);
            this.DomainTypeName = SqlDataReaderHelper.GetStringWithNullCheck(reader, 7);
            this.ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 8);
            this.ModifiedOn = reader.GetDateTime(9);
        }
    }
}
