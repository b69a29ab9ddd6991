/*
 * Validates a DeclarationSet with the framework's default rules plus one rule on its
 * DeclarationIngredients collection. That rule walks the ingredients in order and stops at the
 * first one that fails. For any ingredient whose TypeName equals the additive type name, it
 * requires categories and an Enumber. Only after every ingredient passes does it check that at
 * most one ingredient is flagged as Water.
 */
using System.Linq;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators
{
    public class DeclarationSetValidator : Validator<DeclarationSet>
    {
        public DeclarationSetValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
        {
            AddDefaultRules();

            AddRule(x => x.DeclarationIngredients, ValidateDeclarationIngredients);
        }

        /// <summary>
        /// Returns one token, not one per problem: the first failing ingredient decides the result,
        /// and the Water count is only checked when the loop finds no per-ingredient error. An
        /// empty collection returns null.
        /// </summary>
        private TokenWithParameters ValidateDeclarationIngredients(DeclarationSet entity)
        {
            foreach(var declarationIngredient in entity.DeclarationIngredients)
            {
                // Categories are checked before the Enumber, so an additive missing both reports
                // the categories failure.
                var result = this.ValidateCategories(declarationIngredient);
                if(result != null)
                    return result;

                result = this.ValidateEnumber(declarationIngredient);
                if(result != null)
                    return result;
            }

            // Example: three ingredients with Water set on two gives a count of 2, so the set is
            // rejected; one or none passes.
            if(entity.DeclarationIngredients.Count(x => x.Water) > 1)
            {
                return new TokenWithParameters(BestmixToken.ErrMsg_YouCannotSaveBecauseOnlyOneDeclarationIngredientCanBeWater);
            }
            
            return null;
        }

        private TokenWithParameters ValidateCategories(DeclarationIngredient entity)
        {
            // The string comparison is exact, so ingredients of any other type skip both checks.
            if(entity.TypeName == DeclarationIngredientType.Additive.Name
                && !entity.Categories.EntityIds.Any())
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        private TokenWithParameters ValidateEnumber(DeclarationIngredient entity)
        {
            if(entity.TypeName == DeclarationIngredientType.Additive.Name
                && string.IsNullOrWhiteSpace(entity.Enumber))
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }
    }
}
