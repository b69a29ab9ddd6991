/*
 * Names the values a parametric run on a formula can vary: a material price, or a minimum,
 * maximum, lower or upper limit on either composition or analysis. The composition and analysis
 * sets reuse the same display texts, so IsCompositionType and IsAnalysisType tell them apart by
 * field name.
 */
using System.Collections.Generic;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace Bestmix.Domain.NorrorelEnums;

public class BestmixFormulaParametricsTarget : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Price")]
    public static BestmixFormulaParametricsTarget MaterialPrice;
    [DefaultTranslation("Minimum")]
    public static BestmixFormulaParametricsTarget CompositionMinimum;
    [DefaultTranslation("Maximum")]
    public static BestmixFormulaParametricsTarget CompositionMaximum;
    [DefaultTranslation("Lower limit")]
    public static BestmixFormulaParametricsTarget CompositionLowerLimit;
    [DefaultTranslation("Upper limit")]
    public static BestmixFormulaParametricsTarget CompositionUpperLimit;
    [DefaultTranslation("Minimum")]
    public static BestmixFormulaParametricsTarget AnalysisMinimum;
    [DefaultTranslation("Maximum")]
    public static BestmixFormulaParametricsTarget AnalysisMaximum;
    [DefaultTranslation("Lower limit")]
    public static BestmixFormulaParametricsTarget AnalysisLowerLimit;
    [DefaultTranslation("Upper limit")]
    public static BestmixFormulaParametricsTarget AnalysisUpperLimit;
    
    /// <summary>
    /// Excluded from Json.NET serialization, so serialized values carry no translation token.
    /// </summary>
    [JsonIgnore]
    public NorrorelTranslateToken TranslateToken { get; set; }

    public static BestmixFormulaParametricsTarget GetByName(string name)
    {
        return GetByName<BestmixFormulaParametricsTarget>(name);
    }

    public static List<BestmixFormulaParametricsTarget> GetAll()
    {
        return GetAll<BestmixFormulaParametricsTarget>();
    }

    /// <summary>
    /// Matches the name against the four composition fields, so MaterialPrice and all analysis
    /// names return false.
    /// </summary>
    public static bool IsCompositionType(string name)
    {
        return name == CompositionLowerLimit.Name || name == CompositionUpperLimit.Name
                || name == CompositionMinimum.Name || name == CompositionMaximum.Name;
    }

    /// <summary>
    /// Mirrors IsCompositionType for the four analysis fields, and MaterialPrice passes neither
    /// check.
    /// </summary>
    public static bool IsAnalysisType(string name)
    {
        return name == AnalysisLowerLimit.Name || name == AnalysisUpperLimit.Name
               || name == AnalysisMinimum.Name || name == AnalysisMaximum.Name;
    }
}
