/*
 * Sets the floater material on a formula and on each related formula, including itself and its
 * clones, as found by RelatedFormulasHelper. For each related formula it resolves the sub-formula
 * to change and the floater id that applies there. It then clears every IsFloater flag in that
 * scope, flags the chosen constraint and stores the floater id on the owning formula. While a
 * floater is set, it re-corrects the composition to 100 percent. Rounded weights are recalculated
 * once, after all related formulas are done.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

public class FormulaSetFloaterHelper
{
	private readonly IBestmixSharedBusinessServices _businessServices;

	public FormulaSetFloaterHelper(IBestmixSharedBusinessServices businessServices)
	{
		_businessServices = businessServices;
	}

	public async Task<ExecutedFormulaFunctionResult> FormulaSetFloater(Formula mainFormula, NorrorelTypedId floaterTypedId, bool isConcentrate, NorrorelTypedId parentFormulaTypedId = null)
	{
		// Without an explicit parent, the main formula itself is the starting point.
		parentFormulaTypedId ??= mainFormula.GetTypedId();
		NorrorelTypedId originalFloaterTypedId = floaterTypedId;
		RelatedFormulasHelper relatedFormulasHelper = CreateRelatedFormulasHelper.Create(_businessServices);
		List<(NorrorelTypedId formulaTypedId, bool isConcentrate, bool)> relatedFormulas = relatedFormulasHelper.DetermineRelatedFormulas(mainFormula, parentFormulaTypedId, isConcentrate, includeMySelf: true, includeClones: true);
		// Related materials, such as clones of a recipe floater, are looked up only for a non-null
		// floater that is not an ingredient; otherwise the original id is used everywhere.
		List<(NorrorelTypedId, bool, bool)> relatedMaterials = ((!(originalFloaterTypedId != null) || originalFloaterTypedId.IsIngredient()) ? null : relatedFormulasHelper.DetermineRelatedFormulas(mainFormula, originalFloaterTypedId, isConcentrate, includeMySelf: true, includeClones: true));
		ExecutedFormulaFunctionResult executedFormulaFunction = null;
		foreach (var (relatedFormulaTypedId, relatedIsConcentrate, _) in relatedFormulas)
		{
			ExecutedFormulaFunctionResult result = null;
			// The loop reuses the method's parameters, so floaterTypedId is reset to the original
			// each pass, and one pass's substitution does not leak into the next.
			parentFormulaTypedId = relatedFormulaTypedId;
			Formula selfOrSubFormula = mainFormula.GetSelfOrSubFormula(parentFormulaTypedId);
			isConcentrate = relatedIsConcentrate;
			floaterTypedId = originalFloaterTypedId;
			if (relatedMaterials != null)
			{
				// Inner join of the sub-formula's constraints with the related material ids. It
				// picks the first related id this sub-formula actually constrains, for example the
				// clone it uses, and falls back to the original id.
				floaterTypedId = selfOrSubFormula.MaterialConstraints.Join(relatedMaterials, (MaterialConstraint x) => x.MaterialTypedId, ((NorrorelTypedId typedId, bool, bool) x) => x.typedId, (MaterialConstraint _, (NorrorelTypedId typedId, bool, bool) y) => y.typedId).FirstOrDefault() ?? originalFloaterTypedId;
			}
			bool isMainFormula = FormulaHelper.IsMainFormula(mainFormula, selfOrSubFormula);
			Formula floaterFormula = (isMainFormula ? mainFormula : selfOrSubFormula);
			// Constraints are keyed by material id plus concentrate flag, so the same material as
			// concentrate and as non-concentrate are different constraints.
			MaterialConstraint materialConstraint = ((!(floaterTypedId == null)) ? selfOrSubFormula.MaterialConstraints.GetByDomainKey(new MaterialConstraint(floaterTypedId, isConcentrate).DomainKey) : null);
			// An enzyme, a concentrate constraint in the main formula itself, or the formula's own
			// concentrate recipe is not taken as floater; the floater already stored on the owning
			// formula is kept instead.
			if (materialConstraint != null && (materialConstraint.IsEnzyme || (ReferenceEquals(selfOrSubFormula, mainFormula) && materialConstraint.IsConcentrate) || (floaterTypedId.IsRecipeBase() && floaterTypedId.Id == selfOrSubFormula.ConcentrateRecipeId)))
			{
				floaterTypedId = ((!floaterFormula.FloaterId.HasValue) ? null : new NorrorelTypedId
				{
					Id = floaterFormula.FloaterId.Value,
					DomainTypeName = floaterFormula.FloaterTypeName
				});
				isConcentrate = floaterFormula.FloaterIsConcentrate;
				if (isConcentrate)
				{
					// A stored concentrate floater lives in the concentrate sub-formula, so the
					// constraint lookup moves there.
					selfOrSubFormula = mainFormula.IncludedSubFormulas.FirstOrDefault((RecipeBase x) => x.IsConcentrate);
				}
				materialConstraint = ((floaterTypedId == null) ? null : selfOrSubFormula.MaterialConstraints.GetByDomainKey(new MaterialConstraint(floaterTypedId, isConcentrate).DomainKey));
			}
			// Clearing every flag first leaves at most one flagged constraint in this formula.
			selfOrSubFormula.MaterialConstraints.ForEach(delegate(MaterialConstraint c)
			{
				c.IsFloater = false;
			});
			// When the main formula is formulated as concentrate, its constraints are split
			// between itself and the concentrate sub-formula, so the other side is cleared too.
			if (FormulaHelper.IsMainFormula(mainFormula, selfOrSubFormula) && mainFormula.FormulateAsConcentrate)
			{
				Formula otherFormula = ReferenceEquals(selfOrSubFormula, mainFormula) ? mainFormula.IncludedSubFormulas.FirstOrDefault((RecipeBase x) => x.IsConcentrate) : mainFormula;
				if (otherFormula != null)
				{
					otherFormula.MaterialConstraints.ForEach(delegate(MaterialConstraint c)
					{
						c.IsFloater = false;
					});
				}
			}
			if (materialConstraint != null)
			{
				materialConstraint.IsFloater = true;
			}
			mainFormula.SetChangedSubFormula(parentFormulaTypedId, notifyUserAboutChange: true);
			floaterFormula.FloaterId = floaterTypedId?.Id;
			floaterFormula.FloaterTypeName = floaterTypedId?.DomainTypeName;
			floaterFormula.FloaterIsConcentrate = isConcentrate;
			// With no floater stored, no 100 percent correction runs, and result stays null.
			if (floaterFormula.FloaterId.HasValue)
			{
				FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_businessServices);
				result = await formulaCalculateCompositionAmountsHelper.Correct100Percent(mainFormula, floaterFormula, executeAfterChangedComposition: true);
			}
			// The main formula's result always wins, even when null. Otherwise the first non-null
			// result from a related formula is kept.
			if (FormulaHelper.IsMainFormula(mainFormula, selfOrSubFormula))
			{
				executedFormulaFunction = result;
			}
			else if (executedFormulaFunction == null)
			{
				executedFormulaFunction = result;
			}
		}
		await new FormulaCalculateProductionPropertiesHelper(_businessServices, mainFormula, mainFormula).CalculateRoundedWeights((mainFormula as RecipeBase)?.ApplyProductionParameters);
		return executedFormulaFunction ?? new ExecutedFormulaFunctionResult(runEvaluationEquation: false);
	}
}
