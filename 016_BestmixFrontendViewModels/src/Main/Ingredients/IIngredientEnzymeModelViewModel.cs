using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    /// <summary>
    /// Enzyme model tab of the ingredient edit screen.
    /// </summary>
    public interface IIngredientEnzymeModelViewModel : IEditViewModelPart
    {
    }
}
