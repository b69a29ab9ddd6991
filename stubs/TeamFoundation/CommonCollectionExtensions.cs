// Stand-in for the AddRange extension of the TFS / Azure DevOps client's Microsoft.VisualStudio.Services.Common (package not served).
namespace Microsoft.VisualStudio.Services.Common
{
    public static class CommonCollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one; a dictionary throws on a key it already holds.
        /// </summary>
        public static void AddRange<T, TCollection>(this TCollection collection, IEnumerable<T> items)
            where TCollection : ICollection<T>
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
