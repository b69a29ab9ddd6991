/*
 * Covers the calls made around sign-in: posting the logon context, and fetching a subscriber's
 * login profile, the OIDC front-end configuration and the tenant lists. Each instance uses its own
 * new NorrorelApiSessionExpirationData. Each call builds a GET or POST with RestSharp, runs it
 * through the inherited ExecuteRequest, and then either parses the reply into a typed object or
 * returns the raw string.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.ApiClient.ProxyInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers.Oidc.FrontendConfiguration;
using Norrorel.Framework.Session;
using RestSharp;

namespace Norrorel.Framework.ApiClient.Proxies
{
    class NorrorelApiLogonProxy : NorrorelApiProxyBase, INorrorelApiLogonProxy
    {
        protected override string UrlEntryPoint => "/api/logon";
        /// <summary>
        /// These routes are full paths and are not built from UrlEntryPoint.
        /// </summary>
        protected string GetSubscriberLoginProfileByIdUrlEntryPoint => "/api/GetSubscriberLoginProfileById";
        protected string GetOidcFrontendConfigurationEntryPoint => "/api/GetOidcFrontendConfiguration";
        protected string GetTenantsUrlEntryPoint => "/api/GetTenants";
        protected string GetOnPremiseTenantsUrlEntryPoint => "/api/GetOnPremiseTenants";

        public NorrorelApiLogonProxy(Func<NorrorelApiRequestVars> createRequestVars) : base(createRequestVars, new NorrorelApiSessionExpirationData())
        {
        }

        /// <summary>
        /// loginContext is sent as the POST body as given, and the reply is parsed into a
        /// NorrorelSession.
        /// </summary>
        public async Task<NorrorelSession> Login(object loginContext)
        {
            var request = new RestRequest(UrlEntryPoint, Method.Post);
            string response = await ExecuteRequest(request, loginContext);
            return response.FromJson<NorrorelSession>();
        }

        public async Task<string> GetSubscriberLoginProfileById(Guid subscriberId)
        {
            var request = new RestRequest(
                $"{GetSubscriberLoginProfileByIdUrlEntryPoint}/{subscriberId}", Method.Get);
            string response = await ExecuteRequest(request);
            // The reply is read as a JSON string value, so the server must return a quoted string
            // rather than bare text.
            return response.FromJson<string>();
        }

        public async Task<OidcFrontendConfiguration> GetOidcFrontendConfiguration()
        {
            var request = new RestRequest(GetOidcFrontendConfigurationEntryPoint ?? "", Method.Get);
            string response = await ExecuteRequest(request);
            return response.FromJson<OidcFrontendConfiguration>();
        }

        public async Task<object> GetTenants()
        {
            var request = new RestRequest(GetTenantsUrlEntryPoint, Method.Get);
            // The raw reply text is returned as an object, without parsing.
            return await ExecuteRequest(request);
        }

        public async Task<object> GetOnPremiseTenants()
        {
            var request = new RestRequest(GetOnPremiseTenantsUrlEntryPoint, Method.Get);
            // This returns the raw reply in the same way as GetTenants.
            return await ExecuteRequest(request);
        }
    }
}
