/*
 * Exposes a read-only enumerable of typed list values.
 */
using System.Collections.Generic;

namespace Norrorel.Framework.Blobs
{
    public interface IHasListValues
    {
        IEnumerable<ITypedListValue> ListValues { get; }
    }
}
