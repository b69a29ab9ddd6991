// Stand-in for the TFS / Azure DevOps work item tracking client (package not served): uploads attachments and creates work items on the configured server.
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;

namespace Microsoft.TeamFoundation.WorkItemTracking.WebApi
{
    public class WorkItemTrackingHttpClient : VssHttpClient
    {
        public WorkItemTrackingHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials)
        {
        }

        /// <summary>
        /// Creates a work item of the given type in the project from the patch operations.
        /// </summary>
        public async Task CreateWorkItemAsync(JsonPatchDocument document, string project, string type)
        {
            var content = new StringContent(JsonSerializer.Serialize(document, JsonOptions), Encoding.UTF8);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json-patch+json");
            await SendAsync<JsonElement>(HttpMethod.Post, Uri.EscapeDataString(project) + "/_apis/wit/workitems/$" + Uri.EscapeDataString(type), null, content).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads the stream as a file of the collection; the reference's Url is what a work item
        /// relation points at.
        /// </summary>
        public async Task<AttachmentReference> CreateAttachmentAsync(Stream uploadStream, string fileName)
        {
            var content = new StreamContent(uploadStream);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return await SendAsync<AttachmentReference>(HttpMethod.Post, "_apis/wit/attachments", "fileName=" + Uri.EscapeDataString(fileName), content).ConfigureAwait(false);
        }
    }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models
{
    public class AttachmentReference
    {
        public string Url { get; set; }
    }
}
