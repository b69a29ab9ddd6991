/*
 * Carries one ration record as read from storage, with its nested settings kept as JSON strings
 * and its version stamp as raw bytes. ToRowModel turns it into a RationRowModel: scalar columns
 * are copied straight across, the stamp becomes a decimal string, and many JSON columns are passed
 * on unparsed under a name with a Formula prefix. Only the material constraints and the
 * composition are parsed. The optional Dimension argument decides whether those two come from the
 * base columns or from the Dimension-specific ones, and the Dimension-specific columns are read
 * only for that choice.
 */
using System;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;

using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;

using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas;

/// <summary>
/// The first region holds the members IFullRowModel asks for; the ration-specific columns follow
/// it.
/// </summary>
public class RationDbRowModel : IFullRowModel
{
    #region IFullRowModel implementation

    /// <summary>
    /// Computed from BestmixDomainType.Ration on every read and marked JsonIgnore, so
    /// Newtonsoft.Json neither writes nor reads it; with no setter, the type is fixed for this row.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainType DomainType => BestmixDomainType.Ration;

    /// <summary>
    /// Derived from DomainType and likewise left out of JSON, so it always matches the fixed domain
    /// type.
    /// </summary>
    [JsonIgnore]
    public string DomainTypeName => DomainType.Name;

    public int Id { get; set; }
    /// <summary>
    /// Version stamp as raw bytes; ToRowModel reads its first eight bytes as an Int64, so it must
    /// be non-null and at least eight bytes long or BitConverter throws.
    /// </summary>
    public byte[] Timestamp { get; set; }
    public DateTime CreatedOn { get; set; }
    public string CreatedBy { get; set; }
    public DateTime ModifiedOn { get; set; }
    public string ModifiedBy { get; set; }

    public string DescriptionJson { get; set; }
    public string ExtendedDescriptionJson { get; set; }
    public string Code { get; set; }
    public int FolderId { get; set; }
    public int SiteId { get; set; }
    public int CustomerId { get; set; }
    public int Version { get; set; }
    public string DomainSubTypeName { get; set; }
    public int TemplateId { get; set; }
    public string LocationCode { get; set; }
    public string AnimalGroupCode { get; set; }
    public bool ActiveVersion { get; set; }

    #endregion IFullRowModel implementation

    public int AnimalTypeId { get; set; }

    public int? FormulaIngredientPricelistId { get; set; }

    public double? BatchWeight { get; set; }

    public int? ReferenceNutrientId { get; set; }

    public double? ReferenceNutrientValue { get; set; }

    public bool OptimizeMinPricePerRefNutr { get; set; }
    public string ModelAnimalGroupName { get; set; }
    public string Memo { get; set; }
    /// <summary>
    /// Copied unparsed to FormulaParameterValuesJson; like many JSON columns here, it changes name
    /// on the way to RationRowModel.
    /// </summary>
    public string ParameterValuesJson { get; set; }
    public string MaterialConstraintsJson { get; set; }
    /// <summary>
    /// Read only when ToRowModel gets a Dimension whose UseDimensionCompositionConstraints is true;
    /// it then replaces MaterialConstraintsJson as the source of the parsed MaterialConstraints.
    /// </summary>
    public string DimensionMaterialConstraintsJson { get; set; }
    public string NutrientConstraintsJson { get; set; }
    public string CompositionJson { get; set; }
    /// <summary>
    /// Read by ToRowModel whenever a Dimension is passed, whatever its
    /// UseDimensionCompositionConstraints flag, as the source of the parsed Composition.
    /// </summary>
    public string DimensionCompositionJson { get; set; }
    public string AnalysisValuesJson { get; set; }
    public string ConsolidatedMaterialConstraintsJson { get; set; }
    public string IngredientOverlaysJson { get; set; }
    public string VersionInformationJson { get; set; }

    /// <summary>
    /// The feeding sheet and loading sheet values below are nullable and are copied to the row
    /// model unchanged; ToRowModel does not check the From, Till and Step values against each
    /// other.
    /// </summary>
    public int? FeedingSheetParameterId { get; set; }
    public double? FeedingSheetFrom { get; set; }
    public double? FeedingSheetTill { get; set; }
    public double? FeedingSheetStep { get; set; }

    public string LoadingSheetCompositionByName { get; set; }

    public double? LoadingSheetAmountFed { get; set; }
    public double? LoadingSheetRefusal { get; set; }
    public int? LoadingSheetNumberOfAnimals { get; set; }
    public int? LoadingSheetNumberOfAnimalsFrom { get; set; }
    public int? LoadingSheetNumberOfAnimalsTill { get; set; }
    public int? LoadingSheetNumberOfAnimalsStep { get; set; }
    public double? LoadingSheetBatchWeight { get; set; }
    public double? LoadingSheetBatchWeightFrom { get; set; }
    public double? LoadingSheetBatchWeightTill { get; set; }
    public double? LoadingSheetBatchWeightStep { get; set; }
    public bool? LoadingSheetPrintAmounts { get; set; }
    public bool? LoadingSheetPrintAccumulatedAmounts { get; set; }
    public bool? LoadingSheetPrintTotals { get; set; }
    public int? FormulaFloaterId { get; set; }
    public string FormulaFloaterTypeName { get; set; }
    public string MaterialInfosJson { get; set; }
    public int? Sequence { get; set; }
    public string MaterialExternalConstraintsJson { get; set; }
    public string MaterialInternalConstraintsJson { get; set; }

    public int? ReportCustomerId { get; set; }
    public bool FormulateAsConcentrate { get; set; }
    public string OptimizationOnName { get; set; }

    public int? FormulaConcentrateIngredientPricelistId { get; set; }
    public int? ConcentrateRecipeId { get; set; }
    public string BasisNutrientConstraintsJson { get; set; }
    public string ConcentrateNutrientConstraintsJson { get; set; }
    public string GeneralConstraintsJson { get; set; }
    public bool FormulaFloaterIsConcentrate { get; set; }
    public int? CurrencyId { get; set; }
    public double? ProductionCost { get; set; }
    public double? Margin { get; set; }
    public double? AddedCost { get; set; }
    public double? AddedCostConcentrate { get; set; }
    public string MainMaterialConstraintsJson { get; set; }
    public bool AutocorrectHighestAmount { get; set; }
    /// <summary>
    /// Renamed to FormulaReferenceValuesOnTopJson in the row model, whereas
    /// ReferencePricesOnTopJson on the next line keeps its own name, so the prefix cannot be
    /// assumed for any column.
    /// </summary>
    public string ReferenceValuesOnTopJson { get; set; }
    public string ReferencePricesOnTopJson { get; set; }
    public double? TotalWeight { get; set; }
    public double? TotalBalancedMinimum { get; set; }
    public double? TotalBalancedMaximum { get; set; }
    public string TotalBalancedConstraintTypeName { get; set; }
    public int? LivestockStageId { get; set; }
    /// <summary>
    /// This column and the library, link and main material info JSON columns after it keep their
    /// names in the row model and stay unparsed.
    /// </summary>
    public string ConsolidatedCompositionJson { get; set; }
    public string LibraryValuesJson { get; set; }
    public string LinkValuesJson { get; set; }
    public string MainMaterialInfosJson { get; set; }
    public double? RobotFeedingMinimum { get; set; }
    public double? RobotFeedingMaximum { get; set; }
    public double? RobotFeedingTotalMinimum { get; set; }
    public double? RobotFeedingTotalMaximum { get; set; }
    public int? StatusId { get; set; }
    public int? SaveAsIngredientId { get; set; }
    public string AnalysisRemarkJson { get; set; }
    public string CompositionRemarkJson { get; set; }

    public bool ApplyFactor100ToCompositionTemplateSetting { get; set; }
    public string MaterialExternalValuesJson { get; set; }

    /// <summary>
    /// Builds the RationRowModel in one object initializer; dimension may be null. Every stored
    /// column is carried over. The exceptions are DimensionMaterialConstraintsJson and
    /// DimensionCompositionJson, which only feed the two parsed collections.
    /// </summary>
    public RationRowModel ToRowModel(Dimension dimension)
    {
        // Ts is the decimal text of the Int64 read from Timestamp in the machine's byte order.
        // MaterialConstraints and Composition use different tests. With no dimension, both parse
        // the base columns. With a dimension whose UseDimensionCompositionConstraints is false,
        // constraints still parse MaterialConstraintsJson while Composition parses
        // DimensionCompositionJson. With the flag true, both use the Dimension columns. A null
        // chosen string gives an empty collection, and FormulaMaterialConstraintsJson and
        // FormulaCompositionJson always carry the base JSON.
        var rowModel = new RationRowModel
        {
            Id = Id,
            Ts = BitConverter.ToInt64(Timestamp, 0).ToString(),
            CreatedOn = CreatedOn,
            CreatedBy = CreatedBy,
            ModifiedOn = ModifiedOn,
            ModifiedBy = ModifiedBy,
            DescriptionJson = DescriptionJson,
            ExtendedDescriptionJson = ExtendedDescriptionJson,
            Code = Code,
            FolderId = FolderId,
            SiteId = SiteId,
            CustomerId = CustomerId,
            Version = Version,
            DomainSubTypeName = DomainSubTypeName,
            TemplateId = TemplateId,
            LocationCode = LocationCode,
            AnimalGroupCode = AnimalGroupCode,
            ActiveVersion = ActiveVersion,
            AnimalTypeId = AnimalTypeId,
            BatchWeight = BatchWeight,
            ReferenceNutrientId = ReferenceNutrientId,
            ReferenceNutrientValue = ReferenceNutrientValue,
            OptimizeMinPricePerRefNutr = OptimizeMinPricePerRefNutr,
            ModelAnimalGroupName = ModelAnimalGroupName,
            Memo = Memo,
            FormulaParameterValuesJson = ParameterValuesJson,
            FormulaMaterialConstraintsJson = MaterialConstraintsJson,
            MaterialConstraints = dimension == null || !dimension.UseDimensionCompositionConstraints ? MaterialConstraintsJson?.FromJson<MaterialConstraintCollection>() ?? new MaterialConstraintCollection() : DimensionMaterialConstraintsJson?.FromJson<MaterialConstraintCollection>() ?? new MaterialConstraintCollection(),
            FormulaCompositionJson = CompositionJson,
            Composition = dimension == null ? CompositionJson?.FromJson<CompositionValueCollection>() ?? new CompositionValueCollection() : DimensionCompositionJson?.FromJson<CompositionValueCollection>() ?? new CompositionValueCollection(),
            FormulaIngredientPricelistId = FormulaIngredientPricelistId,
            FormulaNutrientConstraintsJson = NutrientConstraintsJson,
            FormulaAnalysisValuesJson = AnalysisValuesJson,
            FormulaConsolidatedMaterialConstraintsJson = ConsolidatedMaterialConstraintsJson,
            FormulaIngredientOverlaysJson = IngredientOverlaysJson,
            VersionInformationJson = VersionInformationJson,
            FeedingSheetParameterId = FeedingSheetParameterId,
            FeedingSheetFrom = FeedingSheetFrom,
            FeedingSheetTill = FeedingSheetTill,
            FeedingSheetStep = FeedingSheetStep,
            LoadingSheetCompositionByName = LoadingSheetCompositionByName,
            LoadingSheetAmountFed = LoadingSheetAmountFed,
            LoadingSheetRefusal = LoadingSheetRefusal,
            LoadingSheetNumberOfAnimals = LoadingSheetNumberOfAnimals,
            LoadingSheetNumberOfAnimalsFrom = LoadingSheetNumberOfAnimalsFrom,
            LoadingSheetNumberOfAnimalsTill = LoadingSheetNumberOfAnimalsTill,
            LoadingSheetNumberOfAnimalsStep = LoadingSheetNumberOfAnimalsStep,
            LoadingSheetBatchWeight = LoadingSheetBatchWeight,
            LoadingSheetBatchWeightFrom = LoadingSheetBatchWeightFrom,
            LoadingSheetBatchWeightTill = LoadingSheetBatchWeightTill,
            LoadingSheetBatchWeightStep = LoadingSheetBatchWeightStep,
            LoadingSheetPrintAmounts = LoadingSheetPrintAmounts,
            LoadingSheetPrintAccumulatedAmounts = LoadingSheetPrintAccumulatedAmounts,
            LoadingSheetPrintTotals = LoadingSheetPrintTotals,
            FormulaFloaterId = FormulaFloaterId,
            FormulaFloaterTypeName = FormulaFloaterTypeName,
            FormulaMaterialInfosJson = MaterialInfosJson,
            Sequence = Sequence,
            FormulaMaterialExternalConstraintsJson = MaterialExternalConstraintsJson,
            FormulaMaterialInternalConstraintsJson = MaterialInternalConstraintsJson,
            ReportCustomerId = ReportCustomerId,
            FormulateAsConcentrate = FormulateAsConcentrate,
            OptimizationOnName = OptimizationOnName,
            FormulaConcentrateIngredientPricelistId = FormulaConcentrateIngredientPricelistId,
            ConcentrateRecipeId = ConcentrateRecipeId,
            FormulaBasisNutrientConstraintsJson = BasisNutrientConstraintsJson,
            FormulaConcentrateNutrientConstraintsJson = ConcentrateNutrientConstraintsJson,
            FormulaGeneralConstraintsJson = GeneralConstraintsJson,
            FormulaFloaterIsConcentrate = FormulaFloaterIsConcentrate,
            CurrencyId = CurrencyId,
            ProductionCost = ProductionCost,
            Margin = Margin,
            AddedCost = AddedCost,
            AddedCostConcentrate = AddedCostConcentrate,
            FormulaMainMaterialConstraintsJson = MainMaterialConstraintsJson,
            AutocorrectHighestAmount = AutocorrectHighestAmount,
            FormulaReferenceValuesOnTopJson = ReferenceValuesOnTopJson,
            ReferencePricesOnTopJson = ReferencePricesOnTopJson,
            TotalWeight = TotalWeight,
            TotalBalancedMinimum = TotalBalancedMinimum,
            TotalBalancedMaximum = TotalBalancedMaximum,
            TotalBalancedConstraintTypeName = TotalBalancedConstraintTypeName,
            LivestockStageId = LivestockStageId,
            ConsolidatedCompositionJson = ConsolidatedCompositionJson,
            LibraryValuesJson = LibraryValuesJson,
            LinkValuesJson = LinkValuesJson,
            MainMaterialInfosJson = MainMaterialInfosJson,
            RobotFeedingMinimum = RobotFeedingMinimum,
            RobotFeedingMaximum = RobotFeedingMaximum,
            RobotFeedingTotalMinimum = RobotFeedingTotalMinimum,
            RobotFeedingTotalMaximum = RobotFeedingTotalMaximum,
            StatusId = StatusId,
            SaveAsIngredientId = SaveAsIngredientId,
            FormulaAnalysisRemarkJson = AnalysisRemarkJson,
            FormulaCompositionRemarkJson = CompositionRemarkJson,
            ApplyFactor100ToCompositionTemplateSetting = ApplyFactor100ToCompositionTemplateSetting,
            FormulaMaterialExternalValuesJson = MaterialExternalValuesJson
        };
        // The conversion changes nothing on this row, so the same row can be converted again, for
        // example with another Dimension.
        return rowModel;
    }
}
