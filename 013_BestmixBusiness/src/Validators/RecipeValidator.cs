/*
 * Validates a recipe against its recipe template, adding a price-list rule, an optional status
 * rule and a version-information rule to the base formula rules. The constructor indexes the
 * template's intermediate-screen settings by property name once. The version rule then reads them
 * to see whether the field is shown on the new or the edit screen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators;

public class RecipeValidator : FormulaValidator<Recipe>
{
    private readonly Dictionary<string, FormPropertySetting> _intermediateScreenSettingsByName;

    public RecipeValidator(ICanExecuteApiFunction canExecuteApiFunction, RecipeTemplate template, int? dataLanguageId, bool hasFunctionShowPrices, bool useStatuses, bool addDomainKeyRules = true)
        : base(canExecuteApiFunction, template, dataLanguageId, hasFunctionShowPrices, addDomainKeyRules)
    {
        // ToDictionary throws if two settings share a PropertyName or if one has a null name.
        _intermediateScreenSettingsByName = template.TemplateSettings.IntermediateScreenSettings.ToDictionary(x => x.PropertyName);

        if (useStatuses)
        {
            AddRule(x => x.StatusId, AddStatusRule);
        }
        AddRule(x => x.VersionInformation, AddVersionInformationRule);
    }

    protected override Validator<Recipe> AddPricelistRule(string fieldName)
    {
        // The property is looked up by name once, when the rule is built, and the lambda reuses
        // this PropertyInfo for every validation.
        var property = typeof(Recipe).GetProperty(fieldName);
        return AddRule(fieldName, (Recipe x) => ValidatePricelist(x, property));
    }

    private TokenWithParameters ValidatePricelist(Recipe recipe, PropertyInfo property)
    {
        // The price list is required only when the recipe itself is the price-list source; any
        // other source passes.
        if (recipe.PricelistSourceName != BestmixPricelistSource.Recipe.Name)
        {
            return null;
        }
        return ValidateRequiredField(recipe, property);
    }

    private static TokenWithParameters AddStatusRule(Recipe recipe)
    {
        return !recipe.ValidateStatus() ? new TokenWithParameters(NorrorelTranslateToken.RequiredValue) : null;
    }

    private TokenWithParameters AddVersionInformationRule(Recipe recipe)
    {
        if (Formula.UseRecipeVersions)
        {
            var intermediateScreenSetting = _intermediateScreenSettingsByName.GetValueOrDefault(FormulaFormFieldKey.VersionInformation.Name);
            var conditionForMandatory = StatusSettingsHelper.CanVersionInformationBeRequired(recipe) && recipe.VersionInformation.IsEmpty();
            // Example: a new recipe with IsVisibleNew true, an empty VersionInformation and the
            // helper returning true gets RequiredValue. If there is no setting, the
            // null-conditional gives null, which is not true, so the recipe passes.
            if (recipe.IsNew && intermediateScreenSetting?.IsVisibleNew == true && conditionForMandatory)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            // A saved recipe is checked against the edit-screen visibility instead of the
            // new-screen one.
            if (!recipe.IsNew && intermediateScreenSetting?.IsVisibleEdit == true && conditionForMandatory)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
        }

        return null;
    }
}
