/*
 * Analysis contracts in layers: a reference nutrient, then analysis base, values, dry matter and
 * base values, then variants that can change the base or expose overlay analyses.
 */
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjectInterfaces;

public partial interface IHasReferenceNutrient
{
    ListNutrient? ReferenceNutrient { get; }
}

public interface IHasAnalysis : IHasReferenceNutrient, IHasDensity
{
    BestmixAnalysisBase AnalysisBase { get; }
    AnalysisValueCollection? Analysis { get; }
    /// <summary>
    /// DryMatterValue is the only settable member; the base changes only through SetAnalysisBase on
    /// the interface that can change it.
    /// </summary>
    double? DryMatterValue { get; set; }

    bool PerBaseForAnalysisUnit { get; }

    double? AnalysisBaseValue { get; }

    double? ReferenceNutrientBase { get; }
}

public interface IHasAnalysisAndCanChangeBase : IHasAnalysis, IHasReferenceNutrient, IHasDensity
{
    void SetAnalysisBase(BestmixAnalysisBase analysisBase);
}

public interface IHasAnalysisOverlay : IHasAnalysis, IHasReferenceNutrient, IHasDensity
{
    /// <summary>
    /// Each overlay is itself an IHasAnalysisOverlay, so walking overlays can recurse through
    /// nested ones.
    /// </summary>
    IEnumerable<IHasAnalysisOverlay> OverlayAnalysisValues { get; }
}
