using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Parameters
{
    /// <summary>
    /// Parameters screen of a multiblend recipe.
    /// </summary>
    public interface IFormulaMultiblendParameterViewModel : IEditViewModelPart
    {
    }
}
