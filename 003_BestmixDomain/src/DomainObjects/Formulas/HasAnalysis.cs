/*
 * Holds a formula's analysis settings: analysis base, reference nutrient, density, the analysis
 * value collection and premix options such as inclusion rate. The analysis base, per-base flag,
 * base value, reference nutrient base and analysis collection can only be set through the
 * constructor. The remaining values stay publicly settable. The reference nutrient and
 * update-constraints option are looked up on each read from the stored id or name. They are
 * excluded from JSON, so only the id and name are serialized.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas;

public class HasAnalysis(BestmixAnalysisBase analysisBase, bool perBaseForAnalysisUnit, double? analysisBaseValue, double? referenceNutrientBase, int? referenceNutrientId, double? referenceNutrientValue, double? density, AnalysisValueCollection analysis) : IHasAnalysis, IHasReferenceNutrient, IHasDensity, IHasPremixOption, IHasInclusionRate
{
    public BestmixAnalysisBase AnalysisBase { get; private set; } = analysisBase;
    public double? DryMatterValue { get; set; }
    public bool PerBaseForAnalysisUnit { get; private set; } = perBaseForAnalysisUnit;
    public double? AnalysisBaseValue { get; private set; } = analysisBaseValue;
    public double? ReferenceNutrientBase { get; private set; } = referenceNutrientBase;
    /// <summary>
    /// The reference nutrient of ReferenceNutrientId (IHasReferenceNutrient), looked up in the list object cache on read.
    /// </summary>
    [JsonIgnore]
    public ListNutrient? ReferenceNutrient => ReferenceNutrientId == null ? null : NorrorelApplication.CurrentApplication.GetListObjectCache().Get(typeof(ListNutrient), ReferenceNutrientId.Value, true) as ListNutrient;

    public int? ReferenceNutrientId { get; set; } = referenceNutrientId;
    public double? ReferenceNutrientValue { get; set; } = referenceNutrientValue;
    public double? VisualReferenceNutrientValue { get; set; }
    public double? Density { get; set; } = density;
    public double? VisualDensity { get; set; }
    public AnalysisValueCollection Analysis { get; private set; } = analysis;
    public double? InclusionRate { get; set; }
    public double? VisualInclusionRate { get; set; }
    public bool CalculateAnalysisOnEndProduct { get; set; } = false;
    /// <summary>
    /// Null by default, so UpdateConstraintsOption passes null to GetByName until a name is
    /// assigned.
    /// </summary>
    public string UpdateConstraintsOptionName { get; set; } = null;
    [JsonIgnore]
    public PremixFormulaUpdateConstraintsOption UpdateConstraintsOption { get { return PremixFormulaUpdateConstraintsOption.GetByName(UpdateConstraintsOptionName); } }

    /// <summary>
    /// Copies only the four premix fields from another IHasPremixOption, and leaves the analysis,
    /// density and reference nutrient values unchanged.
    /// </summary>
    public void MapFromIHasPremixOptionEntity(IHasPremixOption hasPremixOption)
    {
        InclusionRate = hasPremixOption.InclusionRate;
        VisualInclusionRate = hasPremixOption.VisualInclusionRate;
        CalculateAnalysisOnEndProduct = hasPremixOption.CalculateAnalysisOnEndProduct;
        UpdateConstraintsOptionName = hasPremixOption.UpdateConstraintsOptionName;
    }
}
