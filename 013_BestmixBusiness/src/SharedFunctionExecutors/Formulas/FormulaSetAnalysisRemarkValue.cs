namespace Bestmix.Business.SharedFunctionExecutors.Formulas;
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.ExcelImport;
using Bestmix.Domain.Dtos.ExcelSettings;
using Bestmix.Domain.Dtos.Contents;
using Bestmix.Domain.RequestDtos.Names;
using Bestmix.Domain.RequestDtos.Contents;
using Bestmix.Domain.RequestDtos.ExcelSettings;
using Bestmix.Domain.RequestDtos;
using Bestmix.Domain.DomainRequestDtos;
using Bestmix.Domain.DomainObjectDtos;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Validation;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.Caching;
using Bestmix.Domain.DomainObjects.Materials;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.ExcelSettings;
using Bestmix.Domain.DomainObjects.Locations;
using Bestmix.Domain.DomainObjects.Products;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.CalculationSettings;
using Bestmix.Domain.DomainObjectsFilter;
using Norrorel.Framework.Attributes;
using Bestmix.Business.Services.Finance;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Qualities;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Dtos;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Logic;
using Bestmix.Business.Helpers.Names;
using Bestmix.Business.Helpers.Optimization;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Services.Validation;
using Bestmix.Domain.Dtos.Settings;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Model;
using Bestmix.Domain.GlobalConstants;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainObjects.Configuration;
using Bestmix.Optimization.Model.Features;

/// <summary>
/// Keeps at most one remark per nutrient and constraint type. A blank or whitespace value deletes
/// an existing remark and never creates one, so empty remarks are never stored.
/// </summary>
[ExecutesSharedFunction("FormulaSetAnalysisRemarkValue")]
public class FormulaSetAnalysisRemarkValue : BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The argument is assumed to deserialize; a null result would fail when reading its
        // fields.
        var argument = args.Json.FromJson<FormulaSetAnalysisRemarkValueArg>();
        int nutrientId = argument.NutrientId;
        string constraintTypeName = argument.ConstraintTypeName;
        string? newValue = argument.NewValue;

        AnalysisRemarkValue? analysisRemarkValue = Entity.AnalysisRemark.Find(nutrientId, constraintTypeName);

        if (analysisRemarkValue is not null)
        {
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
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                analysisRemarkValue = new AnalysisRemarkValue(nutrientId, constraintTypeName, newValue);
                Entity.AnalysisRemark.Add(analysisRemarkValue);
            }
        }

        // No recalculation or optimization invalidation follows, since remarks do not affect
        // amounts.
        return Task.FromResult(FunctionResponse.Ok());
    }
}
