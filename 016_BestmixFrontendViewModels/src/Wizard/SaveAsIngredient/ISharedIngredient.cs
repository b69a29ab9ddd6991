/*
 * Shared state holding an Ingredient, a flag limiting edits to overlay values, and a
 * save-as-ingredient helper; it has no pending-changes flag.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient
{
    public interface ISharedIngredient
    {
        Ingredient Ingredient { get; set; }
        bool OnlyEditOverlayValues { get; set; }
        SaveAsIngredientHelper SaveAsIngredientHelper { get; set; }
    }
}
