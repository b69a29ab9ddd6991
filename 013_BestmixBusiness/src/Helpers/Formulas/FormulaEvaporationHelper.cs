/*
 * Writes a formula's evaporation values and can then recalculate the formula. The percentage
 * values are stored as given and again as fractions, and the on-top display values are cleared
 * when the evaporation method does not evaporate. The evaporation factor is set only when a
 * formula cache is present, and the recalculation runs only in that case too.
 */
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Threading.Tasks;
namespace Bestmix.Business.Helpers.Formulas;
public class FormulaEvaporationHelper
{
	private readonly IBestmixSharedBusinessServices _businessServices;

	public FormulaEvaporationHelper(IBestmixSharedBusinessServices businessServices)
	{
		_businessServices = businessServices;
	}

	public async Task SetEvaporation(Formula formula, double? visualEvaporation, double? visualEvaporationTill, bool calculate, bool setEntityEvaporation = true)
	{
		if (setEntityEvaporation)
		{
			formula.VisualEvaporationOnTop.VisualValue = (formula.VisualEvaporation = visualEvaporation);
			formula.VisualEvaporationTillOnTop.VisualValue = (formula.VisualEvaporationTill = visualEvaporationTill);
			// The visual values are percentages, so 12.5 becomes 0.125; null stays null.
			formula.Evaporation = visualEvaporation / 100.0;
			formula.EvaporationTill = visualEvaporationTill / 100.0;
		}
		if (!BestmixFormulaEvaporationMethod.Evaporate(formula.EvaporationMethodName))
		{
			formula.VisualEvaporationOnTop.VisualValue = null;
			formula.VisualEvaporationTillOnTop.VisualValue = null;
		}
		FormulaHelper formulaHelper = new FormulaHelper(_businessServices);
		if (formula.FormulaRelatedData?.FormulaCache != null)
		{
			await formulaHelper.SetEvaporationFactor(formula, formula, formula.FormulaRelatedData.FormulaCache, true, true);
		}
		else
		{
			// Without a formula cache the factor cannot be set, so a recalculation request is
			// dropped as well.
			calculate = false;
		}
		// The ingredients cache is cleared in every case, even when no recalculation runs.
		formula.IngredientsCache = null;
		if (calculate)
		{
			await formulaHelper.AfterChangedComposition(formula, false, false, false);
		}
	}
}
