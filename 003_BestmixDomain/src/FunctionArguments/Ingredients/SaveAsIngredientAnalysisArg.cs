/*
 * Argument for saving analysis values as an ingredient. It carries nutrient constraints, save
 * modes for analysis and overlay, an optional overlay type, the formula site id, and whether to
 * run the ingredient equation. It also carries optional enzyme type, inclusion rate and
 * nutritional raises.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class SaveAsIngredientAnalysisArg : CustomFunctionArgument
{
    /// <summary>
    /// Json.NET uses this full constructor when deserializing, so even the get-only properties are
    /// filled, matched by parameter name.
    /// </summary>
    [JsonConstructor]
    public SaveAsIngredientAnalysisArg(bool isNewIngredient, AnalysisValueCollection analysis, NutrientConstraintCollection nutrientConstraints, string saveAnalysisMode, int? overlayTypeId, string saveOverlayMode, int formulaSiteId, bool executeIngredientEquation, string enzymeTypeName, double? enzymeInclusionRate, EnzymeInclusionRateNutritionalRaiseCollection enzymeInclusionRateNutritionalRaises)
    {
        IsNewIngredient = isNewIngredient;
        Analysis = analysis;
        NutrientConstraints = nutrientConstraints;
        SaveAnalysisMode = saveAnalysisMode;
        OverlayTypeId = overlayTypeId;
        SaveOverlayMode = saveOverlayMode;
        FormulaSiteId = formulaSiteId;
        ExecuteIngredientEquation = executeIngredientEquation;
        EnzymeTypeName = enzymeTypeName;
        EnzymeInclusionRate = enzymeInclusionRate;
        EnzymeInclusionRateNutritionalRaises = enzymeInclusionRateNutritionalRaises;
    }

    /// <summary>
    /// Shorter form for callers without enzyme data. It passes null for the enzyme type name, the
    /// inclusion rate and the raise collection.
    /// </summary>
    public SaveAsIngredientAnalysisArg(bool isNewIngredient, AnalysisValueCollection analysis, NutrientConstraintCollection nutrientConstraints, string saveAnalysisMode, int? overlayTypeId, string saveOverlayMode, int formulaSiteId, bool executeIngredientEquation)
        : this(isNewIngredient, analysis, nutrientConstraints, saveAnalysisMode, overlayTypeId, saveOverlayMode, formulaSiteId, executeIngredientEquation, null, null, null) { }

    public bool IsNewIngredient { get; }


    public AnalysisValueCollection Analysis { get; }


    public string SaveAnalysisMode { get; }


    public int? OverlayTypeId { get; }


    public string SaveOverlayMode { get; }


    public int FormulaSiteId { get; }


    /// <summary>
    /// Unlike the get-only properties around it, this flag can still be changed after construction.
    /// </summary>
    public bool ExecuteIngredientEquation { get; set; }


    public NutrientConstraintCollection NutrientConstraints { get; }

    public string EnzymeTypeName { get; set; }

    public double? EnzymeInclusionRate { get; set; }

    public EnzymeInclusionRateNutritionalRaiseCollection EnzymeInclusionRateNutritionalRaises { get; set; }
}
