namespace Bestmix.Domain.DomainObjectInterfaces
{
    /// <summary>
    /// A list row that can open an overview object.
    /// </summary>
    public interface ICanHaveOverviewObject
    {
    }
}
