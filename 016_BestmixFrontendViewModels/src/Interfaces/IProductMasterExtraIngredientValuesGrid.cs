/*
 * Exposes a settable grid context for a product master's extra ingredient values.
 */
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface IProductMasterExtraIngredientValuesGrid
{
    INorrorelGridContext IngredientsGridContext { get; set; }
}
