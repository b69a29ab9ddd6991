/*
 * Creates, updates or removes the remark on one composition line of the formula, or of the sub
 * formula resolved from the parent typed id. A blank value deletes an existing remark and is
 * otherwise ignored, and a non-blank value overwrites the remark or adds one. After any change,
 * that sub formula is marked as changed on the entity.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;
using System.Threading.Tasks;
using Norrorel.Framework.Exceptions;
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

[ExecutesSharedFunction("FormulaSetCompositionRemarkValue")]
public class FormulaSetCompositionRemarkValue : BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var arg = args.Json.FromJson<FormulaSetCompositionRemarkValueArg>();
        // Guards the deserialized argument, whose properties are read below.
        Ensure.That(arg is not null, "FormulaSetCompositionRemarkValue requires FormulaSetCompositionRemarkValueArg");

        var materialTypedId = arg.MaterialTypedId;
        var remarkValue = arg.RemarkValue;
        bool isRemarkValueEmpty = remarkValue.IsNullOrWhiteSpace();

        Formula targetFormula = Entity.GetSelfOrSubFormula(arg.ParentTypedId);
        var isConcentrate = targetFormula.IsConcentrate;
        // The remark is keyed by material typed id together with the target formula's concentrate
        // flag, so the same material can carry separate remarks in concentrate and non-concentrate
        // formulas.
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
                // Returns before SetChangedSubFormula because nothing was modified.
                return Task.FromResult(FunctionResponse.Ok());
            }

            // The remark value is non-blank here, because the empty case returned above.
            targetFormula.CompositionRemark.Add(
                new CompositionRemarkValue(materialTypedId, isConcentrate, remarkValue!));
        }

        Entity.SetChangedSubFormula(arg.ParentTypedId);

        return Task.FromResult(FunctionResponse.Ok());
    }
}
