using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    /// <summary>
    /// A typed value whose value can be picked from a list.
    /// </summary>
    public interface ITypedValueWithListValues : ITypedValue, IHasListValues
    {
    }
}
