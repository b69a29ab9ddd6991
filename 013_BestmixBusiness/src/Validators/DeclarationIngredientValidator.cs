/*
 * Validates declaration ingredients with the default rules plus two rules for additives: an
 * ingredient whose type name equals the Additive type's name must have at least one category and a
 * non-blank Enumber. Ingredients of other types pass both checks.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;


namespace Bestmix.Business.Validators;

public class DeclarationIngredientValidator : Validator<DeclarationIngredient>
{
    public DeclarationIngredientValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        AddDefaultRules(true);
        AddRule(x => x.CategoriesDisplayValue, ValidateCategories);
        AddRule(x => x.Enumber, ValidateEnumber);
    }

    /// <summary>
    /// The null! result means no error; the category rule is reported on CategoriesDisplayValue and
    /// checks the ids in Categories.
    /// </summary>
    private TokenWithParameters ValidateCategories(DeclarationIngredient entity) => entity.TypeName == DeclarationIngredientType.Additive.Name && !entity.Categories.EntityIds.Any()
        ? new TokenWithParameters(NorrorelTranslateToken.RequiredValue)
        : null!;

    private TokenWithParameters ValidateEnumber(DeclarationIngredient entity) => entity.TypeName == DeclarationIngredientType.Additive.Name && string.IsNullOrWhiteSpace(entity.Enumber) 
        ? new TokenWithParameters(NorrorelTranslateToken.RequiredValue) 
        : null!;

}
