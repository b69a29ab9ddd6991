/*
 * Plain holder of one nutrient's values; the PropertyChanged.Fody attribute weaves change
 * notification into every property setter.
 */
namespace Bestmix.Domain.Dtos.Ingredients;

using PropertyChanged;

[AddINotifyPropertyChangedInterface]
public class IngredientAnalysisNutrientValue
{
    public double? ValueOnProduct { get; set; }
    public double? ValueOnDryMatter { get; set; }
    public int NumberOfDecimals { get; set; }
    public bool IsReadOnly { get; set; }
}
