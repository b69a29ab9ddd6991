using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    /// <summary>
    /// Claims tab of the ingredient edit screen.
    /// </summary>
    public interface IIngredientClaimsViewModel : IEditViewModelPart
    {
    }
}
