// Stand-in for the TFS / Azure DevOps work (agile) client (package not served): reads a team's iterations from the configured server.
using System.Net.Http;
using Microsoft.TeamFoundation.Core.WebApi.Types;
using Microsoft.VisualStudio.Services.Common;

namespace Microsoft.TeamFoundation.Work.WebApi
{
    public class WorkHttpClient : VssHttpClient
    {
        public WorkHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials)
        {
        }

        /// <summary>
        /// The iterations of the project's default team.
        /// </summary>
        public async Task<List<TeamSettingsIteration>> GetTeamIterationsAsync(TeamContext teamContext)
        {
            var result = await SendAsync<IterationList>(HttpMethod.Get, Uri.EscapeDataString(teamContext.Project) + "/_apis/work/teamsettings/iterations", null, null).ConfigureAwait(false);
            return result.Value;
        }

        private class IterationList
        {
            public List<TeamSettingsIteration> Value { get; set; } = new List<TeamSettingsIteration>();
        }
    }

    public class TeamSettingsIteration
    {
        public string Path { get; set; }

        public TeamIterationAttributes Attributes { get; set; }
    }

    public class TeamIterationAttributes
    {
        public DateTime? FinishDate { get; set; }
    }
}
