/*
 * Tests whether a formula's foreign key lies inside or outside the filter's id list. The key can
 * be a folder, recipe folder, site, animal type, customer or the used compendium rules. The public
 * Evaluate picks the key from the filter's property name and the formula's runtime type, recipe or
 * product, and passes that single id to the private Evaluate overload. Compendium rules are a list
 * on products and go through CompendiumRuleIdsInProductMaster instead. Combinations the switch
 * does not cover throw ArgumentOutOfRangeException.
 */
namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Domain.Dtos.QueryDefinitions.Shared;
using Domain.Dtos.QueryDefinitions.Shared.Enums;
using Domain.DomainObjects;
using Domain.DomainObjects.Formulas;

public static class ForeignKeyFilterEvaluator
{
  public static Boolean Evaluate(Formula formula, ForeignKeyFilter filter)
  {
    Boolean recipeIsIncluded;
    // The "RecipeFolder", Customer and CompendiumRule cases carry when guards, so, for example, a
    // Customer filter on a Product matches no case and reaches the default throw.
    switch (filter.PropertyName)
    {
      case nameof(DomainObjectWithCodeDescFolder.Folder):
        switch (formula)
        {
          case Recipe recipe:
            recipeIsIncluded = Evaluate(filter, recipe.FolderId);
            break;
          case Product product:
            recipeIsIncluded = Evaluate(filter, product.FolderId);
            break;
          default:
            throw new ArgumentOutOfRangeException(nameof(formula));
        }
        break;
      // For a product this reads the folder of its recipe, not the product's own folder; a recipe
      // uses its own folder, so Folder and RecipeFolder agree for recipes.
      case "RecipeFolder"
          when formula is Product product:
        recipeIsIncluded = Evaluate(filter, product.Recipe.FolderId);
        break;
      case "RecipeFolder"
          when formula is Recipe recipe2:
        recipeIsIncluded = Evaluate(filter, recipe2.FolderId);
        break;
      case nameof(Formula.Site):
        switch (formula)
        {
          case Recipe recipe:
            recipeIsIncluded = Evaluate(filter, recipe.SiteId);
            break;
          case Product product:
            recipeIsIncluded = Evaluate(filter, product.SiteId);
            break;
          default:
            throw new ArgumentOutOfRangeException(nameof(formula));
        }
        break;
      case nameof(Formula.AnimalType):
        switch (formula)
        {
          case Recipe recipe:
            recipeIsIncluded = Evaluate(filter, recipe.AnimalTypeId);
            break;
          case Product product:
            recipeIsIncluded = Evaluate(filter, product.AnimalTypeId);
            break;
          default:
            throw new ArgumentOutOfRangeException(nameof(formula));
        }
        break;
      case nameof(Formula.Customer) when formula is Recipe recipe:
        recipeIsIncluded = Evaluate(filter, recipe.CustomerId);
        break;
      case nameof(QueryProperty.CompendiumRule) when formula is Product product:
        recipeIsIncluded = CompendiumRuleIdsInProductMaster(filter, product.UsedCompendiumRuleIds);
        break;
      default:
        throw new ArgumentOutOfRangeException(nameof(formula));
    }

    return recipeIsIncluded;
  }

  /// <summary>
  /// IsIn matches when the id appears in the filter's Value list and IsNotIn when it does not; e.g.
  /// Value {4, 7} with id 7 gives true for IsIn and false for IsNotIn.
  /// </summary>
  private static Boolean Evaluate(ForeignKeyFilter filter, Int32 entityValue)
  {
    Boolean foreignKey = filter.OperatorName switch
    {
      "IsIn" => filter.Value.Contains(entityValue),
      "IsNotIn" => !filter.Value.Contains(entityValue),
      _ => throw new ArgumentOutOfRangeException()
    };
    return foreignKey;
  }

  /// <summary>
  /// Returns a Boolean describing if the CompendiumRuleIds are in the List with CompendiumRulesId in the Product.
  /// This Function is only applicable for the Product
  /// </summary>
  private static Boolean CompendiumRuleIdsInProductMaster(ForeignKeyFilter filter, List<Int32> compendiumRuleIds)
  {
    // The guard's message states that the product's used rule ids must be filled before this
    // filter is evaluated.
    Ensure.NotNull(compendiumRuleIds, $"{nameof(Product)}.UsedCompendiumRuleIds must be initialized before evaluation of the filter!");

    // Every operator other than IsIn is treated as "not in": the product passes only when none of
    // the filter ids is among its used rules.
    if (filter.OperatorName != ForeignKeyFilterOperator.IsIn.Name)
      return filter.Value.All(id => !compendiumRuleIds.Contains(id));

    // IsIn needs just one shared id; e.g. filter {3, 5} against used rules {5, 8} gives true,
    // while an empty filter list gives false here but true in the branch above.
    return filter.Value.Any(compendiumRuleIds.Contains);
  }
}
