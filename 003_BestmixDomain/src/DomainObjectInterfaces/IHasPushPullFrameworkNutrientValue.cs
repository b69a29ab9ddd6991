/*
 * Adds a command id and an overwritten flag for guaranteed min/max to the basic framework value
 * tracking.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasPushPullFrameworkNutrientValue : IHasPushPullFrameworkValue
    {
        int? MinMaxGuaranteedCommandId { get; set; }

        bool IsMinMaxGuaranteedFrameworkValueOverwritten { get; set; }
    }
}
