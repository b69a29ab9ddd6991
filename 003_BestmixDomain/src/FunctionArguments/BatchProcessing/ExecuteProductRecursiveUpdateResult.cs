/*
 * Returns the outcome of a recursive product update: a log of created entities, the saved product
 * ids with their domain keys, and a ProductWithLoopDetected entry, all null until assigned.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class ExecuteProductRecursiveUpdateResult : CustomFunctionArgument
    {
        public ExecuteProductRecursiveUpdateResult()
        {
        }
        public EntityCreationLoggingKeyData ProductWithLoopDetected { get; set; }

        public EntityCreationLog EntityCreationLog { get; set; }
        public List<ProductIdWithDomainKey> SavedProductIdsWithDomainKey { get; set; }
    }
}
