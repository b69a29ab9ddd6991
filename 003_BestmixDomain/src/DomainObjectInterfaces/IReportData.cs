/*
 * Contract with one parameterless method, InitializeLists, which returns nothing.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IReportData
    {
        void InitializeLists();
    }

}
