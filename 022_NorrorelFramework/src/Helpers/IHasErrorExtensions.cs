/*
 * Returns the first failed operation result, checking item before otherItems; when all of them
 * succeed it returns the last one. An empty params array makes Last throw.
 */
using System.Linq;

namespace Norrorel.Framework.Helpers
{
    public static class IHasErrorExtensions
    {
        public static IOperationResult ErrorFallback(this IOperationResult item, params IOperationResult[] otherItems) =>
            item.IsSuccess ? ErrorFallback(otherItems) : item;
            
        public static IOperationResult ErrorFallback(params IOperationResult[] items) =>
            items.FirstOrDefault(x => !x.IsSuccess) ?? items.Last();
    }
}
