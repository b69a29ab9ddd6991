/*
 * Merges two API filters into a new ApiFilter: the source entries are copied first, then the
 * filter entries, so for a shared key the value from filter wins.
 */
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Extensions
{
    public static class ApiFilterExtensions
    {
        public static IApiFilter With(this IApiFilter source, IApiFilter filter)
        {
            var result = new ApiFilter();
            source.ForEach(kv =>
            {
                result[kv.Key] = kv.Value;
            });
            filter.ForEach(kv =>
            {
                result[kv.Key] = kv.Value;
            });
            return result;
        }
    }
}
