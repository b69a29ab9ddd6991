/*
 * Lists the kinds of part a formula project view model can have.
 */
namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    /// <summary>
    /// Each value is a distinct power of two, so values combine bitwise; for example, Formulas |
    /// Materials is 12.
    /// </summary>
    [System.Flags]
    public enum FormulaProjectViewModelType
    {
        General = 1,
        Parameter = 2,
        Formulas = 4,
        Materials = 8,
        Nutrients = 16,
        ParametersOverview = 32,
        SideBySide = 64
    }
}
