/*
 * Exposes a settable flag telling whether security blocks the object.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
    public interface ICanBeBlockedBySecurity
    {
        bool BlockedBySecurity { get; set; }
    }
}
