/*
 * Creates a Bug work item in a TFS project through the work item tracking client libraries.
 * CreateBug first finds the current iteration, then uploads the attachments in parallel. It builds
 * one JSON Patch document that sets title, assignee, iteration, repro steps, system info and
 * severity and links each uploaded file, then submits it. Both clients use the stored URI and
 * credentials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.Core.WebApi.Types;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.TeamFoundation.Work.WebApi;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi.Patch;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;

namespace Jaldatia.CustomerService.Tfs
{
    public enum BugSeverity
    {
        Critical = 1,
        High = 2,
        Medium = 3,
        Low = 4
    }

    public class TfsFacade
    {
        private readonly Uri _uri;
        private readonly string _project;
        private readonly string _assignedTo;
        private readonly VssCredentials _credentials;
        /// <summary>
        /// Maps the enum to the severity labels the work item field takes; for example,
        /// BugSeverity.High becomes "2 - High".
        /// </summary>
        private readonly Dictionary<BugSeverity, string> _bugSeverities;

        public TfsFacade(string endpointUrl, string project, string assignedTo)
        {
            _uri = new Uri(endpointUrl);

            _project = project;
            _assignedTo = assignedTo;

            // Built with no arguments, so the clients use the library's default credentials rather
            // than an explicit token.
            _credentials = new VssCredentials();

            _bugSeverities = new Dictionary<BugSeverity, string>
                {
                    { BugSeverity.Low, "4 - Low" },
                    { BugSeverity.Medium, "3 - Medium" },
                    { BugSeverity.High, "2 - High" },
                    { BugSeverity.Critical, "1 - Critical" }
                };
        }

        public async Task CreateBug(string subject, string message, string systemInfo, BugSeverity severity, IEnumerable<TfsAttachment> attachments)
        {
            // Resolved before anything else, so when no iteration qualifies the
            // InvalidOperationException stops the call before any attachment is uploaded or work
            // item created.
            var iterationPath = await GetIterationPath();

            using (var client = new WorkItemTrackingHttpClient(_uri, _credentials))
            {
                var patchDocument = new JsonPatchDocument();

                AddPatch(patchDocument, "/fields/System.Title", subject);
                AddPatch(patchDocument, "/fields/System.AssignedTo", _assignedTo);
                AddPatch(patchDocument, "/fields/System.IterationPath", iterationPath);
                AddPatch(patchDocument, "/fields/Microsoft.VSTS.TCM.ReproSteps", message);
                AddPatch(patchDocument, "/fields/Microsoft.VSTS.TCM.SystemInfo", systemInfo);
                AddPatch(patchDocument, "/fields/Microsoft.VSTS.Common.Severity", _bugSeverities[severity]);

                // The uploads run concurrently; if any of them fails, WhenAll throws and no work
                // item is created. A null attachments sequence throws, and an empty one adds no
                // relations.
                foreach (var attachment in await Task.WhenAll(attachments.Select(x => CreateAttachmentAsync(client, x))))
                {
                    // The path "/relations/-" appends to the relations array, adding one
                    // AttachedFile link per upload URL.
                    AddPatch(patchDocument, "/relations/-", new { rel = "AttachedFile", url = attachment.Url });
                }

                await client.CreateWorkItemAsync(patchDocument, _project, "Bug");
            }
        }

        private async Task<string> GetIterationPath()
        {
            using (var client = new WorkHttpClient(_uri, _credentials))
            {
                // Sorts by finish date and takes the first iteration ending today or later, which
                // is the earliest unfinished one. With finish dates of yesterday, five days ahead
                // and nineteen days ahead, the one five days ahead is chosen.
                var iteration = (await client.GetTeamIterationsAsync(new TeamContext(_project))).OrderBy(x => x.Attributes.FinishDate).FirstOrDefault(x => x.Attributes.FinishDate >= DateTime.UtcNow.Date);

                if (iteration == null)
                {
                    throw new InvalidOperationException("No current or future TFS-iterations could be found.");
                }

                return iteration.Path;
            }
        }

        private void AddPatch(JsonPatchDocument document, string path, object value)
        {
            document.Add(new JsonPatchOperation()
            {
                Operation = Operation.Add,
                Path = path,
                Value = value
            });
        }

        private async Task<AttachmentReference> CreateAttachmentAsync(WorkItemTrackingHttpClient client, TfsAttachment attachment)
        {
            // The stream stays open until the upload finishes and is then disposed;
            // FileShare.ReadWrite lets a file still open elsewhere be read.
            using (var stream = new FileStream(attachment.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return await client.CreateAttachmentAsync(stream, attachment.FileName);
            }
        }
    }
}
