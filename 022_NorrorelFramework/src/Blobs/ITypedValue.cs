/*
 * Holds an untyped value and a separate visual value, both settable.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Blobs;

public interface ITypedValue : IHasDataType
{
    object Value { get; set; }
    object VisualValue { get; set; }
}
