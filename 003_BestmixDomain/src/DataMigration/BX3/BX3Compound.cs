/*
 * Holds a compound row with its audit fields, its plant, company, animal type, price list and
 * reference settings, and many child lists. The lists include material and nutrient constraints,
 * compositions, swings, parameter values, cost limits, deviations and attachments. Every list
 * starts empty, so child rows can be appended without creating the list first. ReadData fills
 * forty scalar columns by ordinal and leaves all the lists and DomainKey untouched.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Compound : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public string DomainKey { get; set; }
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public string GroupCode { get; set; }
        public string CompanyCode { get; set; }
        public string PlantCode { get; set; }
        public string AnimalTypeCode { get; set; }
        public string IngredientPricelistCode { get; set; }
        public string IngredientPricelistCompanyCode { get; set; }
        /// <summary>
        /// MaterialConstraints and ConsolidatedMaterialConstraints share the element type
        /// BX3CompoundMaterialConstraint but are separate lists, and ReadData fills neither of
        /// them.
        /// </summary>
        public List<BX3CompoundMaterialConstraint> MaterialConstraints { get; set; } = new List<BX3CompoundMaterialConstraint>();
        public List<BX3CompoundComposition> Compositions { get; set; } = new List<BX3CompoundComposition>();
        public List<BX3CompoundNutrientConstraint> NutrientConstraints { get; set; } = new List<BX3CompoundNutrientConstraint>();
        public double? BatchWeight { get; set; }
        public string ReferenceNutrientCode { get; set; }
        public double? ReferenceNutrientValue { get; set; }
        public string Memo { get; set; }
        public string FloaterCode { get; set; }
        public string FloaterCompanyCode { get; set; }
        public string CurrencyCode { get; set; }
        public double? ProductionCost { get; set; }
        public double? InclusionRate { get; set; }
        public double? InclusionRateDM { get; set; }
        public string SaveAsCode { get; set; }
        public string SaveAsCompanyCode { get; set; }
        public double? Evaporation { get; set; }
        public double? EvaporationTill { get; set; }
        public bool ApplyEvaporation { get; set; }
        public List<BX3NutrientSwing> NutrientSwings { get; set; } = new List<BX3NutrientSwing>();
        public bool MultiLevel { get; set; }
        public List<BX3CompoundExternalMaterialConstraint> ExternalMaterialConstraints { get; set; } = new List<BX3CompoundExternalMaterialConstraint>();
        public List<BX3InternalMaterialConstraint> InternalMaterialConstraints { get; set; } = new List<BX3InternalMaterialConstraint>();
        /// <summary>
        /// Fixed stays nullable with no fallback. PhysicalState, below, is non-nullable, so reading
        /// substitutes 0 for a null. Both are read as bytes and widened to short.
        /// </summary>
        public short? Fixed { get; set; }
        public short PhysicalState { get; set; }
        public int? SwingPeriod { get; set; }
        public string ArticleCode { get; set; }
        public bool Premix { get; set; }
        public List<BX3ParameterValues> ParameterValues { get; set; } = new List<BX3ParameterValues>();
        public int? Version { get; set; }
        public List<BX3CompoundMaterialConstraint> ConsolidatedMaterialConstraints { get; set; } = new List<BX3CompoundMaterialConstraint>();
        public short? MultiJobOptimizationType { get; set; }
        public double? EvaporationFactor { get; set; }
        public List<BX3ExtraInformationValues> LibraryValues { get; set; } = new List<BX3ExtraInformationValues>();
        public List<BX3ParameterValues> LibraryFieldListValues { get; set; } = new List<BX3ParameterValues>();
        public string ReferenceCompoundCode { get; set; }
        public string ReferencePlantCode { get; set; }
        public string ReferenceCompanyCode { get; set; }
        public List<BX3MaterialMaxCost> MaterialMaxCosts { get; set; } = new List<BX3MaterialMaxCost>();
        public List<BX3NutrientMaxCost> NutrientMaxCosts { get; set; } = new List<BX3NutrientMaxCost>();
        public List<BX3NutrientDeviation> NutrientDeviations { get; set; } = new List<BX3NutrientDeviation>();
        public List<BX3Attachment> Attachments { get; set; } = new List<BX3Attachment>();
        public bool ApplyProductionParameters { get; set; }

        /// <summary>
        /// Ordinals must match the source query exactly. PlantCode is read from column 7 before
        /// CompanyCode at column 8, the reverse of the property order. Version comes at column 37,
        /// after the reference codes.
        /// </summary>
        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = reader.GetCode(1);
            CreatedBy = reader.GetStringWithNullCheck(2);
            CreatedOn = reader.GetDateTime(3);
            ModifiedBy = reader.GetStringWithNullCheck(4);
            ModifiedOn = reader.GetDateTime(5);
            GroupCode = reader.GetCode(6);
            PlantCode = reader.GetCode(7);
            CompanyCode = reader.GetCode(8);
            AnimalTypeCode = reader.GetCode(9);
            IngredientPricelistCode = reader.GetCode(10);
            IngredientPricelistCompanyCode = reader.GetCode(11);
            // Numeric settings such as BatchWeight, ReferenceNutrientValue, the costs, the
            // inclusion rates and the evaporation values are nullable doubles, so the helper's
            // result is stored without a fallback.
            BatchWeight = reader.GetDoubleWithNullCheck(12);
            ReferenceNutrientCode = reader.GetCode(13);
            ReferenceNutrientValue = reader.GetDoubleWithNullCheck(14);
            Memo = reader.GetStringWithNullCheck(15);
            FloaterCode = reader.GetCode(16);
            FloaterCompanyCode = reader.GetCode(17);
            CurrencyCode = reader.GetCode(18);
            ProductionCost = reader.GetDoubleWithNullCheck(19);
            InclusionRate = reader.GetDoubleWithNullCheck(20);
            InclusionRateDM = reader.GetDoubleWithNullCheck(21);
            SaveAsCode = reader.GetCode(22);
            SaveAsCompanyCode = reader.GetCode(23);
            Evaporation = reader.GetDoubleWithNullCheck(24);
            EvaporationTill = reader.GetDoubleWithNullCheck(25);
            // The three boolean flags, at columns 26, 27 and 39, are read through a helper that is
            // passed false as its second argument.
            ApplyEvaporation = reader.GetBooleanWithNullCheck(26, false);
            MultiLevel = reader.GetBooleanWithNullCheck(27, false);
            Fixed = reader.GetByteWithNullCheck(28);
            // A null in column 29 gives PhysicalState 0, the same as a stored 0, so the two cannot
            // be told apart after reading.
            PhysicalState = reader.GetByteWithNullCheck(29) ?? 0;
            // SwingPeriod is read as a short and widened to the nullable int property.
            SwingPeriod = reader.GetShortWithNullCheck(30);
            ArticleCode = reader.GetCode(31);
            // Premix is true only when column 32 holds exactly 1. For example, 1 gives true, while
            // 0, 2 or null (treated as 0) give false.
            Premix = (reader.GetByteWithNullCheck(32) ?? 0) == 1;
            EvaporationFactor = reader.GetDoubleWithNullCheck(33);
            ReferenceCompoundCode = reader.GetCode(34);
            ReferencePlantCode = reader.GetCode(35);
            ReferenceCompanyCode = reader.GetCode(36);
            Version = reader.GetIntWithNullCheck(37);
            // MultiJobOptimizationType is read as a nullable byte and stored as a nullable short,
            // so when a value is present it lies between 0 and 255.
            MultiJobOptimizationType = reader.GetByteWithNullCheck(38);
            ApplyProductionParameters = reader.GetBooleanWithNullCheck(39, false);
        }
    }
}
