/*
 * Combines the typed value, data type and code contracts, adding a settable default flag and a
 * read-only display string.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Blobs
{
    public interface ITypedListValue : ITypedValue, IHasDataType, IHasCode
    {
        bool IsDefault { get; set; }
        string CodeValueDisplayValue { get; }
    }
}
