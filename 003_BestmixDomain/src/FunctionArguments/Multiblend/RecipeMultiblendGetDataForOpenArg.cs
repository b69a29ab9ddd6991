/*
 * Requests the data for opening a multiblend project: a project template id and a domain type name
 * as a string, both read-only.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetDataForOpenArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetDataForOpenArg(int projectTemplateId, string domainTypeName)
        {
            ProjectTemplateId = projectTemplateId;
            DomainTypeName = domainTypeName;
        }

        public int ProjectTemplateId { get; }
        public string DomainTypeName { get;  }
    }
}
