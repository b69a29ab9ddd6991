/*
 * Restores the current formula's previous solution from a source formula. The source is either the
 * first stored snapshot, when no JSON argument is given, or a Recipe or Ration deserialized from
 * the argument's JSON. FormulaPreviousSolutionHelper then restores, in order, the composition of
 * the selected sub formulas and the formula itself, the three analyses, and the concentrate ratio
 * constraints.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaRestorePreviousSolutionToOriginal", false)]
public class FormulaRestorePreviousSolutionToOriginal : BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Formula? formula;

        // A missing argument or missing JSON falls back to the formula's first snapshot.
        if (args?.Json == null)
        {
            var snapshotData = Entity.Snapshots.FirstOrDefault();

            // With no snapshot, or when the first one is a user snapshot, nothing is restored and
            // an OK task is returned at once.
            if (snapshotData == null || snapshotData.UserSnapShot)
            {
                return FunctionResponse.OkTask();
            }

            formula = (Formula)snapshotData.Entity;
        }
        else
        {
            // The JSON is deserialized into the concrete type that matches the formula's mapped
            // domain type, and any domain type other than Recipe or Ration throws a
            // NorrorelException with the Enums code.
            formula = ((DomainObject)Entity).GetMappedDomainType() switch
            {
                var t when t == BestmixDomainType.Recipe => args.Json.FromJson<Recipe>(),
                var t when t == BestmixDomainType.Ration => args.Json.FromJson<Ration>(),
                _ => throw new NorrorelException(NorrorelExceptionCode.Enums, "Domain type not supported")
            };
        }

        var helper = new FormulaPreviousSolutionHelper(BusinessServices);

        // The composition targets are the included sub formulas listed in SubRecipesToSave,
        // followed by the formula itself as the last element; the sequence is lazy and is filtered
        // when the helper enumerates it.
        var formulas = Enumerable.Concat(
            Entity.IncludedSubFormulas
                // Keep currently checked subformulas in original order.
                .Where(x => Entity.SubFormulaChanges.SubRecipesToSave.Contains(x.GetTypedId())),
            new List<Formula>
            {
                Entity
            });

        helper.RestoreCompositionPreviousSolution(formula, formulas);

        // The same source formula restores the total, basis and concentrate analyses, each passed
        // as a separate target.
        helper.RestoreAnalysisPreviousSolution(formula, Entity.Analysis);

        helper.RestoreAnalysisPreviousSolution(formula, Entity.BasisAnalysis);

        helper.RestoreAnalysisPreviousSolution(formula, Entity.ConcentrateAnalysis);

        helper.RestoreConcentrateRatioConstraintPreviousSolution(formula, Entity.ConcentrateRatioConstraints);

        // All helper calls are synchronous, so a completed OK task is returned instead of making
        // the method async.
        return FunctionResponse.OkTask();
    }
}
