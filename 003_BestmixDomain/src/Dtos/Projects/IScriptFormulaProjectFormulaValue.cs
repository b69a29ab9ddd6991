namespace Bestmix.Domain.Dtos.Projects
{
    /// <summary>
    /// A formula of a formula project as the project scripts see it.
    /// </summary>
    public interface IScriptFormulaProjectFormulaValue
    {
    }
}
