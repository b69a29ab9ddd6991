/*
 * Two immutable arguments that pair a material's typed id with one extra id: a nutrient id in the
 * first, an ingredient-to-replace id in the second. Both are filled only through their
 * constructors.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductMasters;
public class SetExtraIngredientValueNutrientArg : CustomFunctionArgument
{
    public SetExtraIngredientValueNutrientArg(NorrorelTypedId materialTypedId,
        int nutrientId)
    {
        this.MaterialTypedId = materialTypedId;
        this.NutrientId = nutrientId;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    /// <summary>
    /// This is declared nullable, but the only constructor takes a plain int, so an instance built
    /// here always holds a value.
    /// </summary>
    public int? NutrientId { get; }
}


public class SetExtraIngredientValueToReplaceArg : CustomFunctionArgument
{
    public SetExtraIngredientValueToReplaceArg(NorrorelTypedId materialTypedId,
        int ingredientToReplaceId)
    {
        this.MaterialTypedId = materialTypedId;
        this.IngredientToReplaceId = ingredientToReplaceId;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public int? IngredientToReplaceId { get; }
}
