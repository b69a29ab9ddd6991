/*
 * Carries two lists of string identifiers for nutritional info to remove, one for nutrients and
 * one for parameters. Either list may be null, because the constructors neither check nor copy
 * them.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.FormulaTemplates;

public class FormulaTemplateRemoveNutritionalInfoArg : CustomFunctionArgument
{
    public FormulaTemplateRemoveNutritionalInfoArg() { }

    public FormulaTemplateRemoveNutritionalInfoArg(List<string> nutrientInfo, List<string> parameterInfo)
    {
        NutrientInfo = nutrientInfo;
        ParameterInfo = parameterInfo;
    }

    public List<string> NutrientInfo { get; set; }

    public List<string> ParameterInfo { get; set; }
}
