/*
 * Carries one row tied to a formula and a dimension through FormulaId and DimensionId, with its
 * settings stored as JSON strings and its version stamp as raw bytes. ToRowModel copies it into a
 * RationDimensionRowModel. It parses only the material constraints and the composition, still
 * passing their raw JSON along. It leaves every other JSON column unparsed under its own name.
 */
using System;

using Norrorel.Framework.Extensions;

using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Formulas;

public class RationDimensionDbRowModel
{
    public int Id { get; set; }
    /// <summary>
    /// Must hold at least eight bytes; ToRowModel reads them with BitConverter.ToInt64, which
    /// throws on a null or shorter array.
    /// </summary>
    public byte[] Timestamp { get; set; }
    public DateTime CreatedOn { get; set; }
    public string CreatedBy { get; set; }
    public DateTime ModifiedOn { get; set; }
    public string ModifiedBy { get; set; }

    public int FormulaId { get; set; }
    public int DimensionId { get; set; }
    public string MaterialConstraintsJson { get; set; }
    public string NutrientConstraintsJson { get; set; }
    public string CompositionJson { get; set; }
    public string AnalysisValuesJson { get; set; }
    public string ConsolidatedMaterialConstraintsJson { get; set; }
    public string IngredientOverlaysJson { get; set; }
    /// <summary>
    /// These floater columns have no Formula prefix, unlike FormulaFloaterId and the related names
    /// on RationDbRowModel, and are copied under the same names.
    /// </summary>
    public int? FloaterId { get; set; }
    public string FloaterTypeName { get; set; }
    public string MaterialExternalConstraintsJson { get; set; }
    public string MaterialInternalConstraintsJson { get; set; }
    public string BasisNutrientConstraintsJson { get; set; }
    public string ConcentrateNutrientConstraintsJson { get; set; }
    public string GeneralConstraintsJson { get; set; }
    public bool FloaterIsConcentrate { get; set; }
    public string MainMaterialConstraintsJson { get; set; }

    public string ParameterValuesJson { get; set; }
    public string ReferenceValuesOnTopJson { get; set; }
    public string ConsolidatedCompositionJson { get; set; }
    public string AnalysisRemarkJson { get; set; }
    public string CompositionRemarkJson { get; set; }

    public string MaterialExternalValuesJson { get; set; }

    /// <summary>
    /// Unlike RationDbRowModel.ToRowModel, this takes no Dimension, so there is no choice of
    /// source. MaterialConstraints always parses MaterialConstraintsJson and Composition always
    /// parses CompositionJson, each giving an empty collection when its string is null. For
    /// example, a row with CompositionJson null and MaterialConstraintsJson set yields an empty
    /// Composition, MaterialConstraints parsed from that text, and CompositionJson null on the row
    /// model.
    /// </summary>
    public RationDimensionRowModel ToRowModel()
    {
        return new RationDimensionRowModel
        {
            Id = Id,
            Ts = BitConverter.ToInt64(Timestamp, 0).ToString(),
            CreatedOn = CreatedOn,
            CreatedBy = CreatedBy,
            ModifiedOn = ModifiedOn,
            ModifiedBy = ModifiedBy,
            FormulaId = FormulaId,
            DimensionId = DimensionId,
            MaterialConstraints = MaterialConstraintsJson != null ? MaterialConstraintsJson.FromJson<MaterialConstraintCollection>() : new MaterialConstraintCollection(),
            MaterialConstraintsJson = MaterialConstraintsJson,
            NutrientConstraintsJson = NutrientConstraintsJson,
            Composition = CompositionJson != null ? CompositionJson.FromJson<CompositionValueCollection>() : new CompositionValueCollection(),
            CompositionJson = CompositionJson,
            AnalysisValuesJson = AnalysisValuesJson,
            ConsolidatedMaterialConstraintsJson = ConsolidatedMaterialConstraintsJson,
            IngredientOverlaysJson = IngredientOverlaysJson,
            FloaterId = FloaterId,
            FloaterTypeName = FloaterTypeName,
            MaterialExternalConstraintsJson = MaterialExternalConstraintsJson,
            MaterialInternalConstraintsJson = MaterialInternalConstraintsJson,
            BasisNutrientConstraintsJson = BasisNutrientConstraintsJson,
            ConcentrateNutrientConstraintsJson = ConcentrateNutrientConstraintsJson,
            GeneralConstraintsJson = GeneralConstraintsJson,
            FloaterIsConcentrate = FloaterIsConcentrate,
            MainMaterialConstraintsJson = MainMaterialConstraintsJson,
            ParameterValuesJson = ParameterValuesJson,
            ReferenceValuesOnTopJson = ReferenceValuesOnTopJson,
            ConsolidatedCompositionJson = ConsolidatedCompositionJson,
            AnalysisRemarkJson = AnalysisRemarkJson,
            CompositionRemarkJson = CompositionRemarkJson,
            MaterialExternalValuesJson = MaterialExternalValuesJson
        };
    }
}
