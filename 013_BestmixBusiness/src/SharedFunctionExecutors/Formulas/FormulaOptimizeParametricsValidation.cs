/*
 * Checks whether optimization parametrics may be used on the formula and returns a failing
 * response with the first rule it breaks, or Ok if none apply. The checks run in a fixed order:
 * fixed or manual included sub-recipes mixed with free ones, then the rules on the parent formula
 * when one is given, then product-only materials, then enzymes. Arguments come as JSON in a
 * FormulaOptimizeParametricsValidationArg, while the formula itself is the executor's Entity. The
 * fixed-with-free test is delegated to another shared function on the same entity. Every failure
 * carries the same optimization-parametrics caption token with its own message token.
 */
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaOptimizeParametricsValidation))]
public class FormulaOptimizeParametricsValidation : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var myArgs = args.Json.FromJson<FormulaOptimizeParametricsValidationArg>()!;
        var parentFormulaTypedId = myArgs.ParentFormulaTypedId;
        var isProduct = myArgs.IsProduct;
        var isProductOnlyMaterial = myArgs.IsProductOnlyMaterial;
        // Only non-phytase enzymes count here: a null EnzymeTypeName gives false, the Phytase name
        // gives false, and any other name gives true and fails at the last step.
        var isEnzyme = myArgs.EnzymeTypeName != null && myArgs.EnzymeTypeName != BestmixEnzymeType.Phytase.Name;

        // A null parent id is a caller error; NorrorelTypedId.None is the way to say there is no
        // parent, which skips the parent checks.
        Ensure.That(parentFormulaTypedId != null, $"{nameof(NorrorelTypedId)} of parent can not be null (but can be set to {nameof(NorrorelTypedId.None)}).");

        // A null Result.Bool is not equal to true, so it passes this check just like false.
        if ((await ExecuteSharedFunction(SharedFunction.FormulaHasFixedWithFreeRecipe, Entity)).Result.Bool == true)
        {
            return FunctionResponse.Fail(BestmixToken.ErrMsg_OptimizeFixedOrManualIncludedSubRecipesWithFreeIncludedSubRecipesNotAllowed,
                                         BestmixToken.MsgBox_OptimizationParametrics);
        }

        if (parentFormulaTypedId != NorrorelTypedId.None)
        {
            // The id may point at the entity itself or at one of its sub-formulas.
            var parentFormula = Entity.GetSelfOrSubFormula(parentFormulaTypedId);
            // The first part fails a Product-type parent that is not a concentrate. The second
            // part fails a parent recipe that is manual or fixed, or one from another domain key
            // that is fixed-included or manual-included.
            if (!(parentFormula.IsConcentrate || parentFormula.MaterialTypeName != BestmixDomainType.Product.Name)
                || (parentFormula is Recipe parentRecipe && (parentRecipe.IsManual || parentRecipe.IsFixed || (Entity.DomainKey != parentRecipe.DomainKey && (parentRecipe.IsFixedInc || parentRecipe.IsManualInc)))))
            {
                return FunctionResponse.Fail(BestmixToken.MsgBox_OptimizationParametricsNotAllowedForFixedOrManualRecipes,
                                             BestmixToken.MsgBox_OptimizationParametrics);
            }

            // A product cannot take parametrics when its parent is of the Recipe material type.
            if (isProduct && parentFormula.MaterialTypeName == BestmixDomainType.Recipe.Name)
            {
                return FunctionResponse.Fail(BestmixToken.MsgBox_OptimizationParametricsNotPossibleOnProducts,
                                             BestmixToken.MsgBox_OptimizationParametrics);
            }
        }

        if (isProductOnlyMaterial)
        {
            // The message parameter is the entity's mapped domain type name, translated and
            // lowercased following the UI language's capitalization.
            return FunctionResponse.Fail(new TokenWithParameters(BestmixToken.MsgBox_OptimizationParametricsNotPossibleForProductOnlyMaterial).WithParameter(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                                         new TokenWithParameters(BestmixToken.MsgBox_OptimizationParametrics));
        }

        return isEnzyme
                   ? FunctionResponse.Fail(BestmixToken.MsgBox_OptimizationParametricsNotPossibleForEnzymes,
                                      BestmixToken.MsgBox_OptimizationParametrics)
                   : FunctionResponse.Ok();
    }
}
