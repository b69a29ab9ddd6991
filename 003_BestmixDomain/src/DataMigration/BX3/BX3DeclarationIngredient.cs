/*
 * Holds a declaration ingredient row: audit data, type, threshold, category references, E-number,
 * flags and a nutrient code. It also has four child lists that start empty. ReadData maps ordinals
 * 0 to 15 of the reader row and leaves GroupCode, DomainKey and the lists as initialized. Nullable
 * text columns use the null-checked helpers, while the four flags at ordinals 11 to 14 use
 * GetBoolean directly and need non-null values.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3DeclarationIngredient : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string? Code { get; set; }
        public string? CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string? ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string? GroupCode { get; set; }
        public short Type { get; set; }
        public double? Threshold { get; set; }
        public string? CategorySetCode { get; set; }
        public string? DeclarationCategoryCode { get; set; }
        public string? Enumber { get; set; }
        public bool RemoveWater { get; set; }
        public bool HighlightDeclaration { get; set; }
        public bool PrintPercentage { get; set; }
        public bool PrintName { get; set; }
        public string? NutrientCode { get; set; }

        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public List<BX3DeclarationDescription> DeclarationIngredientDescriptions { get; set; } = new List<BX3DeclarationDescription>();
        public List<BX3AlternativeSetDeclarationDescription> AlternativeSetDescriptions { get; set; } = new List<BX3AlternativeSetDeclarationDescription>();

        public List<BX3DeclarationValue> DeclarationIngredientValues { get; set; } = new List<BX3DeclarationValue>();

        public string? DomainKey { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            CreatedOn = reader.GetDateTime(3);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            ModifiedOn = reader.GetDateTime(5);
            // If the helper returns null, the ?? operator substitutes 0, so a missing type reads
            // as 0 and a stored 5 reads as 5.
            Type = SqlDataReaderHelper.GetShortWithNullCheck(reader, 6) ?? 0;
            Threshold = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 7);
            CategorySetCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 8);
            DeclarationCategoryCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 9);
            Enumber = SqlDataReaderHelper.GetStringWithNullCheck(reader, 10);
            // These four flags use GetBoolean with no null check, so any null in ordinals 11 to 14
            // fails the read.
            RemoveWater = reader.GetBoolean(11);
            HighlightDeclaration = reader.GetBoolean(12);
            PrintPercentage = reader.GetBoolean(13);
            PrintName = reader.GetBoolean(14);
            // The nutrient code uses GetCode, like Code at ordinal 1, whereas the category code
            // and E-number at ordinals 9 and 10 go through GetStringWithNullCheck.
            NutrientCode = SqlDataReaderHelper.GetCode(reader, 15);
        }
    }
}
