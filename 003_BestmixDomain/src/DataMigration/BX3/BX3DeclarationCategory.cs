/*
 * Holds a declaration category row with audit data, type, threshold, category set code and two
 * print flags. It also has three description lists that start empty. ReadData maps ordinals 0 to
 * 10 and leaves GroupCode, DomainKey and the lists untouched. Type and both print flags use typed
 * getters with no null check, so those columns must be non-null, while the threshold and category
 * set code may be null.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3DeclarationCategory : IDataMigrationItem, IDataMigrationMappingMaster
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
        public bool PrintName { get; set; }
        public bool PrintPercentage { get; set; }

        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public List<BX3DeclarationDescription> DeclarationCategoryDescriptions { get; set; } = new List<BX3DeclarationDescription>();
        public List<BX3AlternativeSetDeclarationDescription> AlternativeSetDescriptions { get; set; } = new List<BX3AlternativeSetDeclarationDescription>();

        public string? DomainKey { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            CreatedOn = reader.GetDateTime(3);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            ModifiedOn = reader.GetDateTime(5);
            // GetInt16 reads the type with no fallback. BX3DeclarationIngredient instead reads its
            // type through a null-checked helper and substitutes 0.
            Type = reader.GetInt16(6);
            Threshold = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 7);
            CategorySetCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 8);
            // Both print flags use GetBoolean directly, so ordinals 9 and 10 must hold non-null
            // booleans.
            PrintName = reader.GetBoolean(9);
            PrintPercentage = reader.GetBoolean(10);
        }
    }
}
