/*
 * Reads a CopyTemplateDataInNewFormulaArg from the request JSON and requires the formula entity to
 * carry a template typed id. It then has CopyTemplateDataInNewFormulaHelper copy the template data
 * into the entity, passing on the argument's copy-formula flag.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("CopyTemplateDataInNewFormula")]
    public class CopyTemplateDataInNewFormula : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var argument = args.Json.FromJson<CopyTemplateDataInNewFormulaArg>();
            var isCopyFormula = argument.IsCopyFormula;

            // Checked after parsing but before the helper runs, so a formula without a template
            // fails without any change being made.
            RequireCondition(Entity.GetTemplateTypedId() != null, "Template id and DomainType required");

            var service = new CopyTemplateDataInNewFormulaHelper(BusinessServices);
            await service.CopyTemplateDataInNewFormula(Entity, isCopyFormula);
            return FunctionResponse.Ok();
        }
    }
}
