/*
 * Specializes the working-copy REST client for the Bestmix domain and adds login support through
 * explicit ILoginApiClient members. Both members read from or forward to the inherited client, so
 * no state of its own is added.
 */
using System.Threading.Tasks;
using Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.ApiClient.Cache;
using Norrorel.Framework.ApiClient.Proxies;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Helpers.Oidc.FrontendConfiguration;
using Norrorel.Framework.Notifications.Interfaces;

namespace Bestmix.ApiClient
{
    public class BestmixApiClient : NorrorelRestApiClientWithWorkingCopy, ILoginApiClient
    {
        protected override NorrorelDomain Domain => NorrorelDomain.Bestmix;
        /// <summary>
        /// Every instance builds its own NorrorelApiSessionExpirationData from the same client context
        /// it passes to the base.
        /// </summary>
        public BestmixApiClient(INorrorelClientContext norrorelClientContext, ApiClientSharedState apiClientSharedState, ClientCacheSharedState clientCacheSharedState, IUiThreadInvoker uiThreadInvoker, INorrorelEventAggregator eventAggregator, EnvironmentTarget environmentTargetOverride = null)
            : base(norrorelClientContext, apiClientSharedState, clientCacheSharedState, uiThreadInvoker, eventAggregator,new NorrorelApiSessionExpirationData(norrorelClientContext),environmentTargetOverride)
        { }

        /// <summary>
        /// True only when LoginServerUrl is neither null nor empty, so an empty string counts as
        /// unset.
        /// </summary>
        bool ILoginApiClient.LoginServerUrlIsSet => !string.IsNullOrEmpty(NorrorelClientContext.LoginServerUrl);

        /// <summary>
        /// Visible only through an ILoginApiClient reference. The base call binds to the inherited
        /// implementation, so an override in a subclass is not reached here.
        /// </summary>
        Task<OidcFrontendConfiguration> ILoginApiClient.GetOidcFrontendConfiguration() => base.GetOidcFrontendConfiguration();
    }
}
