/*
 * Represents one ingredient–nutrient analysis cell: the value on product, the value on dry matter,
 * the display decimals and a read-only flag. Every setter returns early when the value is
 * unchanged; otherwise it stores the value and calls NotifyOfPropertyChange, so listeners only
 * hear about real changes. Ingredient is not serialized and is looked up from IngredientId through
 * the base class.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Ingredients;

public class IngredientAnalysisRow : OverwritableObjectWithListObjects
{
    private int ingredientId;
    private int nutrientId;
    private double? valueOnProduct;
    private double? valueOnDryMatter;
    private int numberOfDecimals;
    private bool isReadOnly;

    public int IngredientId
    {
        get => ingredientId;
        set
        {
            if (ingredientId == value)
                return;
            ingredientId = value;
            // Ingredient is derived from IngredientId, so both names are notified.
            NotifyOfPropertyChange(nameof(Ingredient));
            NotifyOfPropertyChange(nameof(IngredientId));
        }
    }
        
    [JsonIgnore] 
    public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

    public int NutrientId
    {
        get => nutrientId;
        set
        {
            if (nutrientId == value)
                return;
            nutrientId = value;
            NotifyOfPropertyChange();
        }
    }

    public double? ValueOnProduct
    {
        get => valueOnProduct;
        set
        {
            // object.Equals on the boxed nullable doubles treats null as equal to null and NaN as
            // equal to NaN, so neither case counts as a change.
            if (Equals(valueOnProduct, value))
                return;
            valueOnProduct = value;
            NotifyOfPropertyChange();
        }
    }

    public double? ValueOnDryMatter
    {
        get => valueOnDryMatter;
        set
        {
            if (Equals(valueOnDryMatter, value))
                return;
            valueOnDryMatter = value;
            NotifyOfPropertyChange();
        }
    }

    public int NumberOfDecimals
    {
        get => numberOfDecimals;
        set
        {
            if (numberOfDecimals == value)
                return;
            numberOfDecimals = value;
            NotifyOfPropertyChange();
        }
    }

    public bool IsReadOnly
    {
        get => isReadOnly;
        set
        {
            if (isReadOnly == value)
                return;
            isReadOnly = value;
            NotifyOfPropertyChange();
        }
    }
}
