/*
 * A nullable threshold paired with ActionForThresholdName, both get-only.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasThreshold
    {
        double? Threshold { get; }

        string ActionForThresholdName { get; }
    }
}
