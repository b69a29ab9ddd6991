/*
 * Fills the minimum and maximum limits on a recipe multiblend's ingredient constraints from
 * ingredient price list values. Execute first checks the client context, the shared state and the
 * required price and stock lists. It then optionally creates stock constraints and picks which
 * constraint collections to fill, based on the project template and the entity flags. Each chosen
 * path calls ApplyMinMaxForMaterialConstraints with a price list id and a constraint set. That
 * method groups ingredient constraints by site and overwrites their limits from a site overlay or
 * the global price list.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction( "RecipeMultiblendLoadConstraints" )]
public class RecipeMultiblendLoadConstraints : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
  /// <summary>
  /// Executes the shared function which loads all constraints related to the recipe multiblend
  /// </summary>
  public override async Task<FunctionResponse> Execute( FunctionArgument args )
  {
    Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
    Ensure.NotNull( args.PassThroughObject, "SharedFunction RecipeMultiblendLoadConstraints requires RecipeMultiblendSharedState" );

    // The cast throws if the pass-through object is any other type, so callers must pass the
    // shared state itself.
    var sharedState = ( RecipeMultiblendSharedState )args.PassThroughObject;

    // A null flag counts as false below, so stock constraints are only created when the caller
    // passes true.
    bool? shouldInitializeStock = args.Bool;

    if(Entity.IngredientPricelistId == null)
      return FunctionResponse.Fail( BestmixToken.UiLabel_YouCannotLoadConstraintsBecauseNoPriceListIsSelected );

    // The stock and stock price list check applies only to single-dimension entities;
    // multi-dimension entities pass without it.
    if( Entity.CalculateWithStock && !Entity.IsMultiDimension )
    {
      if ( Entity.StocklistId == null || Entity.StockPricelistId == null )
        return FunctionResponse.Fail( BestmixToken.UiLabel_YouCannotLoadConstraintsBecauseSomeRequiredListsAreMissingInUsedDimension );
    }

    var formulaDataVisualValuesHelper = new FormulaDataVisualValuesHelper( BusinessServices );

    //Retrieve common unit converter
    var converter = await formulaDataVisualValuesHelper.GetUnitConverterConsumption();
    
    RecipeMultiblendMaterialsHelper? materialsHelper = null;

    // Each mode needs both the template flag and the entity flag, and a null template flag counts
    // as false.
    bool useStock = sharedState.ProjectTemplate.ApplyStock.GetValueOrDefault() && Entity.CalculateWithStock;
    bool useContractStock = sharedState.ProjectTemplate.ApplyContractStock.GetValueOrDefault() && Entity.CalculateWithContractStock;

    // Stock constraints are created before any limits are loaded, so the stock loaders below find
    // them already in the entity.
    if ( shouldInitializeStock.GetValueOrDefault() &&
         ( useStock || useContractStock ) )
    {
      materialsHelper ??= new RecipeMultiblendMaterialsHelper( BusinessServices, sharedState, Entity );
      var dimensionHelper = new RecipeMultiblendDimensionHelper( Entity );

      if ( useStock )
        await materialsHelper.EnsureMaterialStockConstraints( 0, dimensionHelper );

      if ( useContractStock )
        await materialsHelper.EnsureMaterialContractStockConstraints( 0, dimensionHelper );
    }

    // With ApplyStock true, CalculateWithStock false and ApplyContractStock null, both use flags
    // are false while the template still allows stock. So the consumption constraints are filled.
    // With neither template flag set, only the market constraints are filled.
    if( useStock || useContractStock )
    {
      // Whenever a stock mode is active, market constraints are refreshed too, in addition to the
      // stock sets.
      LoadConstraintsForMarket( sharedState.GlobalFormulaRelatedData, converter );

      if ( useStock )
        LoadConstraintsForStock(sharedState.GlobalFormulaRelatedData, converter );

      if ( useContractStock )
        LoadConstraintsForContractStock(sharedState.GlobalFormulaRelatedData, converter );
    }
    else if( sharedState.ProjectTemplate.ApplyStock.GetValueOrDefault() || 
             sharedState.ProjectTemplate.ApplyContractStock.GetValueOrDefault() )
      LoadConstraintsForConsumption(sharedState.GlobalFormulaRelatedData, converter );
    else
      LoadConstraintsForMarket( sharedState.GlobalFormulaRelatedData, converter );


    return FunctionResponse.Ok();
  }

  private void LoadConstraintsForMarket( RecipeMultiblendFormulaRelatedData formulaRelatedData, UnitConverterConsumption converter )
  {
    // Execute already returned Fail when this id is null, so the default 0 is not reached through
    // Execute.
    ApplyMinMaxForMaterialConstraints(formulaRelatedData, converter, Entity.IngredientPricelistId.GetValueOrDefault(),
      Entity.MaterialMarketConstraints );
  }

  private void LoadConstraintsForStock( RecipeMultiblendFormulaRelatedData formulaRelatedData, UnitConverterConsumption converter )
  {
    // A null stock price list id becomes 0 and is looked up as such.
    ApplyMinMaxForMaterialConstraints(formulaRelatedData, converter, Entity.StockPricelistId.GetValueOrDefault(),
      Entity.MaterialStockConstraints.Where(x =>
        x.DomainSubTypeName == BestmixStockSubType.Stock.Name ) );
  }

  private void LoadConstraintsForContractStock( RecipeMultiblendFormulaRelatedData formulaRelatedData, UnitConverterConsumption converter )
  {
    // Only stock constraints whose subtype name matches the Contract subtype are updated here.
    ApplyMinMaxForMaterialConstraints(formulaRelatedData, converter, Entity.ContractStockPricelistId.GetValueOrDefault(),
      Entity.MaterialStockConstraints.Where(x => x.DomainSubTypeName == BestmixStockSubType.Contract.Name ) );
  }

  private void LoadConstraintsForConsumption( RecipeMultiblendFormulaRelatedData formulaRelatedData, UnitConverterConsumption converter )
  {
    ApplyMinMaxForMaterialConstraints(formulaRelatedData, converter, Entity.IngredientPricelistId.GetValueOrDefault(),
      Entity.MaterialConstraints );
  }

  private static void ApplyMinMaxForMaterialConstraints<TMaterialConstraint>( RecipeMultiblendFormulaRelatedData formulaRelatedData,
    UnitConverterConsumption converter, int ingredientPricelistId, IEnumerable<TMaterialConstraint> materialConstraints ) 
    where TMaterialConstraint : class, IHasMaterialTypeName, IHasSite, IHasMinMaxLowerUpperLimit, IHasVisualMinMax
  {
    // The filtered list is materialised because it is enumerated once per distinct site.
    List<TMaterialConstraint> ingredientMaterialConstraints
      = materialConstraints.Where(x => x.MaterialTypeName == BestmixDomainType.Ingredient.Name ).ToList();

    // For example, constraints with SiteId 3, 3 and -1 give two passes. Site 3 reads the overlay
    // for site 3 and this price list, and -1 reads the global price list. A missing overlay or
    // list yields null, and that site is skipped. ToDictionary throws if a list has two values for
    // one ingredient.
    foreach ( var siteId in ingredientMaterialConstraints.Select(x => x.SiteId).Distinct() )
    {
      Dictionary<int, IngredientPriceValue>? priceValues;
      if( siteId != -1 )
      {
        priceValues
          = formulaRelatedData.IngredientPricelistSiteOverlayBySiteId.GetValueForKey(siteId)
              ?.GetValueForKey(ingredientPricelistId)
              ?.IngredientPriceValues.ToDictionary(x => x.IngredientId);
      }
      else
      {
        priceValues
          = formulaRelatedData.IngredientPricelistById.GetValueForKey(ingredientPricelistId)
              ?.IngredientPriceValues.ToDictionary(x => x.IngredientId);
      }

      ApplyMinMaxForMaterialConstraints(priceValues, ingredientMaterialConstraints, converter, siteId );
    }
  }
    
  /// <summary>
  /// Leaves the constraints untouched unless at least one price value has HasMinMax. Otherwise,
  /// each constraint of the given site is cleared first, so one without a matching price value ends
  /// up with all four limits null.
  /// </summary>
  private static void ApplyMinMaxForMaterialConstraints< TMaterialConstraint >( 
    IReadOnlyDictionary<int, IngredientPriceValue>? priceValues, 
    IEnumerable<TMaterialConstraint> ingredientMaterialConstraints,
    UnitConverterConsumption converter, int siteId )
    where TMaterialConstraint : class, IHasMaterialTypeName, IHasSite, IHasMinMaxLowerUpperLimit, IHasVisualMinMax
  {
    if(priceValues is null)
      return;

    if( !priceValues.Any( x => x.Value.HasMinMax) )
      return;

    foreach(var materialConstraint in ingredientMaterialConstraints.Where(x => x.SiteId == siteId) )
    {
      materialConstraint.Minimum = null;
      materialConstraint.Maximum = null;
      materialConstraint.VisualMinimum = null;
      materialConstraint.VisualMaximum = null;

      // The constraint's Id is looked up against the ingredient ids used as keys.
      if( priceValues.TryGetValue(materialConstraint.Id, out var priceValue ) )
      {
        materialConstraint.Minimum = priceValue.Minimum;
        materialConstraint.Maximum = priceValue.Maximum;

        // Visual limits are the base-unit limits converted to the current unit system.
        materialConstraint.VisualMinimum = converter.ConvertValueFromBaseToUnitSystem(materialConstraint.Minimum);
        materialConstraint.VisualMaximum = converter.ConvertValueFromBaseToUnitSystem(materialConstraint.Maximum);
      }
    }
  }
}
