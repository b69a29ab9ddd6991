using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.RecipeTemplates
{
    /// <summary>
    /// Argument used to remove constraint types for the nutrients to the recipe template before copy to another type.
    /// </summary>
    public class RemoveNutrientExtraInformationArg : CustomFunctionArgument
    {
        /// <summary>
        /// Parameterless constructor leaves NutrientInfoToRemove null.
        /// </summary>
        public RemoveNutrientExtraInformationArg()
        {
        }

        public RemoveNutrientExtraInformationArg(
            IEnumerable<TemplateNutrientExtraInformationKey> nutrientInfoToRemove)
        {
            NutrientInfoToRemove = new OverwritableCollection<TemplateNutrientExtraInformationKey>();
            NutrientInfoToRemove.AddRange(nutrientInfoToRemove);
        }

        public OverwritableCollection<TemplateNutrientExtraInformationKey> NutrientInfoToRemove { get; set; }
    }
}
