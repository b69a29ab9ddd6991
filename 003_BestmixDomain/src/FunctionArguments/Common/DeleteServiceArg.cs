/*
 * Pairs a domain type name with a JSON string for a delete call; both values are stored unchanged.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Common
{
    public class DeleteServiceArg : CustomFunctionArgument
    {
        public DeleteServiceArg(string domainTypeName, string json)
        {
            DomainTypeName = domainTypeName;
            Json = json;
        }

        public string DomainTypeName { get; set; }
        public string Json { get; set; }
    }
}
