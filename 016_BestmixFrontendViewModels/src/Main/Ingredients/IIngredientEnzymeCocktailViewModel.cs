using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    /// <summary>
    /// Enzyme cocktail tab of the ingredient edit screen.
    /// </summary>
    public interface IIngredientEnzymeCocktailViewModel : IEditViewModelPart
    {
    }
}
