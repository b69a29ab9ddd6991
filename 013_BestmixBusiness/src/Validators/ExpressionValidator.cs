/*
 * Validates an Expression with default rules plus one rule on ExpressionText. That rule compiles
 * the text through RoslynExpressionHelper and reports ErrMsg_Invalid_Expression when compilation
 * produces errors.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;
using RoslynHelper = Bestmix.Business.Helpers.RoslynExpressionHelper;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators
{
    public class ExpressionValidator : Validator<Expression>
    {
        public ExpressionValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
        {
            AddDefaultRules();

            AddRule(x => x.ExpressionText, ValidateExpression);
        }

        private TokenWithParameters ValidateExpression(Expression entity)
        {
            // A new helper is created on every call, so nothing is shared between validations.
            var validator = new RoslynHelper();

            if(validator.ExpressionHasCompileErrors(entity.ExpressionText))
            {
                return new TokenWithParameters(BestmixToken.ErrMsg_Invalid_Expression);
            }

            return null;
        }
    }
}
