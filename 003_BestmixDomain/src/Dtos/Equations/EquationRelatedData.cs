/*
 * Argument for a custom function that pairs a boolean Get flag with a list for each kind of
 * related data: nutrients, parameters, animal types, recipe templates, ration templates and
 * coefficients. The class sets no defaults, so flags start false and lists start null until a
 * caller fills them.
 */
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Equations
{
    public class EquationRelatedData : CustomFunctionArgument
    {
        public bool GetNutrients { get; set; }
        public List<Nutrient> Nutrients { get; set; }
        public bool GetParameters { get; set; }
        public List<Parameter> Parameters { get; set; }
        public bool GetAnimalTypes { get; set; }
        public List<AnimalType> AnimalTypes { get; set; }
        public bool GetRecipeTemplates { get; set; }
        public List<RecipeTemplate> RecipeTemplates { get; set; }
        public bool GetRationTemplates { get; set; }
        public List<RationTemplate> RationTemplates { get; set; }
        public bool GetCoefficients { get; set; }
        public List<Coefficient> Coefficients { get; set; }
    }
}
