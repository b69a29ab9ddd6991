/*
 * Serves the shared function FormulaConsolidatedComposition for a formula entity. It builds a
 * ConsolidatedCompositionRowHelper over the business services, has it consolidate the entity's
 * composition with extra constraints, and returns the result as a JSON object.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaConsolidatedComposition", false)]
    public class FormulaConsolidatedComposition :
        BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // This await completes at once; the real asynchronous work is the consolidation call
            // below.
            await Task.FromResult(true);

            var consolidatedCompositionRowHelper = new ConsolidatedCompositionRowHelper<ConsolidatedCompositionRow>(this.BusinessServices);

            var consolidatedComposition = await consolidatedCompositionRowHelper.ConsolidateCompositionWithHasExtraConstraints(
                this.Entity, true);

            // The result goes into a new FunctionArgument; the incoming args are never read.
            return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(consolidatedComposition));
        }
    }
}
