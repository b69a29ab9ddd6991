/*
 * Argument for setting function permissions in batch: role ids, permission names, the boolean
 * value and a read-only flag that defaults to false.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetFunctionPermissionValueBatchProcessingArg : CustomFunctionArgument
    {
        public SetFunctionPermissionValueBatchProcessingArg(List<int> securityRoleIds, bool propertyValue,
            List<string> functionPermissionNames, bool readOnly = false)
        {
            this.SecurityRoleIds = securityRoleIds;
            // The constructor parameter propertyValue is stored under the name Value.
            this.Value = propertyValue;
            this.ReadOnly = readOnly;
            this.FunctionPermissionNames = functionPermissionNames;
        }

        public List<int> SecurityRoleIds { get; set; }
        public bool Value { get; set; }
        public bool ReadOnly { get; set; }
        public List<string> FunctionPermissionNames { get; set; }
    }
}
