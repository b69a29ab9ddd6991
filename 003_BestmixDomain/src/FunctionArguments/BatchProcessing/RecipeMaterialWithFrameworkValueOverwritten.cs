/*
 * Describes one material in one recipe for a batch change: its typed id, recipe id, new value and
 * overwritten flag. It also holds up to three optional framework constraints (plain, external and
 * consolidated), each null when not given.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class RecipeMaterialWithFrameworkValueOverwritten
    {
        public RecipeMaterialWithFrameworkValueOverwritten(NorrorelTypedId materialTypedId, int recipeId, bool isFrameworkValueOverwritten = false, double? newValue = null, MaterialConstraint frameworkMaterialConstraint = null, ExternalMaterialConstraint frameworkExternalMaterialConstraint = null, ConsolidatedMaterialConstraint frameworkConsolidatedMaterialConstraint = null)
        {
            MaterialTypedId = materialTypedId;
            RecipeId = recipeId;
            IsFrameworkValueOverwritten = isFrameworkValueOverwritten;
            NewValue = newValue;
            FrameworkMaterialConstraint = frameworkMaterialConstraint;
            FrameworkExternalMaterialConstraint = frameworkExternalMaterialConstraint;
            FrameworkConsolidatedMaterialConstraint = frameworkConsolidatedMaterialConstraint;
        }

        public NorrorelTypedId MaterialTypedId { get; set; }
        public int RecipeId { get; set; }

        /// <summary>
        /// The property is typed object although the constructor takes double?. A null argument
        /// stays null and any number is boxed as double, so readers must cast.
        /// </summary>
        public object NewValue { get; private set; }

        public ExternalMaterialConstraint FrameworkExternalMaterialConstraint { get; private set; }

        public MaterialConstraint FrameworkMaterialConstraint { get; private set; }

        /// <summary>
        /// Unlike the other two constraints, this one has a public setter and can be replaced after
        /// construction.
        /// </summary>
        public ConsolidatedMaterialConstraint FrameworkConsolidatedMaterialConstraint { get; set; }

        public bool IsFrameworkValueOverwritten { get; private set; }
    }
}
