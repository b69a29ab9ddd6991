using Norrorel.Framework.ListObjects;

namespace Bestmix.Domain.ListObjects.Formulas
{
    /// <summary>
    /// A recipe or ration project, or a multiblend, as it stands in lists.
    /// </summary>
    public interface IListFormulaProject : IListObject
    {
        int CustomerId { get; }
        string DescriptionOrNoDescription { get; }
    }
}
