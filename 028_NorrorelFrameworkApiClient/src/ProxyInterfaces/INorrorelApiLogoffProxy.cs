/*
 * Contract with a single asynchronous Logoff operation.
 */
namespace Norrorel.Framework.ApiClient.ProxyInterfaces;

public interface INorrorelApiLogoffProxy
{
    Task Logoff();
}
