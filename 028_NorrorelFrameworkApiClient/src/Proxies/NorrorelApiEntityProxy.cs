/*
 * Maps entity operations onto REST routes under "/api/", built from a domain type name, an id and
 * an optional function, plus job operations under the fixed "/Queue/" routes. Each method builds a
 * RestSharp request and hands it to the inherited ExecuteRequest, which returns the reply as a
 * string. The queue methods parse that string into typed results. Delete and function calls also
 * send a LongRunningTaskId header, which is empty when no progress object is given.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient.ProxyInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Delete;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Queue;
using Norrorel.Framework.Serialization;
using RestSharp;

namespace Norrorel.Framework.ApiClient.Proxies
{
    class NorrorelApiEntityProxy : NorrorelApiProxyBase, INorrorelApiEntityProxy
    {
        protected override string UrlEntryPoint => "/api/";

        public NorrorelApiEntityProxy(Func<NorrorelApiRequestVars> createRequestVars, NorrorelApiSessionExpirationData sessionExpirationData) : base(createRequestVars, sessionExpirationData)
        {
        }

        /// <summary>
        /// The url is used exactly as given, without UrlEntryPoint. The request has no body and
        /// only a filter.
        /// </summary>
        public async Task<string> GetJsonFromUrl(string url, IApiFilter filter = null)
        {
            var request = new RestRequest(url, Method.Get);
            return await ExecuteRequest(request, null, filter);
        }

        public async Task<string> GetListObjects(NorrorelDomainType domainType, IApiFilter filter)
        {
            var norrorelDomainTypeName = domainType.Name;
            // For a domain type named "Customer", the route is "/api/Customer".
            var request = new RestRequest(UrlEntryPoint + norrorelDomainTypeName, Method.Get);
            return await ExecuteRequest(request, null, filter);
        }

        public async Task<string> GetEntity(NorrorelDomainType domaintype, int id, string entityPassword = null)
        {
            // With id 42, the route becomes "/api/Customer/42". The password goes in
            // ExecuteRequest's fourth argument.
            var request = new RestRequest(UrlEntryPoint + domaintype.Name + "/" + id, Method.Get);
            return await ExecuteRequest(request, null, null, entityPassword);
        }

        /// <summary>
        /// The route comes from the entity's runtime type, not from a NorrorelDomainType. The body
        /// arrives already serialized by ToJson with IgnoreDoNotSendToServerFields.
        /// </summary>
        public async Task<string> SaveEntity(IDomainObject entity)
        {
            // Because the route uses the runtime type, a subclass instance posts to a route named
            // after the subclass.
            var request = new RestRequest(UrlEntryPoint + entity.GetType().Name, Method.Post);
            return await ExecuteRequest(request, entity.ToJson(NorrorelJsonSettings.IgnoreDoNotSendToServerFields));
        }

        public async Task<string> DeleteEntity(NorrorelDomainType domaintype, int id, DeleteProgressInfo deleteProgressInfo)
        {
            var request = new RestRequest(UrlEntryPoint + domaintype.Name + "/" + id, Method.Delete);
            // The header is always added; when deleteProgressInfo is null its value is empty.
            request.AddHeader("LongRunningTaskId".ToString(), deleteProgressInfo?.LongRunningTaskId ?? "");
            // deleteProgressInfo goes in ExecuteRequest's second argument, the slot the other
            // methods use for a body.
            return await ExecuteRequest(request, deleteProgressInfo);
        }

        public async Task<string> ExecuteFunction(NorrorelDomainType domaintype, int id, NorrorelApiFunction function, NorrorelApiPayload payload, IProgressNotificationHandler handler = null, string entityPassword = null)
        {
            // A null function becomes an empty segment, which leaves a trailing slash, as in
            // "/api/Customer/42/".
            var request = new RestRequest(UrlEntryPoint + domaintype.Name + "/" + id + "/" + function?.ToString(), Method.Post);
            // The handler only supplies this header value and is not passed to ExecuteRequest.
            request.AddHeader("LongRunningTaskId".ToString(), handler?.LongRunningTaskId ?? "");
            return await ExecuteRequest(request, payload, null, entityPassword);
        }

        public async Task<EnqueueResponse> EnqueueFunction(Guid jobId, NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelApiFunction function, FunctionArgument functionArgument, string entityPassword = null)
        {
            // The route is fixed and ignores UrlEntryPoint. function must not be null here,
            // because its Name is read directly.
            var request = new RestRequest("/Queue/Enqueue", Method.Post);
            EnqueueArguments args = new EnqueueArguments()
            {
                JobId = jobId,
                DomainTypeName = domainType.Name,
                EntityId = entityId,
                WorkingCopyId = workingCopyId,
                FunctionName = function.Name,
                FunctionArgument = functionArgument
            };
            string response = await ExecuteRequest(request, args, null, entityPassword);
            return response.FromJson<EnqueueResponse>();
        }

        public async Task<QueuedFunctionResult> GetQueuedFunctionResult(Guid jobId)
        {
            // The Guid is written in its default hyphenated form.
            var request = new RestRequest($"/Queue/GetResult/{jobId}", Method.Get);
            string response = await ExecuteRequest(request);
            return response.FromJson<QueuedFunctionResult>();
        }

        public async Task DeleteQueuedFunction(Guid jobId)
        {
            var request = new RestRequest($"/Queue/Delete/{jobId}", Method.Delete);
            // The reply body is not used.
            await ExecuteRequest(request);
        }
    }
}
