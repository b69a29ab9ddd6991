/*
 * Event data listing integer ingredient ids; null is rejected at construction, and handlers
 * receive the same mutable list instance the sender passed in.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business
{
    using System;
    using System.Collections.Generic;

    public class ProductionOrderAddedIngredientsChangedEventArgs : EventArgs
    {
        public ProductionOrderAddedIngredientsChangedEventArgs(List<int> ingredientIds)
        {
            IngredientIds = ingredientIds ?? throw new ArgumentNullException(nameof(ingredientIds));
        }

        public List<int> IngredientIds { get; }
    }
}
