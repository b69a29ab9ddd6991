/*
 * Holds one ingredient record, the widest in this set, read from a data reader in 24 fixed
 * positions (0 to 23). ReadData fills only scalar fields. Every collection (analysis, parameter,
 * GHS, CAS, allergen, claim, measure, company reduction and attachment values) starts empty and is
 * filled by other code. DomainKey is not set by ReadData.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Ingredient : IDataMigrationItem
    {
        public string DomainKey { get; set; }
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public short DefaultBase { get; set; }
        public string CoefficientSetCode { get; set; }
        public List<BX3Analysis> AnalysisValues { get; set; } = new List<BX3Analysis>();
        public string CompanyCode { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public List<BX3ParameterValues> ParameterValues { get; set; } = new List<BX3ParameterValues>();
        public List<BX3Description> GHSDescriptions { get; set; } = new List<BX3Description>();
        public List<BX3LibraryValues> GhsLibraryValues { get; set; } = new List<BX3LibraryValues>();
        public short PriceBase { get; set; }
        public string EnzymeLinkedIngredientCode { get; set; }
        public string Memo { get; set; }
        public string CasNumber { get; set; }
        public string EGNumber { get; set; }
        public string EUIDNumber { get; set; }
        public short EHSType { get; set; }
        public short PhysicalState { get; set; }
        public List<BX3IngredientCasValues> CasValues { get; set; } = new List<BX3IngredientCasValues>();
        public bool SplitSource { get; set; }
        public string ArticleCode { get; set; }
        public List<BX3AllergenValue> AllergenValues { get; set; } = new List<BX3AllergenValue>();
        public List<BX3ClaimValue> ClaimValues { get; set; } = new List<BX3ClaimValue>();
        public List<BX3MeasureValue> MeasureValues { get; set; } = new List<BX3MeasureValue>();
        public double? Rehydration { get; set; }
        public string EquationCode { get; set; }
        public List<BX3CompanyReductionValue> CompanyReductionValues { get; set; } = new List<BX3CompanyReductionValue>();
        public List<BX3Attachment> Attachments { get; set; } = new List<BX3Attachment>();
        public bool Water { get; set; }
        public double? Scrap { get; set; }

        public void ReadData(IDataReader reader)
        {
            // Convert.ToInt64 accepts any numeric id column type; for example, an int 42 becomes
            // 42L. A DBNull here throws.
            this.Id = Convert.ToInt64(reader[0]);
            this.Code = SqlDataReaderHelper.GetCode(reader, 1);
            this.CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            // Columns 3 and 5 are read with GetDateTime directly, so both dates must be present.
            this.CreatedOn = reader.GetDateTime(3);
            this.ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            this.ModifiedOn = reader.GetDateTime(5);
            // Unlike most sibling classes, GroupCode is read here from the row itself, at column
            // 6.
            this.GroupCode = SqlDataReaderHelper.GetCode(reader, 6);
            this.CompanyCode = SqlDataReaderHelper.GetCode(reader, 7);
            this.CoefficientSetCode = SqlDataReaderHelper.GetCode(reader, 8);
            // DefaultBase and PriceBase come from byte columns widened to short. GetByte is called
            // directly, so columns 9 and 10 must not be null.
            this.DefaultBase = reader.GetByte(9);
            this.PriceBase = reader.GetByte(10);
            this.EnzymeLinkedIngredientCode = SqlDataReaderHelper.GetCode(reader, 11);
            this.Memo = SqlDataReaderHelper.GetStringWithNullCheck(reader, 12);
            this.CasNumber = SqlDataReaderHelper.GetStringWithNullCheck(reader, 13);
            this.EGNumber = SqlDataReaderHelper.GetStringWithNullCheck(reader, 14);
            this.EUIDNumber = SqlDataReaderHelper.GetStringWithNullCheck(reader, 15);
            // EHSType and PhysicalState follow the same direct byte-to-short read, for columns 16
            // and 17.
            this.EHSType = reader.GetByte(16);
            this.PhysicalState = reader.GetByte(17);
            // SplitSource, and Water at column 22, go through the boolean helper with false
            // supplied alongside the column index, unlike the direct byte reads.
            this.SplitSource = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 18, false);
            this.ArticleCode = SqlDataReaderHelper.GetCode(reader, 19);
            // Rehydration and Scrap stay null when their columns are null, rather than turning
            // into 0.
            this.Rehydration = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 20);
            this.EquationCode = SqlDataReaderHelper.GetCode(reader, 21);
            this.Water = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 22, false);
            this.Scrap = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 23);
        }
    }
}
