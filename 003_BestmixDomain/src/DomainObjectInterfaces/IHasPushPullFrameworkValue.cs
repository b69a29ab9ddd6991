/*
 * Contract for two command ids, one for min/max and one for limits. Each has a flag that marks
 * whether its framework value was overwritten.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasPushPullFrameworkValue
    {
        int? MinMaxCommandId { get; set; }

        int? LimitsCommandId { get; set; }

        bool IsMinMaxFrameworkValueOverwritten { get; set; }

        bool IsLimitsFrameworkValueOverwritten { get; set; }
    }
}
