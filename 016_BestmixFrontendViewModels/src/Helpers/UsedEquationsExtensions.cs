/*
 * Collects the equations a domain object refers to, as a list of ListEquation with nulls removed.
 * The IDomainObject overload dispatches on the runtime type to a per-type overload. Each per-type
 * overload gathers that type's equation properties and strips nulls through ToListWithoutNulls,
 * and unmatched types yield an empty list.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class UsedEquationsExtensions
{
    public static List<ListEquation> GetUsedEquations(this IDomainObject domainObject)
    {
        // The first matching arm wins, so the order of the arms matters if any of these types
        // derive from one another.
        return domainObject switch
        {
            FormulaTemplate template => GetUsedEquations(template),
            ProductionOrderTemplate template => GetUsedEquations(template),
            ProductMasterTemplate template => GetUsedEquations(template),
            IngredientTemplate template => GetUsedEquations(template),
            FormulaProjectTemplate template => GetUsedEquations(template),
            Ingredient template => GetUsedEquations(template),
            Configuration template => GetUsedEquations(template),
            _ => []
        };
	}

	public static List<ListEquation> GetUsedEquations(this Ingredient ingredient)
	{
		return ToListWithoutNulls([
			ingredient.Equation
			]);
	}

	public static List<ListEquation> GetUsedEquations(this FormulaTemplate template)
	{
		// The result follows the listed order: evaluation, financial, optimization, then
		// requirements, with any null left out.
		return ToListWithoutNulls([
			template.EvaluationEquation,
			template.FinancialEquation,
            template.OptimizationEquation,
			template.RequirementsEquation,
			]);
	}

	public static List<ListEquation> GetUsedEquations(this FormulaProjectTemplate template)
	{
		return ToListWithoutNulls([
			template.Equation
			]);
	}

	public static List<ListEquation> GetUsedEquations(this ProductMasterTemplate template)
	{
		return ToListWithoutNulls([
			template.EvaluationEquation,
			template.FinancialEquation,
			template.RequirementsEquation,
			]);
	}

    public static List<ListEquation> GetUsedEquations(this ProductionOrderTemplate template)
    {
        return ToListWithoutNulls([
            template.Equation
            ]);
    }

	public static List<ListEquation> GetUsedEquations(this IngredientTemplate template)
	{
		return ToListWithoutNulls([
			template.Equation
			]);
	}

	public static List<ListEquation> GetUsedEquations(this Configuration configuration)
	{
		var equationCollections = configuration.Selections;
		// Only the five selection collections whose domain type is Equation contribute; their
		// objects are flattened, cast and deduplicated by ListEquation's default equality. The
		// settings' ingredient equation is appended after that deduplication, so it can appear
		// twice if it is also selected. A null Settings or a null equation is dropped.
		return ToListWithoutNulls([.. new[] 
		{ 
			equationCollections.ObjectCollection1,
			equationCollections.ObjectCollection2,
			equationCollections.ObjectCollection3,
			equationCollections.ObjectCollection4,
			equationCollections.ObjectCollection5
		}.Where(x => x.DomainTypeName == BestmixDomainType.Equation.Name)
		.SelectMany(x => x.ListObjects)
		.Cast<ListEquation>()
		.Distinct(),
			configuration.Settings?.IngredientEquation
			]);
	}

	private static List<ListEquation> ToListWithoutNulls(params ListEquation[] equations)
	{
		// Keeps the input order; an empty input gives an empty list.
		return [.. equations.Where(x => x != null)];
	}
}
