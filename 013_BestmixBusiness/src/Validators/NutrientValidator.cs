/*
 * Validates Nutrient entities in three groups. The equation code is checked for invalid characters
 * and, through a server function, for uniqueness, and the user expression is checked by another
 * server function. Numerator, denominator and multiplication factor are required only while the
 * nutrient is a ratio. The two server-backed rules are asynchronous, and the ratio rules are
 * synchronous.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.TranslateTokens;
using System.Threading.Tasks;

namespace Bestmix.Business.Validators
{
    public class NutrientValidator : Validator<Nutrient>
    {
        public NutrientValidator(ICanExecuteApiFunction canExecuteApiFunction)
            : base(canExecuteApiFunction)
        {
            AddDefaultRules();

            AddInvalidCharactersRule(x => x.EquationCode);
            AddRule(x => x.EquationCode, ValidateEquationCode);
            AddRule(x => x.UserExpression, ValidateUserExpression);
            AddRule(x => x.Ratio.NumeratorNutrient, ValidateNumerator);
            AddRule(x => x.Ratio.DenominatorNutrient, ValidateDenominator);
            AddRule(x => x.Ratio.MultiplicationFactor, ValidateMultiplicationFactor);
        }

        /// <summary>
        /// A match found under the same code but with a different Id is a duplicate. A match with
        /// the entity's own Id is the nutrient itself being saved again, and no JSON means no
        /// nutrient has this code.
        /// </summary>
        private async Task<TokenWithParameters> ValidateEquationCode(Nutrient entity)
        {
            FunctionResponse response = await CanExecuteApiFunction.ExecuteFunction(ApiFunction.GetNutrientByEquationCode, entity,
                                            new FunctionArgument { String = entity.EquationCode });
            if (response.Result.Json != null && response.Result.Json.FromJson<Nutrient>().Id != entity.Id)
            {
                return new TokenWithParameters(NorrorelTranslateToken.NotUnique);
            }
            return null;
        }

        private async Task<TokenWithParameters> ValidateUserExpression(Nutrient entity)
        {
            // The server returns the error token as JSON; a null JSON result means the expression
            // is valid, and the rule then returns null.
            FunctionResponse response = await CanExecuteApiFunction.ExecuteFunction(ApiFunction.ValidateNutrientUserExpression, entity, new FunctionArgument().WithJsonObject(entity));
            return response.Result.Json?.FromJson<TokenWithParameters>();
        }

        /// <summary>
        /// Non-ratio nutrients skip this check; a ratio without a numerator id gets a dedicated
        /// message token.
        /// </summary>
        private TokenWithParameters ValidateNumerator(Nutrient entity)
        {
            if(entity.IsRatio)
            {
                if (!entity.Ratio.NumeratorNutrientId.HasValue)
                {
                    return new TokenWithParameters(BestmixToken.ErrMsg_NutrientRatioNumeratorRequired);
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors the numerator rule for the denominator id, with its own message token.
        /// </summary>
        private TokenWithParameters ValidateDenominator(Nutrient entity)
        {
            if (entity.IsRatio)
            {
                if (!entity.Ratio.DenominatorNutrientId.HasValue)
                {
                    return new TokenWithParameters(BestmixToken.ErrMsg_NutrientRatioDenominatorRequired);
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the numerator and denominator rules, this one uses the generic RequiredValue
        /// token.
        /// </summary>
        private TokenWithParameters ValidateMultiplicationFactor(Nutrient entity)
        {
            if (entity.IsRatio)
            {
                if (!entity.Ratio.MultiplicationFactor.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }
            return null;
        }
    }
}
