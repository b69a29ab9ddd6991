/*
 * A mutable holder that lets wizard pages share, through ISharedIngredient, the Ingredient being
 * saved, an edit-overlay flag and a save-as helper.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient
{
    public class SharedIngredient: ISharedIngredient
    {
        /// <summary>
        /// Leaves every property at its default, so Ingredient stays null until a page sets it.
        /// </summary>
        public SharedIngredient()
        {
        }

        public SharedIngredient(Ingredient ingredient)
        {
            Ingredient = ingredient;
        }

        public SharedIngredient(Ingredient ingredient, SaveAsIngredientHelper saveAsIngredientHelper)
        {
            Ingredient = ingredient;
            SaveAsIngredientHelper = saveAsIngredientHelper;
        }

        public Ingredient Ingredient { get; set; }
        public bool OnlyEditOverlayValues { get; set; }
        public SaveAsIngredientHelper SaveAsIngredientHelper { get; set; }
    }
}
