/*
 * Trims the snapshot history in the client-side shared state down to its newest entry. It keeps
 * the last snapshot context, and for every site/dimension entry it keeps the last snapshot.
 * Nothing is trimmed when there are no snapshot contexts.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
	[ExecutesSharedFunction("RecipeMultiblendResetSnapshots")]
	public class RecipeMultiblendResetSnapshots : BestmixSharedFunctionExecutor<RecipeMultiblend>
	{
		public override Task<FunctionResponse> Execute(FunctionArgument args)
		{
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendResetSnapshots requires RecipeMultiblendSharedState");
			RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
			// The context list acts as the gate for the whole trim, including the
			// per-site/dimension lists below.
			if (sharedState.Snapshots.SnapshotContexts.Any())
			{
				// The last element is captured before Clear empties the list, so with contexts [A,
				// B, C] the list ends as [C].
				RecipeMultiblendSnapshotContext lastContext = sharedState.Snapshots.SnapshotContexts.Last();
				sharedState.Snapshots.SnapshotContexts.Clear();
				sharedState.Snapshots.SnapshotContexts.Add(lastContext);
				// This flattens the nested dimension-then-site dictionaries so that every
				// site/dimension snapshot list is trimmed in a single loop.
				foreach (var siteDimensionSnapshots in sharedState.Snapshots.SnapshotsBySiteIdByDimensionId.Values.SelectMany(x => x.Values))
				{
					RecipeMultiblendSnapshotDataForDimensionAndSite lastSnapshot = siteDimensionSnapshots.Snapshots.Last();
					siteDimensionSnapshots.Snapshots.Clear();
					siteDimensionSnapshots.Snapshots.Add(lastSnapshot);
				}
			}
			return FunctionResponse.OkTask();
		}
	}
}
