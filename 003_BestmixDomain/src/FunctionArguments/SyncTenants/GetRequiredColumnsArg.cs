/*
 * Names the tables and schemas whose required columns are requested. The empty constructor leaves
 * both lists null until they are set through the properties.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.SyncTenants
{
    public class GetRequiredColumnsArg : CustomFunctionArgument
    {
        public List<string> Tables { get; set; }
        
        public List<string> Schemas { get; set; }

        public GetRequiredColumnsArg()
        {
        }

        public GetRequiredColumnsArg(List<string> tables, List<string> schemas)
        {
            Tables = tables;
            Schemas = schemas;
        }
    }
}
