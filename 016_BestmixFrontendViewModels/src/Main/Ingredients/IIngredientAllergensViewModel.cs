using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    /// <summary>
    /// Allergens tab of the ingredient edit screen.
    /// </summary>
    public interface IIngredientAllergensViewModel : IEditViewModelPart
    {
    }
}
