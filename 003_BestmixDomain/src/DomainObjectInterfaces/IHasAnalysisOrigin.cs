namespace Bestmix.Domain.DomainObjectInterfaces
{
    /// <summary>
    /// An entity whose analysis values record where they came from.
    /// </summary>
    public interface IHasAnalysisOrigin
    {
    }
}
