/*
 * Clears an entity's snapshots, optionally keeping the last one. When the boolean argument is
 * true, the last snapshot is added back after Clear. The FormulaComposeSnapshotComparisonRows
 * shared function is then run, and its result is returned as FormulaSnapshotRowsArg. Otherwise a
 * plain OK is returned.
 */
namespace Bestmix.Business.SharedFunctionExecutors.HasSnapshot;

using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;

[ExecutesSharedFunction("ResetSnapshots", false)]
public class ResetSnapshots : BestmixSharedFunctionExecutor<IHasSnapshot>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // A null args or a null Bool counts as false.
        bool keepLastSnapshot = args?.Bool ?? false;
        // Taken before Clear; with an empty list it is null and nothing is added back, but the
        // comparison rows are still composed.
        SnapshotData lastSnapshot = keepLastSnapshot ? this.Entity.Snapshots.LastOrDefault() : null;
        this.Entity.Snapshots.Clear();

        if (lastSnapshot != null)
        {
            this.Entity.Snapshots.Add(lastSnapshot);
        }

        if (keepLastSnapshot)
        {
            FunctionResponse instructionsContainerSharedFunctionResponse = await this.ExecuteSharedFunction(
                SharedFunction.FormulaComposeSnapshotComparisonRows,
                this.Entity);
            return FunctionResponse.Ok(
                instructionsContainerSharedFunctionResponse.Result.Json.FromJson<FormulaSnapshotRowsArg>());
        }
        return FunctionResponse.Ok();
    }
}
