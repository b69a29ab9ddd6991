/*
 * Holds a settable string giving the reason for a change.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
    public interface IHasReasonForChange
    {
        string ReasonForChange { get; set; }
    }
}
