/*
 * Edits a formula's analysis remark for one nutrient and constraint type. A non-blank value
 * overwrites an existing remark or creates a new one, and a blank or null value removes an
 * existing one. No recalculation follows, so the work finishes synchronously and is returned as a
 * completed task.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;
using System.Threading.Tasks;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Bestmix.Business.Calculation;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Dtos;

[ExecutesSharedFunction("FormulaSetAnalysisRemarkValue")]
public class FormulaSetAnalysisRemarkValue : BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var argument = args.Json.FromJson<FormulaSetAnalysisRemarkValueArg>();
        int nutrientId = argument.NutrientId;
        string constraintTypeName = argument.ConstraintTypeName;
        string? newValue = argument.NewValue;

        // Remarks are keyed by nutrient id together with constraint type name, so only the entry
        // for that pair is touched.
        AnalysisRemarkValue? analysisRemarkValue = Entity.AnalysisRemark.Find(nutrientId, constraintTypeName);

        if (analysisRemarkValue is not null)
        {
            // Whitespace-only text counts as empty, so a value of a few spaces deletes the entry
            // instead of storing the spaces.
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                analysisRemarkValue.Value = newValue;
            }
            else
            {
                Entity.AnalysisRemark.Remove(analysisRemarkValue);
            }
        }
        else
        {
            // A blank value with no existing entry leaves the remarks unchanged.
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                analysisRemarkValue = new AnalysisRemarkValue(nutrientId, constraintTypeName, newValue);
                Entity.AnalysisRemark.Add(analysisRemarkValue);
            }
        }

        return Task.FromResult(FunctionResponse.Ok());
    }
}
