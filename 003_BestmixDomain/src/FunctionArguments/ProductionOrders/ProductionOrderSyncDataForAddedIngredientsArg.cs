/*
 * Passes the ids of added ingredients to be synchronized; the list is stored as given, without a
 * null check, and the property is read-only.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderSyncDataForAddedIngredientsArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderSyncDataForAddedIngredientsArg"/> class.
    /// </summary>
    public ProductionOrderSyncDataForAddedIngredientsArg(List<int> ingredientIds)
    {
        this.IngredientIds = ingredientIds;
    }

    #endregion Constructors

    #region Properties

    public List<int> IngredientIds { get; }

    #endregion Properties
}
