/*
 * Ends the current session by posting to "/logoff", with no body.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.ApiClient.ProxyInterfaces;
using RestSharp;

namespace Norrorel.Framework.ApiClient.Proxies
{
    class NorrorelApiLogoffProxy : NorrorelApiProxyBase, INorrorelApiLogoffProxy
    {
        protected override string UrlEntryPoint => "/logoff";

        /// <summary>
        /// Takes no expiration data from callers. Each instance creates its own new
        /// NorrorelApiSessionExpirationData.
        /// </summary>
        public NorrorelApiLogoffProxy(Func<NorrorelApiRequestVars> createRequestVars) : base(createRequestVars, new NorrorelApiSessionExpirationData())
        {
        }

        public async Task Logoff()
        {
            var request = new RestRequest(UrlEntryPoint, Method.Post);
            // Only the completion of the request matters; the reply text is dropped.
            await ExecuteRequest(request);
        }
    }
}
