/*
 * Carries one nutrient nutritional-info setting as a function argument. The value is given to the
 * constructor, or assigned later through the public setter when the parameterless constructor is
 * used.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs.FormulaTemplate;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.FormulaTemplates;

public class FormulaTemplateAddNutrientNutritionalInfoArg : CustomFunctionArgument
{
    public FormulaTemplateAddNutrientNutritionalInfoArg() { }

    public FormulaTemplateAddNutrientNutritionalInfoArg(NutrientNutritionalInfoSetting nutritionalInfoSetting)
    {
        NutritionalInfoSetting = nutritionalInfoSetting;
    }

    public NutrientNutritionalInfoSetting NutritionalInfoSetting { get; set; }
}
