namespace Bestmix.Domain.DomainInterfaces
{
    /// <summary>
    /// The flash report data of one entity.
    /// </summary>
    public interface IFlashReportData
    {
    }
}
