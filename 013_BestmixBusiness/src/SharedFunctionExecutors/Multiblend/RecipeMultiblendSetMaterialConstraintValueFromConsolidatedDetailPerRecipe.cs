/*
 * Applies one edited material-constraint field, for a material inside a recipe's formula, to the
 * client-side multiblend optimization state and reports which main recipes are affected. Execute
 * validates the argument, converts the new value and syncs the shared state. It then updates the
 * constraint in the current dimension, clears sensitivity on the formulas holding the material in
 * each affected main recipe's material tree, and drops ingredient caches for enzyme inclusion-rate
 * edits. For multi-dimension entities it repeats the update in the other dimensions holding the
 * recipe, unless use flags differ or the current dimension keeps its own composition constraints.
 * UpdateMaterialConstraint finds or creates the constraint on the parent formula and hands the
 * change to RecipeMultiblendMaterialsHelper.
 */
using System.Globalization;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof( RecipeMultiblendSetMaterialConstraintValueFromConsolidatedDetailPerRecipe ))]
public class RecipeMultiblendSetMaterialConstraintValueFromConsolidatedDetailPerRecipe : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
	public override async Task<FunctionResponse> Execute( FunctionArgument args )
	{
		// The shared state arrives as a PassThroughObject, so this must run in a client context
		// where that object is still present.
		Ensure.That( BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire" );
		Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof( RecipeMultiblendSetMaterialConstraintValueFromConsolidatedDetailPerRecipe )} requires RecipeMultiblendSharedState");
		// Any other PassThroughObject type makes this cast throw.
		var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

		var fieldArg = args.Json.FromJson<FormulaDataSetMaterialConstraintValueFromConsolidatedDetailPerRecipeArg>();
		Ensure.That( fieldArg != null, $"SharedFunction {nameof( RecipeMultiblendSetMaterialConstraintValueFromConsolidatedDetailPerRecipe )} requires FormulaDataSetMaterialConstraintValueFromConsolidatedDetailPerRecipeArg" );	
        // Only fields listed in LocalMaterialConstraintSettableProperties may be set here;
        // anything else fails before state is touched.
        Ensure.That( RecipeMultiblendMaterialsHelper.LocalMaterialConstraintSettableProperties.Contains(fieldArg.FieldName), $"Cannot set unsupported fieldName {fieldArg.FieldName}" );
        
        // Materials whose parent formula is a Product are rejected.
        Ensure.That( fieldArg.FormulaMaterialArg.MaterialParentFormulaTypedId.DomainTypeName != BestmixDomainType.Product.Name, "A product can not be changed" );

        var isMainFormula = fieldArg.IsMainLevel;
        var typedId = fieldArg.FormulaMaterialArg.MaterialParentFormulaTypedId;
        var materialtypedId = fieldArg.FormulaMaterialArg.MaterialTypedId;
        var isConcentrate = fieldArg.FormulaMaterialArg.IsConcentrate;
        var fieldName = fieldArg.FieldName;
        var constraintTypeName = fieldArg.ConstraintTypeName;

		// Only these three visual fields also involve the material's MaterialInfo, which
		// UpdateMaterialConstraint looks up just for them.
		bool isMaterialInfoField = fieldName is nameof( MaterialConstraint.VisualProductionMinimum ) or nameof( MaterialConstraint.VisualCapacity ) or nameof( MaterialConstraint.VisualStepValue );
        double? value = null;
        bool use = false;
        // A Use edit must carry a boolean and leaves value null. Any other field leaves use false
        // and parses NewValue with the invariant culture, e.g. "12.5" gives 12.5 regardless of
        // locale, while a null NewValue yields a null value.
        if ( fieldName == nameof( MaterialConstraint.Use ) )
        {
            use = (bool)fieldArg.NewValue;
        }
        else
        {
            value = fieldArg.NewValue == null ? null : Convert.ToDouble( fieldArg.NewValue, CultureInfo.InvariantCulture );
        }
        
		// Helpers and unit converters are built once and reused for every dimension updated below.
		var visualValuesHelper = new FormulaDataVisualValuesHelper( BusinessServices );
		var unitConverterComposition = await visualValuesHelper.GetUnitConverterComposition();
		var unitConverterNutrient = await visualValuesHelper.GetUnitConverterNutrient();
		var formulaDataHelper = new FormulaDataHelper( BusinessServices );
		var compositionAmountsHelper = new FormulaDataCalculateCompositionAmountsHelper( BusinessServices, visualValuesHelper );

		var updatedTypedIds = new List<NorrorelTypedId>();
		
		// The sync runs before CurrentDimensionId and the dimension data are read.
		await sharedState.SyncDataForOptimization();
		var currentDimensionId = sharedState.CurrentDimensionId;		
		var dimensionData = await sharedState.Dimensions.GetDimensionData( currentDimensionId );
		// Do currentDimension first
		var materialConstraint = UpdateMaterialConstraint( 
			typedId, materialtypedId, isConcentrate, fieldName, isMaterialInfoField, value, use,
			dimensionData, visualValuesHelper,
			unitConverterComposition, unitConverterNutrient, compositionAmountsHelper );

		// Cache invalidation is needed only when VisualMaximum changes on a constraint flagged
		// IsEnzymeOnInclusionRate.
		bool isEnzymeOnInclusionRate = materialConstraint.IsEnzymeOnInclusionRate && fieldName == nameof( MaterialConstraint.VisualMaximum );
		// A main formula is its own affected recipe; an included recipe affects each main recipe
		// that includes it, turned from plain ids into Recipe typed ids.
		if ( isMainFormula )
		{
			updatedTypedIds.Add( typedId );
		}
        else
        {
			updatedTypedIds = dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.GetValueForKey( typedId.Id )
				.Select( mainRecipeId => NorrorelTypedId.Create( BestmixDomainType.Recipe.Name, mainRecipeId ) )
				.ToList();
		}
		bool isEnzyme = materialConstraint.IsEnzyme;
		foreach ( var updatedTypedId in updatedTypedIds )
		{
			var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey( updatedTypedId );
            // Finds the nodes of this material under the parent formula in the main recipe's tree,
            // takes the material typed ids of their parents once each, and clears sensitivity on
            // those formulas.
            foreach ( var formulaData in materialTree.GetNodeIdsForMaterialInParent( materialtypedId, typedId).SelectMany( materialTree.GetMaterialTypedIdsForParents ).Distinct().Select( typedId => dimensionData.Formulas.GetValueForKey( typedId ) ) )
            {
                // This updated Amount the Formula, Amounts in the layout grid will be updated from the NeedsCalculation trigger
                formulaDataHelper.ClearSensitivity( formulaData );
            }
			if ( isEnzymeOnInclusionRate )
			{
				// Certain rare design use (specifcially middle layout of Ai™) have an enzyme concentrate material constraint with vmax, that directly influences the sum enzymes and thereby the total weight (not recommended by product team, but allowed)
				// If that material is removed completely from the recipe, all related IngredientAnalysisValuesCache becomes invalid and must be recalculated
				var ingredientCache = dimensionData.DimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId.GetValueForKey( updatedTypedId );
				if ( ingredientCache != null )
				{
					ingredientCache.IngredientAnalysisValuesCache = null;
				}
			}
        }
        // The current dimension is already updated at this point; the returns below only decide
        // whether other dimensions follow.
        if ( Entity.IsMultiDimension )
        {            
            // Also update any other dimension
            var idsByCurrentAndFuture = new RecipeMultiblendDimensionHelper( Entity ).GetSetOfCurrentAndFutureDimensionIds( sharedState.FirstDimensionId );
            // On differing use flags a failure is returned, but the current dimension keeps the
            // change already applied.
            if ( !RecipeMultiblendDataHelper.ValidateAllDimensionsHaveSameUseFlags( BusinessServices, idsByCurrentAndFuture ) )
            {
				return FunctionResponse.Fail( new TokenWithParameters( BestmixToken.ErrMsg_MultiblendOptimizeDimensionsHaveDifferentUseFlags ) );
			}
            var currentDimension = BusinessServices.ListObjectCache.Get<ListDimension>(currentDimensionId);
            // When the current dimension uses its own composition constraints, the edit stays
            // local to it.
            if ( currentDimension.UseDimensionCompositionConstraints )
            { 
                return FunctionResponse.Ok(new FormulaDataSetMaterialConstraintValueResult( updatedTypedIds, false, isEnzyme ));
            }  
            var dimensionsWithRecipeId = sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.GetValueForKey( typedId.Id );
            // A recipe found in at most one dimension has nothing to propagate.
            if ( dimensionsWithRecipeId == null || dimensionsWithRecipeId.Count <= 1 ) 
            { 
                return FunctionResponse.Ok(new FormulaDataSetMaterialConstraintValueResult( updatedTypedIds, false, isEnzyme ));
            }  
            foreach ( var dimensionId in dimensionsWithRecipeId.Where( id => id != currentDimensionId ) )
            { 
                dimensionData = await sharedState.Dimensions.GetDimensionData( dimensionId );
                // Dimensions whose formulas do not contain the parent formula are skipped.
                if ( dimensionData.Formulas.TryGetValue( typedId, out var formulaData ) )
                {
                    // Main-formula status is read per dimension, because the same recipe may be
                    // main in one dimension and included in another.
                    var isMainFormulaInDimension = formulaData.IsMainFormula;
                    // The returned constraint is ignored here; isEnzyme and updatedTypedIds in the
                    // result come only from the current dimension.
                    UpdateMaterialConstraint( 
						typedId, materialtypedId, isConcentrate, fieldName, isMaterialInfoField, value, use,
                        dimensionData, visualValuesHelper, 
                        unitConverterComposition, unitConverterNutrient, compositionAmountsHelper );  
					if ( isEnzymeOnInclusionRate )
					{
						var otherDimensionTypedIds = !isMainFormulaInDimension
							? dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.GetValueForKey( typedId.Id )
													.Select( mainRecipeId => NorrorelTypedId.Create( BestmixDomainType.Recipe.Name, mainRecipeId ) )
													.ToList()
							: [typedId];
						// Certain rare design use (specifcially middle layout of Ai™) have an enzyme concentrate material constraint with vmax, that directly influences the sum enzymes and thereby the total weight (not recommended by product team, but allowed
						foreach ( var updatedTypedId in otherDimensionTypedIds )
						{ 
							// If that material is removed completely from the recipe, all related IngredientAnalysisValuesCache becomes invalid and must be recalculated
							var ingredientCache = dimensionData.DimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId.GetValueForKey( updatedTypedId );
							if ( ingredientCache != null )
							{
								ingredientCache.IngredientAnalysisValuesCache = null;
							}
						}
					}
                }
            }
        }
        // The result carries the affected main recipe ids and the enzyme flag from the current
        // dimension.
        return FunctionResponse.Ok(new FormulaDataSetMaterialConstraintValueResult( updatedTypedIds, false, isEnzyme ));
	}
        
	/// <summary>
	/// Applies the change to one dimension's copy of the parent formula and returns the constraint,
	/// so the caller can read its enzyme flags.
	/// </summary>
	private static MaterialConstraint UpdateMaterialConstraint( NorrorelTypedId parentFormulaTypedId, NorrorelTypedId materialTypedId, bool isConcentrate, string fieldName, bool isMaterialInfoField, double? value, bool use, 
        RecipeMultiblendDimensionData dimensionData, FormulaDataVisualValuesHelper visualValuesHelper, 
        UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient, FormulaDataCalculateCompositionAmountsHelper compositionAmountsHelper )
    {
		var parentFormulaData = dimensionData.Formulas.GetValueForKey(parentFormulaTypedId);
		// Constraints are keyed by material and concentrate flag, so a material used both as
		// concentrate and not has two separate constraints.
		var materialConstraint = parentFormulaData.MaterialConstraints.Find( materialTypedId, isConcentrate ); 
		if ( materialConstraint == null )
		{
			// A missing constraint is created as an AmountRecipe constraint with Use on, and added
			// before the update so the helper edits the stored instance.
			materialConstraint = new MaterialConstraint( materialTypedId, isConcentrate ) {
				ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name,
				Use = true
			};
			parentFormulaData.MaterialConstraints.Add( materialConstraint );
		}
		MaterialInfo materialInfo = null;
        if ( isMaterialInfoField )
        {
             materialInfo = parentFormulaData.MaterialInfos.Find( materialTypedId, isConcentrate );
        }
		// materialInfo stays null unless a visual production minimum, capacity or step value is
		// being set.
		RecipeMultiblendMaterialsHelper.UpdateLocalMaterialConstraint( 
            fieldName, value, use, 
            materialConstraint, materialConstraint, materialInfo, materialTypedId, 
            parentFormulaData, isConcentrate, 
            visualValuesHelper, unitConverterComposition, unitConverterNutrient, compositionAmountsHelper );
		// Returned after the update, so its flags reflect the new state.
		return materialConstraint;
    }
}
