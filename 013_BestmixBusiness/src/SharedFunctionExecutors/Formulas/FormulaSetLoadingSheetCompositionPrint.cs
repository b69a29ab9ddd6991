/*
 * Sets whether one material, found by its typed id and concentrate flag, is printed on the
 * formula's loading sheet, by updating its material info or adding a new one.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using System;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetLoadingSheetCompositionPrint", false)]
public class FormulaSetLoadingSheetCompositionPrint : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var materialTypedId = args.TypedId;
        var isConcentrate = args.Bool ?? false;
        // A missing int counts as 0, so printing is switched off unless a nonzero value is passed.
        var state = (args.Int ?? 0) != 0;

        var materialInfo = Entity.FormulaMaterialInfos.GetByDomainKey(new MaterialInfo(materialTypedId, isConcentrate).DomainKey);
        if (materialInfo != null)
        {
            materialInfo.LoadingSheetPrint = state;
        }
        else
        {
            Entity.FormulaMaterialInfos.Add(new MaterialInfo(materialTypedId, isConcentrate)
            {
                LoadingSheetPrint = state,
            });
        }

        // Awaits an already completed task, so the method finishes synchronously.
        await Task.FromResult(true);

        return FunctionResponse.Ok();
    }
}
