/*
 * Maps one nutrient row from a data reader onto this object field by field, using fixed column
 * ordinals. The query feeding it must therefore return its twenty columns in exactly this order.
 * ReadData sets only the scalar properties. NutrientDescriptions, Sums, Descriptions and DomainKey
 * keep whatever they held: on a new instance that is two empty lists, a null Descriptions and a
 * null DomainKey.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Nutrient : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public short UnitType { get; set; }
        /// <summary>
        /// Recomputed through UnitTypeHelper on every read, so it follows the current UnitType and
        /// has no stored copy to keep in sync.
        /// </summary>
        public string UnitTypeName { get { return UnitTypeHelper.GetUnitType(UnitType); } }
        public bool DMRecalc { get; set; }
        public byte NutrValueType { get; set; }
        public string AnalysisMethodCode { get; set; }
        public double? MultiplicationFactor { get; set; }
        public string NutrNuminatorCode { get; set; }
        public string NutrDenominatorCode { get; set; }
        public short? SystemNutrientType { get; set; }
        public string UnitCode { get; set; }
        public string Memo { get; set; }
        public bool NoRecalcEndProduct { get; set; }
        public bool IsInverse { get; set; }
        public int? Sequence { get; set; }
        public List<BX3DeclarationDescription> NutrientDescriptions { get; set; } = new List<BX3DeclarationDescription>();
        public List<BX3NutrientSums> Sums { get; set; } = new List<BX3NutrientSums>();
        public string DomainKey { get; set; }
        /// <summary>
        /// Has no initializer, unlike the two lists above, so it is null until some code assigns
        /// it.
        /// </summary>
        public List<BX3Description> Descriptions { get; set; }

        public void ReadData(IDataReader reader)
        {
            // Convert.ToInt64 accepts any numeric column type, so the key can come back as int or
            // bigint; a DBNull here throws InvalidCastException.
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            CreatedOn = reader.GetDateTime(3);
            // GroupCode sits at ordinal 4, between the creation and modification columns, so the
            // ordinals follow the query and not the property order.
            GroupCode = SqlDataReaderHelper.GetCode(reader, 4);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 5);
            ModifiedOn = reader.GetDateTime(6);
            // An unboxing cast: the value must be a boxed short, so a null or an int column throws
            // InvalidCastException.
            UnitType = (short)reader[7];
            DMRecalc = reader.GetBoolean(8);
            NutrValueType = reader.GetByte(9);
            AnalysisMethodCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 10);
            MultiplicationFactor = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 11);
            NutrNuminatorCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 12);
            NutrDenominatorCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 13);
            // A null in this column yields null in the nullable property.
            SystemNutrientType = reader.IsDBNull(14) ? (short?)null : reader.GetInt16(14);
            UnitCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 15);
            Memo = SqlDataReaderHelper.GetStringWithNullCheck(reader, 16);
            NoRecalcEndProduct = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 17, false);
            IsInverse = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 18, false);
            Sequence = SqlDataReaderHelper.GetIntWithNullCheck(reader, 19);
        }
    }
}
