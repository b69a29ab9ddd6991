namespace Bestmix.Domain.Dtos.Projects
{
    /// <summary>
    /// The formulas of a formula project as the project scripts see them.
    /// </summary>
    public interface IScriptFormulaProjectFormulas
    {
    }
}
