/*
 * Carries a current value and target name for validating a parametrics wizard. Unlike the
 * optimization parametrics argument, nothing checks the name here. The typed target is resolved
 * through GetByName only when read, and is left out of JSON.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendOptimizationParametricsWizardValidationArg:CustomFunctionArgument
    {

        public RecipeMultiblendOptimizationParametricsWizardValidationArg(double? currentValue, string parametricsTargetName)
        {
            CurrentValue = currentValue;
            ParametricsTargetName = parametricsTargetName;
        }

        public double? CurrentValue { get; set; }
        [JsonIgnore]
        public BestmixMultiblendParametricsTarget ParametricsTarget => BestmixMultiblendParametricsTarget.GetByName(ParametricsTargetName);
        public string ParametricsTargetName { get; set; }
    }
}
