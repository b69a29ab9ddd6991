namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// A product master as it stands in lists.
    /// </summary>
    public interface IListProductMaster
    {
    }
}
