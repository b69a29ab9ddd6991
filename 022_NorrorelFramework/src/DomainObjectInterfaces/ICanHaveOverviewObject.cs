namespace Norrorel.Framework.DomainObjectInterfaces
{
    /// <summary>
    /// A list row that can open an overview object: every list object, and the formula-list
    /// wrappers that stand in for one. The client matches such a type by name to its overview row.
    /// </summary>
    public interface ICanHaveOverviewObject
    {
    }
}
