/*
 * Holds one ingredient's analysis values keyed by nutrient id, with one
 * IngredientAnalysisNutrientValue per nutrient, and calls NotifyOfPropertyChange when either
 * property actually gets a new value.
 */
namespace Bestmix.Domain.Dtos.Ingredients;

using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

public class IngredientAnalysisByNutrientRow : OverwritableObjectWithListObjects
{
    private int ingredientId;
    private Dictionary<int, IngredientAnalysisNutrientValue> valuesByNutrient = new();

    public int IngredientId
    {
        get => ingredientId;
        set
        {
            if (ingredientId == value)
                return;
            ingredientId = value;
            // Ingredient is resolved from IngredientId, so it is announced as changed as well.
            NotifyOfPropertyChange(nameof(Ingredient));
            NotifyOfPropertyChange(nameof(IngredientId));
        }
    }
        
    [JsonIgnore] 
    public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

    public Dictionary<int, IngredientAnalysisNutrientValue> ValuesByNutrient
    {
        get => valuesByNutrient;
        set
        {
            // Dictionary equality is by reference, so assigning a different dictionary with equal
            // contents still notifies. Edits made inside the current dictionary do not notify.
            if (Equals(valuesByNutrient, value))
                return;
            valuesByNutrient = value;
            NotifyOfPropertyChange();
        }
    }
}
