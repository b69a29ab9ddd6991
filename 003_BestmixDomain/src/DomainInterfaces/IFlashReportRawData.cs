namespace Bestmix.Domain.DomainInterfaces
{
    /// <summary>
    /// The raw data a flash report is built from.
    /// </summary>
    public interface IFlashReportRawData
    {
    }
}
