using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    /// <summary>
    /// Product sources tab of the ingredient edit screen.
    /// </summary>
    public interface IIngredientProductSourcesViewModel : IEditViewModelPart
    {
    }
}
