/*
 * Returns swing references per recipe id and two nested maps of swing deviation data kept as
 * strings. Every property has a setter, so each map can be replaced after construction.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs.Swing.References;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetSwingDataForOptimizeResult : CustomFunctionArgument
    {
        public RecipeMultiblendGetSwingDataForOptimizeResult(Dictionary<int, SwingReferences> swingReferencesByRecipeId,
            Dictionary<int, Dictionary<int, string>> swingDeviationsJsonRecipeId,
            Dictionary<int, Dictionary<int, string>> swingDeviationsJsonAnimalTypeId)
        {
            SwingReferencesByRecipeId = swingReferencesByRecipeId;
            // The parameter names lack the ByDimension suffix of the properties they fill. The
            // recipe-id map goes here and the animal-type map below; swapping the two arguments
            // would go unnoticed because both have the same type.
            SwingDeviationsJsonRecipeIdByDimension = swingDeviationsJsonRecipeId;
            SwingDeviationsJsonAnimalTypeIdByDimension = swingDeviationsJsonAnimalTypeId;
        }

        public Dictionary<int, SwingReferences> SwingReferencesByRecipeId { get; set; }

        public Dictionary<int, Dictionary<int, string>> SwingDeviationsJsonRecipeIdByDimension { get; set; }

        public Dictionary<int, Dictionary<int, string>> SwingDeviationsJsonAnimalTypeIdByDimension { get; set; }
    }
}
