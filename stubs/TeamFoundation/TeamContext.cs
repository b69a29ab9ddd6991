// Stand-in for the TFS / Azure DevOps client's TeamContext (package not served): the project (and its default team) a call is for.
namespace Microsoft.TeamFoundation.Core.WebApi.Types
{
    public class TeamContext
    {
        public TeamContext(string project)
        {
            Project = project;
        }

        public string Project { get; private set; }
    }
}
