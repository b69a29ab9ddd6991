/*
 * Builds, on the client, the rows of a grid that compares one formula's composition across
 * snapshots: a status row, an optional price row, then one row per material in the formula's
 * material tree, each holding one value per snapshot. Execute takes the shared state from the
 * pass-through object and the settings from the JSON argument, then delegates to BuildPriceRow and
 * BuildCompositionRows. Both builders walk the snapshot contexts by index, pair each with the
 * snapshot data at the same index, and hand the previous snapshot's value to SetVisualValue. The
 * composition rows are then reordered as a tree by SortRowsByConsumption.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
	[ExecutesSharedFunction(nameof(RecipeMultiblendBuildFormulaSnapshotCompositionRows))]
	public class RecipeMultiblendBuildFormulaSnapshotCompositionRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, $"{nameof(SharedFunction)} {nameof(RecipeMultiblendBuildFormulaSnapshotCompositionRows)} requires {nameof(RecipeMultiblendSharedState)}");
			// The direct cast throws if the pass-through object is some other type.
			var sharedState = (RecipeMultiblendSharedState) args.PassThroughObject;

			var buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildFormulaSnapshotCompositionRowsArg>();
			Ensure.That(buildRowsArg != null, $"{nameof(SharedFunction)} {nameof(RecipeMultiblendBuildFormulaSnapshotCompositionRows)} requires {nameof(RecipeMultiblendBuildFormulaSnapshotCompositionRowsArg)}");

			var result = new RecipeMultiblendFormulaSnapshotCompositionRowCollection();

			var formulaTypedId = buildRowsArg.FormulaTypedId;
			var dimensionId = buildRowsArg.SelectedDimensionId;
			var siteId = buildRowsArg.FormulaSiteId;
			var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
			var snapshotContexts = sharedState.Snapshots.SnapshotContexts;
			var snapshotsForDimensionAndSite = sharedState.Snapshots.GetSnapshotsDataForDimensionAndSite(dimensionId, siteId);
			// A formula not listed for the recipes tab in this dimension and site gets an empty
			// collection, with no status or price row.
			if (!snapshotsForDimensionAndSite.FormulasForRecipesTab.Contains(formulaTypedId)) return FunctionResponse.Ok()
				.WithJsonObject(result);

			// The status row is always added first, so it leads every non-empty result.
			var statusRow = RecipeMultiblendSnapshotHelper.BuildStatusRow(dimensionId, snapshotContexts);
			result.Add(statusRow);
			if (buildRowsArg.ShowPrices)
			{
				var priceRow = BuildPriceRow(formulaTypedId, dimensionId, buildRowsArg.NumberOfDecimals, snapshotContexts, snapshotsForDimensionAndSite);
				result.Add(priceRow);
			}
			var compositionRows = BuildCompositionRows(formulaTypedId, buildRowsArg, dimensionData, snapshotContexts, snapshotsForDimensionAndSite);
			// The composition rows are sorted only when there are any, so the price row keeps its
			// place ahead of them.
			if (compositionRows.Any()) compositionRows = SortRowsByConsumption(compositionRows);
			result.AddRange(compositionRows);

			return FunctionResponse.Ok()
				.WithJsonObject(result);
		}

		private RecipeMultiblendFormulaSnapshotCompositionRow BuildPriceRow(
			NorrorelTypedId formulaTypedId,
			int selectedDimensionId,
			int numberOfDecimals,
			List<RecipeMultiblendSnapshotContext> snapshotContexts,
			RecipeMultiblendSnapshotsForDimensionAndSite snapshotsForDimensionAndSite)
		{
			var values = new List<RecipeMultiblendSnapshotValue>();
			double? previousValue = null;
			// Index i of snapshotContexts is paired with Snapshots[i], so both lists are expected
			// to be in the same order with at least as many snapshots as contexts.
			for (var index = 0; index < snapshotContexts.Count; index++)
			{
				var snapshotContext = snapshotContexts[index];
				var priceForFormula = snapshotsForDimensionAndSite.Snapshots[index].RecipePricesByFormulaTypedId.GetValueForKey(formulaTypedId);
				values.Add(new RecipeMultiblendSnapshotValue(snapshotContext.SnapshotTime, numberOfDecimals)
					.SetVisualValue(priceForFormula, previousValue));
				// Each value is set against the price of the snapshot before it, so the first
				// snapshot's previous value is null.
				previousValue = priceForFormula;
			}
			// The price row is not backed by a material tree node, so it gets fixed negative ids
			// and IsTopRow to set it apart from the material rows.
			var result = new RecipeMultiblendFormulaSnapshotCompositionRow(new NorrorelTreeNode(-2, -2, -1, -2))
			{
				Description = BestmixToken.Field_Price.TokenTranslatedValue,
				DisplaySequence = -2,
				DimensionId = selectedDimensionId,
				IsTopRow = true,
				SnapshotValues = values,
				CustomColors = [],
				ImageOverride = NorrorelImage.None.Name,
			};
			return result;
		}

		private List<RecipeMultiblendFormulaSnapshotCompositionRow> BuildCompositionRows(
			NorrorelTypedId formulaTypedId,
			RecipeMultiblendBuildFormulaSnapshotCompositionRowsArg buildRowsArg,
			RecipeMultiblendDimensionData dimensionData,
			List<RecipeMultiblendSnapshotContext> snapshotContexts,
			RecipeMultiblendSnapshotsForDimensionAndSite snapshotsForDimensionAndSite)
		{
			var result = new List<RecipeMultiblendFormulaSnapshotCompositionRow>();

			var usesLoadedResults = buildRowsArg.UsesLoadedResults;
			// The result is true only when both true and false occur among the contexts' flags
			// plus the argument's flag. For example, contexts [true, true] with argument false
			// give {true, false}, so the usage is mixed, while contexts [false] with argument
			// false give {false}.
			var mixedSnapshotUsage = snapshotContexts.Select(x => x.UsesLoadedResults).Append(usesLoadedResults)
				.Distinct()
				.Count() == 2;

			var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(formulaTypedId);

			foreach (var materialTreeNode in materialTree.TreeNodesWithoutRoot)
			{
				var formulaMaterialTypedId = materialTree.GetTypedIdForNodeId(materialTreeNode.NodeId);
				var material = (IMaterial) BusinessServices.ListObjectCache.Get(formulaMaterialTypedId.DomainType.ListObjectType, formulaMaterialTypedId.Id, true);

				var snapshotValues = new List<RecipeMultiblendSnapshotValue>();
				double? previousValue = default;
				for (var index = 0; index < snapshotContexts.Count; index++)
				{
					var snapshotContext = snapshotContexts[index];
					var snapshotDataForDimensionAndSite = snapshotsForDimensionAndSite.Snapshots[index];
					var compositionForFormula = snapshotDataForDimensionAndSite.RecipeCompositionByFormulaTypedId[formulaTypedId];
					var materialTreeNodeId = materialTreeNode.NodeId;
					// In mixed usage, a snapshot built from loaded results maps the current node
					// id to its own node id. If that formula has a map but the node is missing
					// from it, int.MinValue marks that there is no value. If the formula has no
					// map, the original node id is kept.
					if (mixedSnapshotUsage &&
					    snapshotContext.UsesLoadedResults &&
					    snapshotDataForDimensionAndSite.MaterialTreeSourceNodeIdByTargetNodeIdByFormulaTypedId.TryGetValue(formulaTypedId, out var targetNodeIdBySourceNodeId) &&
					    !targetNodeIdBySourceNodeId.TryGetValue(materialTreeNode.NodeId, out materialTreeNodeId))
					{
						materialTreeNodeId = int.MinValue;
					}

					double? visualValue = default;
					// For the int.MinValue sentinel, visualValue stays null, but a snapshot value
					// is still added so the columns stay aligned.
					if (materialTreeNodeId != int.MinValue)
					{
						var materialCompositionNodeData = compositionForFormula[materialTreeNodeId];
						// The Amount value type shows the percentage of the main amount, and any
						// other type shows the absolute main amount.
						visualValue = buildRowsArg.ValueTypeName == BestmixFormulaMaterialConstraintType.Amount.Name
							? materialCompositionNodeData.VisualAmountPercentageMain
							: materialCompositionNodeData.VisualAmountAbsoluteMain;
					}
					snapshotValues.Add(new RecipeMultiblendSnapshotValue(snapshotContext.SnapshotTime, buildRowsArg.NumberOfDecimals)
						.SetVisualValue(visualValue, previousValue, buildRowsArg.ValueOptionName, index));
					previousValue = visualValue;
				}

				var formulaRow = new RecipeMultiblendFormulaSnapshotCompositionRow(materialTreeNode, material, snapshotValues, buildRowsArg.SelectedDimensionId);
				result.Add(formulaRow);
			}

			return result;
		}

		public List<RecipeMultiblendFormulaSnapshotCompositionRow> SortRowsByConsumption(List<RecipeMultiblendFormulaSnapshotCompositionRow> rows)
		{
			var result = new List<RecipeMultiblendFormulaSnapshotCompositionRow>(rows.Count);

			// Rows are grouped by ParentId, and sorting starts from ParentId 0, so only rows that
			// can be reached from there are kept.
			var lookup = rows.ToLookup(x => x.ParentId);

			// Siblings are sorted by their first snapshot's value, highest first, and each row is
			// followed at once by its own sorted descendants. For example, roots A(10) and B(30),
			// with C a child of B, come out as B, C, A. First() needs at least one snapshot value
			// per row.
			void sort(int parentId) => lookup[parentId]
				.OrderByDescending(row => row.SnapshotValues.First().Value)
				.ForEach(row =>
				{
					result.Add(row);
					if (lookup.Contains(row.NodeId)) sort(row.NodeId);
				});
			sort(0);
			return result;
		}
	}
}
