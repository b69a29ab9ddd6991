/*
 * Requests a change to one field of a global external sum constraint, located by constraint id,
 * site and dimension. The value is an untyped object whose meaning depends on FieldName, and
 * nothing here checks that the two match.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendOptimizeChangeGlobalExternalSumConstraintArg:CustomFunctionArgument
    {
        public RecipeMultiblendOptimizeChangeGlobalExternalSumConstraintArg(int constraintId, int siteId, int dimensionId, string fieldName, object newValue)
        {
            ConstraintId = constraintId;
            SiteId = siteId;
            DimensionId = dimensionId;
            FieldName = fieldName;
            NewValue = newValue;
        }

        public int ConstraintId { get; }
        public int SiteId { get; }
        public int DimensionId { get; }
        public string FieldName { get; }
        public object NewValue { get; }
    }
}
