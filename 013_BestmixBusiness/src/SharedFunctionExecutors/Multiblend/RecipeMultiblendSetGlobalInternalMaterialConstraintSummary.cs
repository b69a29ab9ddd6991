/*
 * Sets the minimum or maximum of an existing global internal material constraint, found by id,
 * domain subtype, site and mapped dimension. When nothing matches, it changes nothing and still
 * returns Ok. The method is synchronous and returns an already-completed task. The visual and base
 * fields receive the same value because the divisor is 1.0.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendSetGlobalInternalMaterialConstraintSummary))]
public class RecipeMultiblendSetGlobalInternalMaterialConstraintSummary : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        RecipeMultiblendSetGlobalInternalMaterialConstraintSummaryArg arg = args.Json.FromJson<RecipeMultiblendSetGlobalInternalMaterialConstraintSummaryArg>(null);
        Ensure.That(arg != null, $"SharedFunction {"RecipeMultiblendSetGlobalInternalMaterialConstraintSummary"} requires RecipeMultiblendSetGlobalInternalMaterialConstraintSummaryArg");
        int? mappedDimensionId = new RecipeMultiblendDimensionHelper(base.Entity).GetMappedDimensionId(arg.DimensionId);
        FormulaProjectInternalMaterialConstraint formulaProjectInternalMaterialConstraint = base.Entity.InternalMaterialConstraints.Find(arg.Id, arg.DomainSubTypeName, arg.SiteId, mappedDimensionId);
        // A missing constraint is not created here, unlike the external sum setter.
        if (formulaProjectInternalMaterialConstraint != null)
        {
            double? value = arg.Value;
            CombConstraintFieldType fieldType = arg.FieldType;
            // With a factor of 1.0, Minimum and Maximum equal the visual value, and a null value
            // stays null in both.
            double factor = 1.0;
            switch (fieldType)
            {
                case CombConstraintFieldType.Minimum:
                    formulaProjectInternalMaterialConstraint.VisualMinimum = value;
                    formulaProjectInternalMaterialConstraint.Minimum = value / factor;
                    break;
                case CombConstraintFieldType.Maximum:
                    formulaProjectInternalMaterialConstraint.VisualMaximum = value;
                    formulaProjectInternalMaterialConstraint.Maximum = value / factor;
                    break;
                default:
                    // Any field type other than Minimum or Maximum throws, naming the unhandled
                    // value.
                    throw new NotImplementedException($"{nameof(CombConstraintFieldType)} {fieldType}");
            }
        }
        return FunctionResponse.OkTask();
    }
}
