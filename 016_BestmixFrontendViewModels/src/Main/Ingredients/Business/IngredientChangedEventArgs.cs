/*
 * Event data that wraps one Ingredient object for handlers of an ingredient change.
 */
using System;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients.Business
{
    public class IngredientChangedEventArgs : EventArgs
    {
        public IngredientChangedEventArgs(Ingredient ingredient)
        {
            // No null check, so a null ingredient is stored as given.
            Ingredient = ingredient;
        }

        public Ingredient Ingredient { get; set; }
    }
}
