/*
 * Carries a list of parameter nutritional-info settings as a function argument. The list is held
 * by reference as passed, and it stays null when the parameterless constructor is used.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs.FormulaTemplate;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.FormulaTemplates;

public class FormulaTemplateAddParameterNutritionalInfoArg : CustomFunctionArgument
{
    public FormulaTemplateAddParameterNutritionalInfoArg() { }

    public FormulaTemplateAddParameterNutritionalInfoArg(List<ParameterNutritionalInfoSetting> parameterInfo)
    {
        ParameterInfo = parameterInfo;
    }

    public List<ParameterNutritionalInfoSetting> ParameterInfo { get; set; }
}
