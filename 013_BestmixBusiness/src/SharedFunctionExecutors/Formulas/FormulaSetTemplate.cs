/*
 * Assigns a template to the formula by setting the TemplateId foreign key. When the resulting id
 * is non-zero, it copies the template's data into the formula, passing along the copy-formula
 * flag, and then rearranges parameter values by the template.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaSetTemplate))]
    public class FormulaSetTemplate : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var functionArgument = args.Json.FromJson<FormulaSetTemplateArg>();
            var templateId = functionArgument.TemplateId;
            var isCopyFormula = functionArgument.IsCopyFormula;

            await SetForeignKey(x => x.TemplateId, templateId);
            // A value of 0 after the assignment means no template, so no data is copied and
            // nothing is rearranged.
            if (Entity.TemplateId != 0)
            {
                var copyTemplateDataInNewFormulaArg = new CopyTemplateDataInNewFormulaArg(isCopyFormula);
                await ExecuteSharedFunction(SharedFunction.CopyTemplateDataInNewFormula, copyTemplateDataInNewFormulaArg);

                // An InvalidOperationException from the rearrangement is tracked and swallowed, so
                // the template id and copied data stay in place and the function still returns Ok.
                try
                {
                    await ExecuteSharedFunction(SharedFunction.ArrangeParameterValuesByTemplate);
                }
                catch (InvalidOperationException e)
                {
                    NorrorelTracker.TrackException(e);
                }
            }

            return FunctionResponse.Ok();
        }
    }
}
