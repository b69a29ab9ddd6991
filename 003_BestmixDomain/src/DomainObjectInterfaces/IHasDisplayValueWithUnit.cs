/*
 * Adds a weight-base-unit display string to the framework's IHasDisplayValue.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasDisplayValueWithUnit: IHasDisplayValue
{
    string DisplayValueWithWeightBaseUnit { get; }
}
