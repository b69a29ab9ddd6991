namespace Bestmix.Business.SharedFunctionExecutors.Formulas;
using System.Threading.Tasks;
using Norrorel.Framework.Exceptions;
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

[ExecutesSharedFunction("FormulaSetCompositionRemarkValue")]
public class FormulaSetCompositionRemarkValue : BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var arg = args.Json.FromJson<FormulaSetCompositionRemarkValueArg>();
        Ensure.That(arg is not null, "FormulaSetCompositionRemarkValue requires FormulaSetCompositionRemarkValueArg");

        var materialTypedId = arg.MaterialTypedId;
        var remarkValue = arg.RemarkValue;
        // Blank or whitespace counts as empty: it deletes an existing remark and never adds one.
        bool isRemarkValueEmpty = remarkValue.IsNullOrWhiteSpace();

        // The remark lives on the addressed sub-formula or on the formula itself, keyed by
        // material and the target's concentrate flag.
        Formula targetFormula = Entity.GetSelfOrSubFormula(arg.ParentTypedId);
        var isConcentrate = targetFormula.IsConcentrate;
        CompositionRemarkValue? compositionRemark = targetFormula.CompositionRemark.Find(materialTypedId, isConcentrate);

        if (compositionRemark is not null)
        {
            // value emptied
            if (isRemarkValueEmpty)
            {
                targetFormula.CompositionRemark.Remove(compositionRemark);
            }
            else
            {
                compositionRemark.Value = remarkValue;
            }
        }
        else
        {
            // empty value, do nothing
            if (isRemarkValueEmpty)
            {
                // Returning here skips marking the sub-formula changed, as nothing was modified.
                return Task.FromResult(FunctionResponse.Ok());
            }

            targetFormula.CompositionRemark.Add(
                new CompositionRemarkValue(materialTypedId, isConcentrate, remarkValue!));
        }

        // Marks the target as changed so the edit on a sub-formula is kept with the parent.
        Entity.SetChangedSubFormula(arg.ParentTypedId);

        return Task.FromResult(FunctionResponse.Ok());
    }
}
