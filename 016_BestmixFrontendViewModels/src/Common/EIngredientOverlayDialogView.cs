/*
 * Two-valued choice between a default view and a formula-customer view.
 */
namespace Bestmix.Frontend.ViewModels.Common;

public enum EIngredientOverlayDialogView
{
    DefaultView,
    FormulaCustomerView
}
