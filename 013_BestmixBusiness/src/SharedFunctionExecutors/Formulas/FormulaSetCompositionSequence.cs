/*
 * Sets the sequence of one composition line, found by domain key, on the formula or sub formula
 * named by the typed id, and marks that sub formula as changed.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Bestmix.Business.Helpers;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;

[ExecutesSharedFunction("FormulaSetCompositionSequence")]
public class FormulaSetCompositionSequence : BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        string domainKey = args.String;
        // A null int clears the sequence.
        int? sequence = args.Int;
        NorrorelTypedId parentFormulaTypedId = args.TypedId;

        var targetFormula = this.Entity.GetSelfOrSubFormula(parentFormulaTypedId);
        // Requires a composition line with this domain key on the target formula.
        targetFormula.Composition.GetByDomainKey(domainKey).Sequence = sequence;
        this.Entity.SetChangedSubFormula(parentFormulaTypedId);

        return Task.FromResult(FunctionResponse.Ok());
    }
}
