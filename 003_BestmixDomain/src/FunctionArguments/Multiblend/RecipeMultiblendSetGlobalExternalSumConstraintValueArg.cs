/*
 * Changes one field of a global external sum constraint, located by constraint id, site and
 * dimension. NewValue is an object, so null is accepted and the reader must cast it to match
 * FieldName.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalExternalSumConstraintValueArg : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalExternalSumConstraintValueArg(int constraintId, int siteId, int dimensionId, string fieldName, object newValue)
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
