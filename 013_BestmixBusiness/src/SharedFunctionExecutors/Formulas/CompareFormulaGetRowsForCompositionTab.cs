/*
 * Builds the rows of the composition tab that compares a source and a target formula held in
 * client-side shared state. Execute diffs the two formulas into a material tree, then lets
 * CompareRecipeHelper.TrackParentFormulas walk that tree and call AddRow for each row it reports.
 * AddRow looks up the material in the list-object cache and derives display flags. It then appends
 * a row whose source and target values are set before differences are computed. Both methods share
 * the _sharedState and _result fields, so Execute must assign _sharedState before the walk starts.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
	/// <summary>
	/// DO NOT rename this executor without first renaming the references in the client side code.
	/// </summary>
	[ExecutesSharedFunction("CompareFormulaGetRowsForCompositionTab")]
	public class CompareFormulaGetRowsForCompositionTab:BestmixSharedFunctionExecutor<Formula>
	{
		/// <summary>
		/// Set at the start of Execute and read by AddRow for the translated enum key.
		/// </summary>
		private CompareRecipeSharedState _sharedState;

	    /// <summary>
	    /// Filled by AddRow during the walk and returned as the response; it is created with the
	    /// executor instance, not per call.
	    /// </summary>
	    private CompareRecipeCompositionRowCollection _result = new CompareRecipeCompositionRowCollection();
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
	    {
	        Ensure.That(BusinessServices.Context is INorrorelClientContext, "CompareRecipeSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
	        Ensure.NotNull(args.PassThroughObject, "SharedFunction CompareFormulaGetRowsForCompositionTab requires CompareRecipeSharedState");
	        _sharedState = args.PassThroughObject as CompareRecipeSharedState;
	        // When args.Bool is null the diff tree is built without effective amounts.
	        bool showEffectiveAmounts = args.Bool ?? false;
	        var compareRecipeHelper = new CompareRecipeHelper(BusinessServices);
	        // parentExpandMap comes back from the diff and is stored below as the expand map of
	        // the target formula's dimension.
	        var diffMaterialTree = compareRecipeHelper.CreateDiffMaterialTree(_sharedState.SourceFormula, _sharedState.TargetFormula, out var parentExpandMap, showEffectiveAmounts);

				var subblendConstraints = new Dictionary<int, List<SwingMaterialConstraint>>();
				var dimensionExpandMap = new Dictionary<int, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>>();
				// The target formula's dimension id keys the map; a formula without a dimension
				// uses 0.
				dimensionExpandMap.Add(_sharedState.TargetFormula.FormulaDimension == null ? 0 : _sharedState.TargetFormula.FormulaDimension.DimensionId, parentExpandMap);

	        // AddRow is passed as the callback, so rows land in _result in the order the helper
	        // reports them.
	        await compareRecipeHelper.TrackParentFormulas(diffMaterialTree, _sharedState,
                _sharedState.TargetFormula, subblendConstraints, dimensionExpandMap, AddRow);

			return FunctionResponse.Ok(_result);
        }

		private void AddRow(int dimensionId, NorrorelTypedId materialTypedId, int parentId, NorrorelTreeNode treeNode,
				int? targetProductVersion,
				CompositionValue sourceCompositionValue, MaterialConstraint sourceMaterialConstraint, MainMaterialConstraint sourceMainMaterialConstraint, SwingMaterialConstraint sourceSwingMaterialConstraint,
				CompositionValue targetCompositionValue, MaterialConstraint targetMaterialConstraint, MainMaterialConstraint targetMainMaterialConstraint, SwingMaterialConstraint targetSwingMaterialConstraint)
		{
			bool isFixedInc =false;
			bool isManualinc = false;
			// True when the material has no source value but has a target material constraint, for
			// example a material constrained only in the target formula.
			bool nonConsumedValue = sourceCompositionValue == null && targetMaterialConstraint != null;
			bool isActiveVersionProduct = false;
			bool isVersionDimension = ApplicationSettings.UseRecipeVersions;
			IMaterial material = null;

			if (materialTypedId.IsProduct())
			{
				var listProduct = BusinessServices.ListObjectCache.Get<ListProduct>(materialTypedId.Id);
                // Historical state comes from the source value, or from the target value when the
                // source value is null. The product counts as active only if it is not historical
                // and the cached list product is its active version.
                isActiveVersionProduct = !(sourceCompositionValue?.IsHistoricalProduct??targetCompositionValue.IsHistoricalProduct ) && listProduct.ActiveVersion;
				material = listProduct;
            }
			else if (materialTypedId.IsRecipe())
			{
				var recipe   = BusinessServices.ListObjectCache.Get<ListRecipe>(materialTypedId.Id);
				isFixedInc  = recipe.IsFixedInc;
				isManualinc = recipe.IsManualInc;
				material = recipe;
			}
			else if (materialTypedId.IsIngredient())
			{
				material = BusinessServices.ListObjectCache.Get<ListIngredient>(materialTypedId.Id);
			}

			// Source and then target are set before SetDifferences, which compares the two sides.
			// A material that is neither a product, a recipe nor an ingredient reaches the row
			// with a null material and all flags false.
			_result.Add(new CompareRecipeCompositionRow(material, nonConsumedValue, targetProductVersion, treeNode, isActiveVersionProduct, isFixedInc, isManualinc, _sharedState.TranslatedEnumKey, isVersionDimension)
			                                           .SetSourceCompositionValueWithConstraint(sourceCompositionValue, sourceMaterialConstraint, sourceMainMaterialConstraint, sourceSwingMaterialConstraint)
			                                           .SetTargetCompositionValueWithConstraint(targetCompositionValue, targetMaterialConstraint, targetMainMaterialConstraint, targetSwingMaterialConstraint)
			                                           .SetDifferences());
		}
	}
}
