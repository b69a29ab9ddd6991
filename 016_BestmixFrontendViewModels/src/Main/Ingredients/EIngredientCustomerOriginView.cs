/*
 * Distinguishes a single view from a multi view for ingredient customer origin.
 */
namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

public enum EIngredientCustomerOriginView
{
    SingleView,
    MultiView
}
