/*
 * Plain settings object, not a function argument. It covers whether to save as an ingredient,
 * whether to save a price and into which pricelist, the analysis and price save modes, and whether
 * to run the equation on the ingredient.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class SaveAsIngredientSettings
{
    /// <summary>
    /// Json.NET builds through this empty constructor and the setters. The other constructor's
    /// parameter names, analysisMode and priceMode, differ from their property names but play no
    /// part in deserialization.
    /// </summary>
    [JsonConstructor]
    public SaveAsIngredientSettings() { }

    public SaveAsIngredientSettings(
        bool saveAsIngredient,
        string analysisMode,
        string priceMode,
        bool executeEquationOnIngredient,
        bool savePrice,
        int pricelistId
    )
    {
        SaveAsIngredient = saveAsIngredient;
        SaveAnalysisMode = analysisMode;
        SavePriceMode = priceMode;
        ExecuteEquationOnIngredient = executeEquationOnIngredient;
        SavePrice = savePrice;
        PricelistId = pricelistId;
    }

    public bool SaveAsIngredient { get; set; }

    public bool SavePrice { get; set; }

    public int PricelistId { get; set; }

    public string SaveAnalysisMode { get; set; }

    public string SavePriceMode { get; set; }

    public bool ExecuteEquationOnIngredient { get; set; }
}
