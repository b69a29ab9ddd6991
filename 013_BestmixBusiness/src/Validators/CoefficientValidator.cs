/*
 * Validates coefficients with the default rules plus two rules on the equation code: it must
 * contain no invalid characters, and it must be unique, which is checked through an API lookup by
 * code.
 */
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Validators
{
    public class CoefficientValidator : Validator<Coefficient>
    {
        public CoefficientValidator(ICanExecuteApiFunction canExecuteApiFunction)
            : base(canExecuteApiFunction)
        {
            AddDefaultRules();
            AddInvalidCharactersRule(x => x.EquationCode);
            AddRule(x => x.EquationCode, ValidateEquationCode);
        }

        /// <summary>
        /// Asks the API for the coefficient that has this equation code. If no JSON comes back,
        /// there is no match and the code passes. A match with the same Id is the entity itself, so
        /// it is not reported as a duplicate.
        /// </summary>
        private async Task<TokenWithParameters> ValidateEquationCode(Coefficient entity)
        {
            var functionCoefficientWithCode = await CanExecuteApiFunction.ExecuteFunction(
                    ApiFunction.GetCoefficientByEquationCode,
                    new Coefficient(),
                    functionArgument: new FunctionArgument { String = entity.EquationCode });

            if (functionCoefficientWithCode.Result.Json != null && functionCoefficientWithCode.Result.Json.FromJson<Coefficient>().Id != entity.Id)
            {
                return new TokenWithParameters(NorrorelTranslateToken.NotUnique);
            }

            return null;
        }
    }
}
