using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    /// <summary>
    /// General tab of the formula project edit screen.
    /// </summary>
    public interface IFormulaProjectGeneralViewModel : IEditViewModelPart
    {
    }
}
