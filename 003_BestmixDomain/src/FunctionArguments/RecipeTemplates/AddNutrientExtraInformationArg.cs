using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.RecipeTemplates
{
    /// <summary>
    /// Argument used to add new constraint types for the nutrients to the recipe template before copy to another type.
    /// </summary>
    public class AddNutrientExtraInformationArg : CustomFunctionArgument
    {
        /// <summary>
        /// Parameterless constructor leaves NutrientInfoToAdd null.
        /// </summary>
        public AddNutrientExtraInformationArg()
        {
        }

        /// <summary>
        /// Wraps a single key in a new collection, so NutrientInfoToAdd is never null after this
        /// constructor.
        /// </summary>
        public AddNutrientExtraInformationArg(TemplateNutrientExtraInformationKey nutrientInfoToAdd)
        {
            NutrientInfoToAdd = new OverwritableCollection<TemplateNutrientExtraInformationKey>();
            NutrientInfoToAdd.Add(nutrientInfoToAdd);
        }

        public AddNutrientExtraInformationArg(IEnumerable<TemplateNutrientExtraInformationKey> nutrientInfoToAdd)
        {
            NutrientInfoToAdd = new OverwritableCollection<TemplateNutrientExtraInformationKey>();
            NutrientInfoToAdd.AddRange(nutrientInfoToAdd);
        }

        public OverwritableCollection<TemplateNutrientExtraInformationKey> NutrientInfoToAdd { get; set; }
    }
}
