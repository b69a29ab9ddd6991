/*
 * Validates Parametrics settings through conditional required-value rules only, with no API calls
 * of its own. Each rule pairs a property with a predicate of the form "the flag is off, or the
 * related value is set", and fails with RequiredValue otherwise. The ingredient axes depend on the
 * ShowParametricsBy flags, the nutrient axes on the IsRequired flags, and each axis's From, Till
 * and Step values on that axis's IsEditable flag.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators
{
    public class ParametricsValidator : Validator<Parametrics>
    {
        public ParametricsValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
        {
            AddDefaultRules();
            // The rule is attached to the ingredient property but tests the matching Id. For
            // example, with ShowParametricsByIngredientYaxis true and IngredientIdYaxis null the
            // rule fails; with the flag false it passes whatever the Id holds.
            AddRule(x => x.IngredientYaxis, x => !x.ShowParametricsByIngredientYaxis || x.IngredientIdYaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
            AddRule(x => x.IngredientXaxis, x => !x.ShowParametricsByIngredientXaxis || x.IngredientIdXaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
            // The nutrient axes follow the same pattern, including the Z axis, using the
            // IsRequired flags instead.
            AddRule(x => x.NutrientYaxis, x => !x.NutrientYaxisIsRequired || x.NutrientIdYaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
            AddRule(x => x.NutrientXaxis, x => !x.NutrientXaxisIsRequired || x.NutrientIdXaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
            AddRule(x => x.NutrientZaxis, x => !x.NutrientZaxisIsRequired || x.NutrientIdZaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
            // From, Till and Step are separate rules, so when the flag is on each missing value is
            // reported on its own property.
            AddRule(x => x.FromYaxis, x => !x.FromTillStepYaxisIsEditable || x.FromYaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
            AddRule(x => x.TillYaxis, x => !x.FromTillStepYaxisIsEditable || x.TillYaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
            AddRule(x => x.StepYaxis, x => !x.FromTillStepYaxisIsEditable || x.StepYaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
            AddRule(x => x.FromXaxis, x => !x.FromTillStepXaxisIsEditable || x.FromXaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
            AddRule(x => x.TillXaxis, x => !x.FromTillStepXaxisIsEditable || x.TillXaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
            AddRule(x => x.StepXaxis, x => !x.FromTillStepXaxisIsEditable || x.StepXaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
            AddRule(x => x.FromZaxis, x => !x.FromTillStepZaxisIsEditable || x.FromZaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
            AddRule(x => x.TillZaxis, x => !x.FromTillStepZaxisIsEditable || x.TillZaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
            AddRule(x => x.StepZaxis, x => !x.FromTillStepZaxisIsEditable || x.StepZaxis.HasValue, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
        }
    }
}
