namespace Bestmix.Domain.DomainObjectInterfaces
{
    /// <summary>
    /// An overlay: values of an entity that apply to one customer or site.
    /// </summary>
    public interface IOverlay
    {
    }
}
