namespace Bestmix.Domain.DomainObjectInterfaces
{
    /// <summary>
    /// An entity whose client-side functions work on a Procision shared state.
    /// </summary>
    public interface IHasProcisionSharedState
    {
    }
}
