/*
 * Flattens a formula's composition tree into one list of ingredient shares, plus per-ingredient
 * and per-site declaration amounts. The public entry points build or accept a
 * ConsolidatedCompositionCalculationData (known sub-formulas and product sources to split) and
 * hand it to CalculateConsolidatedComposition. That method builds the tree with
 * CompositionTreeHelper, can check that absolute weights exist, then sums leaf ingredient weights
 * scaled to the main formula. A leaf's weight there is the weight of its ancestor directly under
 * the root times its share in each parent along the path. As a side effect the calculation writes
 * IngredientDeclarationInfo onto the formula passed in, while a separate check reports blocked or
 * unreadable sub-recipes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Norrorel.Framework;
using Norrorel.Framework.Extensions;
namespace Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;

public static class ConsolidatedCompositionHelper {

  // Calculates the ConsolidatedComposition for a recipe or ration, but also sets the declarationInfo for all included recipes (so you only have to calculate the consolidated composition for this recipe/ration)
  public static void CalculateConsolidatedCompositionForRecipeOrRation(Formula formula) {
    Ensure.That(formula is Recipe || formula is Ration, "");

    // With no loaded sub-formulas the tree is built from an empty sub-formula map, and only the
    // formula itself gets a consolidated composition and declaration info.
    if (formula.IncludedSubFormulas == null) {
      var newConsolidatedCompositionCalculationData = new ConsolidatedCompositionCalculationData {
        SubFormulas = new Dictionary<NorrorelTypedId, Formula>(),
        ProductSourcesForIngredientsToSplit = new Dictionary<int, List<IngredientProductSourceValue>>()
      };
      formula.ConsolidatedComposition = CalculateConsolidatedComposition(formula, newConsolidatedCompositionCalculationData);

      return;
    }


    // Sub-formulas are keyed by typed id so tree building can look them up; ToDictionary throws if
    // two share the same typed id.
    var consolidatedCompositionCalculationData = new ConsolidatedCompositionCalculationData {
      SubFormulas = formula.IncludedSubFormulas.ToDictionary<Formula, NorrorelTypedId>(x => x.GetTypedId()),
      ProductSourcesForIngredientsToSplit = new Dictionary<int, List<IngredientProductSourceValue>>()
    };


    formula.ConsolidatedComposition = CalculateConsolidatedComposition(formula, consolidatedCompositionCalculationData);
    // Each included sub-formula is recalculated with the same shared data, which also sets its own
    // IngredientDeclarationInfo because CalculateConsolidatedComposition writes it on whatever
    // formula it receives.
    foreach (var includedSubFormula in formula.IncludedSubFormulas) {
      var recipeBase = (Formula)includedSubFormula;
      recipeBase.ConsolidatedComposition = CalculateConsolidatedComposition(recipeBase, consolidatedCompositionCalculationData);
    }
  }

  // Calculates the ConsolidatedComposition for a recipe or ration
  public static void CalculateConsolidatedCompositionForRecipeOrRation(Formula formula, ConsolidatedCompositionCalculationData consolidatedCompositionCalculationData, bool validateIngoingWeights = true) {
    Ensure.That(formula is Recipe || formula is Ration, "");

    // Passing false for validateIngoingWeights skips the check that every node with a positive
    // AmountOnBase has an AmountAbsolute.
    formula.ConsolidatedComposition = CalculateConsolidatedComposition(formula, consolidatedCompositionCalculationData, validateIngoingWeights);
  }

  public static void CalculateConsolidatedCompositionForProduct(Product product,
    ConsolidatedCompositionCalculationData consolidatedCompositionCalculationData) {

    // The caller-supplied data may carry product sources for ingredients to split, unlike the
    // method below.
    product.ConsolidatedComposition = CalculateConsolidatedComposition(product, consolidatedCompositionCalculationData);
  }


  public static void CalculateConsolidatedCompositionForProductWithoutSplitSource(Product product) {
    // The split-source map is empty here, and a null IncludedSubFormulas gives an empty
    // sub-formula map instead of failing.
    var consolidatedCompositionCalculationData = new ConsolidatedCompositionCalculationData {
      SubFormulas = product.IncludedSubFormulas?.ToDictionary<Formula, NorrorelTypedId>(x => x.GetTypedId()) ?? new(),
      ProductSourcesForIngredientsToSplit = new()
    };

    product.ConsolidatedComposition = CalculateConsolidatedComposition(product, consolidatedCompositionCalculationData);
  }

  // Before calling this task, the Composition Tree of the Formula must be expanded to atleast 1 sublevel (this is always the case when an update is saved)
  // Returns a boolean indicating if the tree contains a recipe that is blocked
  public static async Task<bool> IsConsolidatedCompositionBlocked(Formula formula, ISecurityManager permissions) {
    // ConsolidatedComposition must already be calculated, as it is dereferenced here; a user
    // holding the ignore-blocked permission skips only this check, not the read checks below.
    if (!permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false) && formula.ConsolidatedComposition.ContainsBlockedSubRecipes)
      return true;

    // Only direct composition entries that are recipe bases are checked for read permission;
    // deeper levels count only through the blocked flag above, and entries with Id -1 are skipped.
    foreach (var compositionValue in formula.Composition.Where(x => x.IsRecipeBase)) {
      if (compositionValue.Id == -1) {
        continue;
      }
      // Material must implement IListObject, otherwise the cast throws InvalidCastException.
      if(!await permissions.HasEntityPermission((IListObject)compositionValue.Material, EntityPermission.Read))
        return true;
    }
    return false;
  }





  private static ConsolidatedComposition CalculateConsolidatedComposition(Formula formula, 
    ConsolidatedCompositionCalculationData consolidatedCompositionCalculationData, 
    bool validateIngoingWeights = true) {

    var rootNode = CompositionTreeHelper.BuildTree(formula, consolidatedCompositionCalculationData, true, true);
    // Validation runs before the sums so a missing absolute weight throws with the material id
    // instead of quietly dropping out of the totals.
    if (validateIngoingWeights)
      ValidateIngoingWeights(rootNode, formula.IsPercentual);

    var values = CalculateConsolidatedCompositionValues(rootNode, formula.IsPercentual);
    // Declaration info goes onto the formula directly, while the returned composition must be
    // assigned by the caller.
    formula.IngredientDeclarationInfo = GetDeclarationInfo(rootNode, formula.IsPercentual);

    var containsBlockedSubRecipes = ContainsBlockedSubRecipes(rootNode);
    return new ConsolidatedComposition {
      ContainsBlockedSubRecipes = containsBlockedSubRecipes,
      Values = new ConsolidatedCompositionValueCollection(values)
    };


  }

  /// <summary>
  /// Builds a composition with no values and no blocked flag, without building any tree.
  /// </summary>
  public static ConsolidatedComposition CreateEmptyConsolidatedComposition() {
    return new ConsolidatedComposition {
      ContainsBlockedSubRecipes = false,
      Values = new ConsolidatedCompositionValueCollection()
    };
  }

  private static bool ContainsBlockedSubRecipes(CompositionTreeNode rootNode) {
    // A blocked formula at any depth below the root marks the whole composition.
    return rootNode.GetAllDescendantNodes().Any(x => x.MaterialIsABlockedFormula);
  }

  private static void ValidateIngoingWeights(CompositionTreeNode rootNode, bool formulaIsPercentual) {
    if (formulaIsPercentual) { // percentual formulas will never have weights calculated
      return;
    }

    // Nodes whose AmountOnBase is zero or null are not checked, since the lifted comparison with 0
    // is false for null.
    foreach (var compositionValue in rootNode.GetAllDescendantNodes().Where(x => x.CompositionValue.AmountOnBase > 0).Select(x => x.CompositionValue)) {
      if (!compositionValue.AmountAbsolute.HasValue) {
        throw new Exception($"Cannot calculate the consolidated composition for '{rootNode.MaterialTypedId}'." +
          $"The ingoing weight (AmountAbsolute) was not calculated for material '{compositionValue.IngredientId}'.");
      }
    }
  }

  private static List<ConsolidatedCompositionValue> CalculateConsolidatedCompositionValues(CompositionTreeNode rootNode, bool formulaIsPercentual) {
    // Grouping on both ingredient and concentrate flag means the same ingredient inside and
    // outside a concentrate yields two separate values.
    var consolidatedCompositionValues = rootNode.GetLeafNodes()
      .Where(x => x.MaterialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
      .GroupBy(x => (x.CompositionValue.MaterialTypedId, x.IsPartOfConcentrate))
      .Select(x => {
        if (x.Key.MaterialTypedId.DomainTypeName != BestmixDomainType.Ingredient.Name) {
          throw new Exception("Because we are consolidating only ingredients are expected in the result");
        }
        var ingredientId = x.Key.MaterialTypedId.Id;

        // Sum over nullable weights skips nulls, so a group whose weights are all null totals 0.
        var ingoingWeight = x.Sum(y => GetIngoingWeightInMainFormula(y, formulaIsPercentual));

        // The filter repeats the group key, so this takes VisualAmountAbsoluteDMMain from the
        // first leaf of the group and ignores the others.
        var visualAmountAbsoluteDMMain = x.Where(y => y.CompositionValue.MaterialTypedId.Id == ingredientId && y.IsPartOfConcentrate == x.Key.IsPartOfConcentrate)
          .Select(y => y.CompositionValue.VisualAmountAbsoluteDMMain).FirstOrDefault();


        return new ConsolidatedCompositionValue {
          IngredientId = ingredientId,
          IsConsolidatedConcentrate = x.Key.IsPartOfConcentrate,
          IngoingWeight = ingoingWeight,
          VisualAmountAbsoluteDMMain = visualAmountAbsoluteDMMain
        };
      })
      .ToList();

    CalculateConsolidatedPercentages(consolidatedCompositionValues);

    return consolidatedCompositionValues;
  }

  private static Dictionary<int, IngredientDeclarationInfo> GetDeclarationInfo(CompositionTreeNode rootNode, bool formulaIsPercentual) {
    var leafNodes = rootNode.GetLeafNodes().Where(x => x.MaterialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name).ToList();

    var ingredientDeclarationInfo = new Dictionary<int, IngredientDeclarationInfo>();
    foreach (var leafNode in leafNodes) {
      var declarationInfoValue = ingredientDeclarationInfo.GetOrAddValueForKey(leafNode.MaterialTypedId.Id, () => new IngredientDeclarationInfo());

      var ingoingWeight = GetIngoingWeightInMainFormula(leafNode, formulaIsPercentual);

      // An ingredient reached through several sub-recipes accumulates the weight of every path,
      // both in the total and in the entry for the leaf's SiteId.
      declarationInfoValue.IngredientAmountTotal += ingoingWeight;
      ingredientDeclarationInfo[leafNode.MaterialTypedId.Id] = declarationInfoValue;

      var siteInfo = declarationInfoValue.IngredientInfoBySiteId.GetOrAddValueForKey(leafNode.SiteId,
        () => new IngredientDeclarationInfo.InfoPerSite());
      siteInfo.IngredientAmountOnSite += ingoingWeight;
      declarationInfoValue.IngredientInfoBySiteId[leafNode.SiteId] = siteInfo;
    }

    return ingredientDeclarationInfo;
  }

  private static double? GetIngoingWeightInMainFormula(CompositionTreeNode treeNode, bool formulaIsPercentual) {
    var percentageInTopLevelNode = GetPercentageInTopLevelNode(treeNode, formulaIsPercentual);
    var ingoingWeightTopLevelCompositionValue = GetIngoingWeightOfTopLevelCompositionValue(treeNode, formulaIsPercentual);

    if (ingoingWeightTopLevelCompositionValue == null || percentageInTopLevelNode == null) {
      return null;
    }
    // Example: a sub-recipe directly under the root weighs 200 and a leaf makes up 0.3 of it,
    // giving 200 × 0.3 = 60 in the main formula.
    return ingoingWeightTopLevelCompositionValue * percentageInTopLevelNode;
  }

  // The percentage of the amount in the TreeNode (ingredient) in the main formula
  private static double? GetPercentageInTopLevelNode(CompositionTreeNode treeNode, bool formulaIsPercentual) {
    // A node directly under the root is its own top-level value, so its share is 1.
    if (treeNode.Parent.IsRootNode) {
      return 1;
    }
    var percentageInParentNode = GetPercentageInParentNode(treeNode, formulaIsPercentual);
    // Shares multiply up the path: 0.5 of a parent that is itself 0.4 of its parent gives 0.2.
    var percentageInTopLevelParentNode = GetPercentageInTopLevelNode(treeNode.Parent, formulaIsPercentual);

    if (percentageInParentNode == null || percentageInTopLevelParentNode == null) {
      return null;
    }
    return percentageInParentNode * percentageInTopLevelParentNode;
  }

  private static double? GetIngoingWeightOfTopLevelCompositionValue(CompositionTreeNode treeNode, bool formulaIsPercentual) {
    // Climbs until it reaches the ancestor directly under the root and returns that ancestor's
    // weight.
    if (treeNode.Parent.IsRootNode) {
      return GetIngoingWeight(treeNode.CompositionValue, formulaIsPercentual);
    }

    return GetIngoingWeightOfTopLevelCompositionValue(treeNode.Parent, formulaIsPercentual);
  }

  // The percentage of the  amount in the treeNode in the parent node
  // sum(treeNodes in this level from this tree).IngoingWeight = 100 percent of the parent node
  // With the ingoingweight of this treenode you can calculate the percentage 
  private static double? GetPercentageInParentNode(CompositionTreeNode treeNode, bool formulaIsPercentual) {
    if (treeNode.Parent.IsRootNode) {
      // Direct children of the root have no parent share; both callers stop one level earlier.
      throw new ArgumentException();
    }

    var treeNodeIngoingWeight = GetIngoingWeight(treeNode.CompositionValue, formulaIsPercentual);

    // Returning early keeps a zero-weight node at 0 even if its siblings sum to zero.
    if (treeNodeIngoingWeight == 0) {
      return 0;
    }

    // Siblings with a null weight are left out of the sum; example: siblings 30, 50 and 20 give
    // this node of 30 a share of 30 / 100 = 0.3.
    var ingoingWeightSum = treeNode.Parent.Children.Sum(x => GetIngoingWeight(x.CompositionValue, formulaIsPercentual));

    if (treeNodeIngoingWeight == null || ingoingWeightSum == null)
      return null;

    return treeNodeIngoingWeight / ingoingWeightSum;
  }

  // In a percentual formula the value is stored in AmountOnBase and in an absolute formula in AmountAbsolute.
  private static double? GetIngoingWeight(CompositionValue compositionValue, bool formulaIsPercentual) {
    if (formulaIsPercentual) {
      return compositionValue.AmountOnBase;
    }

    return compositionValue.AmountAbsolute;
  }

  private static void CalculateConsolidatedPercentages(List<ConsolidatedCompositionValue> values) {
    // Percentages are stored as fractions of this total, not 0–100: weights 60 and 40 give 0.6 and
    // 0.4.
    var totalOfAllBaseMaterials = values.Sum(x => x.IngoingWeight);

    foreach (var consolidatedCompositionValue in values) {
      // Within 0.000001 of zero the total is treated as zero to avoid dividing by it, and every
      // value gets 0.
      if (!totalOfAllBaseMaterials.EqualsWithinTolerance(0.0, 0.000001)) {
        consolidatedCompositionValue.Percentage = consolidatedCompositionValue.IngoingWeight / totalOfAllBaseMaterials;
      }
      else {
        // Just set the value to 0 (this is probably an emty formula)
        consolidatedCompositionValue.Percentage = 0;
      }
    }
  }
}
