namespace Bestmix.Domain.ListObjects.Formulas
{
    /// <summary>
    /// A dimension of a recipe or ration project as it stands in lists.
    /// </summary>
    public interface IListFormulaProjectDimension
    {
    }
}
