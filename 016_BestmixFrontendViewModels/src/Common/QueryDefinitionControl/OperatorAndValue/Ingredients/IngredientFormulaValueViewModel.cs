/*
 * Carries a formula filter value in one of three forms, marked by EntitiesSelectedQueryType: All,
 * EntityIds or SubQuery. The factory methods fill in only the fields that belong to each form and
 * set a DisplayText, which ToString returns. For an id list, the text is a prompt when the list is
 * empty, the item's name when there is one id, and a count otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;

public class IngredientFormulaValueViewModel
{
  /// <summary>
  /// Not set by CreateSubquery, so it is null for subquery values.
  /// </summary>
  public List<int> FormulaIds { get; private set; }
  public string DisplayText { get; private set; }

  public bool AllSelected => EntitiesSelectedQueryType == EntitiesSelectedQueryType.All;

  public EntitiesSelectedQueryType EntitiesSelectedQueryType { get; private set; }

  public int? QueryDefinitionId { get; private set; }

  public IngredientFormulaValueViewModel()
  {
  }

  /// <summary>
  /// The ids picked at that moment are kept next to the All marker.
  /// </summary>
  public static IngredientFormulaValueViewModel CreateAllSelected(List<int> formulaIds)
  {
    return new()
    {
      FormulaIds = formulaIds,
      EntitiesSelectedQueryType = EntitiesSelectedQueryType.All,
      DisplayText = BestmixToken.UILabel_AllSelected
    };
  }

  public static IngredientFormulaValueViewModel CreateSomeSelected(List<int> formulaIds, IListObjectCache listObjectCache, QueryProperty formulaDomainType)
  {
    var vm = new IngredientFormulaValueViewModel()
    {
      FormulaIds = formulaIds,
      EntitiesSelectedQueryType = EntitiesSelectedQueryType.EntityIds
    };

    if (formulaIds.IsNullOrEmpty())
    {
      // ActiveProduct uses the product master token, so the prompt names product masters; other
      // properties use their own token, lowercased into the label.
      var translateToken = formulaDomainType == QueryProperty.ActiveProduct
        ? BestmixDomainType.ProductMaster.TranslateToken
        : formulaDomainType.TranslateToken;

      vm.DisplayText = BestmixToken.UILabel_EntitySelection.WithParamsToLower(translateToken).TokenTranslatedValue;
    }
    else if (formulaIds.Count == 1)
    {
      vm.DisplayText = GetDisplayTextForSingleFormula(listObjectCache, formulaDomainType, formulaIds);
    }
    else
    {
      // Reached only with two or more ids; for example, three ids give the count label with 3.
      vm.DisplayText = BestmixToken.UILabel_NumberOfItemsSelected.WithParams(formulaIds?.Count ?? 0).TokenTranslatedValue;
    }

    return vm;
  }

  public override string ToString()
  {
    return DisplayText;
  }

  private static string GetDisplayTextForSingleFormula(IListObjectCache listObjectCache, QueryProperty formulaDomainType, List<int> ids)
  {
    // Reached only with exactly one id; when the cache lookup returns null, the count text is
    // shown instead.
    int id = ids.Single();
    var list = GetListFormulaBasedOnDomainType(listObjectCache, formulaDomainType, id);

    // A single id that is not in the cache falls back to the count label with 1.
    return list?.DisplayValue ?? BestmixToken.UILabel_NumberOfItemsSelected.WithParams(ids.Count).TokenTranslatedValue;
  }

  /// <summary>
  /// Recipes and rations are looked up by id, while product masters are searched in the full cached
  /// list. SingleOrDefault throws if two entries share an id, and any other property throws
  /// ArgumentException.
  /// </summary>
  private static IListObject? GetListFormulaBasedOnDomainType(IListObjectCache listObjectCache, QueryProperty formulaDomainType, int formulaId)
  {
    if (formulaDomainType == QueryProperty.Recipe)
      return listObjectCache.Get<Domain.ListObjects.Formulas.ListRecipe>(formulaId);
    if (formulaDomainType == QueryProperty.ActiveProduct)
      return listObjectCache.Get<Domain.ListObjects.ListProductMaster>().SingleOrDefault(p => p.Id == formulaId);
    if (formulaDomainType == QueryProperty.Ration)
      return listObjectCache.Get<Domain.ListObjects.Formulas.ListRation>(formulaId);

    throw new ArgumentException();
  }

  /// <summary>
  /// The text is always the select-query-definition label, never the name of the chosen definition;
  /// calling with no id gives a subquery that Validate treats as missing.
  /// </summary>
  internal static IngredientFormulaValueViewModel CreateSubquery(int? queryDefinitionId = null)
  {
    return new()
    {
      QueryDefinitionId = queryDefinitionId,
      EntitiesSelectedQueryType = EntitiesSelectedQueryType.SubQuery,
      DisplayText = BestmixToken.Select_QueryDefinition
    };
  }
}
