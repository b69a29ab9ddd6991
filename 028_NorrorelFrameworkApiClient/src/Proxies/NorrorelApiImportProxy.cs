/*
 * Posts a list of domain objects of one type to an import route, tagging the request with a
 * long-running task id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.ApiClient.ProxyInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Notifications.Interfaces;
using RestSharp;

namespace Norrorel.Framework.ApiClient.Proxies
{
    class NorrorelApiImportProxy : NorrorelApiProxyBase, INorrorelApiImportProxy
    {
        protected override string UrlEntryPoint => "/api/import";

        public NorrorelApiImportProxy(Func<NorrorelApiRequestVars> createRequestVars, NorrorelApiSessionExpirationData sessionExpirationData) : base(createRequestVars, sessionExpirationData)
        {
        }

        public async Task Import<T>(IList<T> entitiesToImport, IProgressNotificationHandler handler = null) where T : IDomainObject
        {
            // There is no slash between the entry point and the type name, so T = Customer gives
            // "/api/importCustomer". The name comes from the static type T, not from the elements.
            var request = new RestRequest(UrlEntryPoint + typeof(T).Name, Method.Post);
            request.AddHeader("LongRunningTaskId".ToString(), handler?.LongRunningTaskId ?? "");
            // The whole list is sent as one request body, and the reply is discarded.
            await ExecuteRequest(request, entitiesToImport);
        }
    }
}
