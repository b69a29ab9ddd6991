namespace Bestmix.Domain.ListObjects.Formulas
{
    /// <summary>
    /// A dimension of a recipe or ration as it stands in lists.
    /// </summary>
    public interface IListFormulaDimension
    {
    }
}
