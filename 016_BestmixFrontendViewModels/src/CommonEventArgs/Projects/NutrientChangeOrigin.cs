/*
 * Tells whether a nutrient change came from formula detail or nutrient detail.
 */
namespace Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;

public enum NutrientChangeOrigin
{
    FormulaDetail,
    NutrientDetail
}
