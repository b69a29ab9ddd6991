/*
 * Describes one value edit in a material evaluation: the material, the property name being edited,
 * the new visual value and whether the constraint is absolute.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Configurations
{
    public class MaterialEvaluationValueArg : CustomFunctionArgument
    {
        public MaterialEvaluationValueArg(int materialId, string propertyName, double? visualValue, bool isAbsoluteConstraint)
        {
            MaterialId = materialId;
            PropertyName = propertyName;
            VisualValue = visualValue;
            IsAbsoluteConstraint = isAbsoluteConstraint;
        }

        public int MaterialId { get; }

        public string PropertyName { get; }

        /// <summary>
        /// Nullable, so a caller can pass no value at all instead of a number.
        /// </summary>
        public double? VisualValue { get; }

        public bool IsAbsoluteConstraint { get; }
    }
}
