/*
 * Builds a per-ingredient price row from a CompositionRow, copying its identifiers, constraint,
 * value and status once at construction. Ingredient, formula and price list objects are not stored
 * on the row; each property access looks them up through GetListObject by the copied ids. The
 * formula resolved for the row depends on where the ingredient sits: its parent formula, or a
 * recipe for a top-level concentrate. Read-only flags for the two price fields follow from the
 * ingredient's price base.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas;

public class AskPriceRow : OverwritableObjectWithListObjects
{
	/// <summary>
	/// The row snapshots the composition row, so later changes to compositionRow do not reach it;
	/// concentrateRecipeId matters only for top-level concentrates.
	/// </summary>
	public AskPriceRow(CompositionRow compositionRow, int? concentrateRecipeId)
	{
		IngredientTypedId = compositionRow.MaterialTypedId;
		IsConcentrate = compositionRow.IsConcentrate;
		MaterialConstraint = compositionRow.MaterialConstraint;
		CompositionValue = compositionRow.CompositionValue;

		IsTopLevel = compositionRow.IsTopLevel;
		ParentFormulaTypedId = compositionRow.ParentFormulaTypedId;

		IngredientPriceListId = compositionRow.IngredientPricelistId.Value;

		ConcentrateRecipeId = concentrateRecipeId;

		Status = compositionRow?.Status?.DescriptionOrNoDescription;
	}

	public NorrorelTypedId IngredientTypedId { get; private set; }
	private int Id => IngredientTypedId.Id;

	public ListIngredient Ingredient => GetIngredientFromCache(Id);

	public String PriceBaseName => Ingredient?.PriceBaseName;

	private ListIngredient GetIngredientFromCache(int id)
	{
		return GetListObject(BestmixDomainType.Ingredient.ListObjectType, id) as ListIngredient;
	}

	public Boolean IsConcentrate { get; private set; }

	public MaterialConstraint MaterialConstraint { get; private set; }
	public CompositionValue CompositionValue { get; private set; }

	private Boolean IsTopLevel { get; set; }

	public NorrorelTypedId ParentFormulaTypedId { get; set; }

	private int? ConcentrateRecipeId { get; set; }

	public IListFormula Formula
	{
		get
		{
			var formulaTypedId = FormulaTypedId;

			return formulaTypedId != null ? GetFormulaFromCache(formulaTypedId) : null;
		}
	}

	/// <summary>
	/// Nested rows use their parent formula; a top-level concentrate maps to a Recipe id, and any
	/// other top-level row has no formula. Example: IsTopLevel true, IsConcentrate true,
	/// ConcentrateRecipeId 42 gives Recipe 42.
	/// </summary>
	private NorrorelTypedId FormulaTypedId
	{
		get
		{
			if (!IsTopLevel)
				return ParentFormulaTypedId;

			if (!IsConcentrate)
				return null;

			return new NorrorelTypedId
			{
				Id = ConcentrateRecipeId ?? default,
				DomainTypeName = BestmixDomainType.Recipe.Name
			};
		}
	}

	private IListFormula GetFormulaFromCache(NorrorelTypedId formulaTypedId)
	{
		return GetListObject(formulaTypedId.DomainType.ListObjectType, formulaTypedId.Id) as IListFormula;
	}

	/// <summary>
	/// Each is null when there is no formula or the formula lacks the site or customer interface.
	/// </summary>
	public String FormulaSite => (Formula as IHasSite)?.Site.DescriptionOrNoDescription;
	public String FormulaCustomer => (Formula as IHasCustomer)?.Customer.DescriptionOrNoDescription;

	public String Status { get; set; }

	int IngredientPriceListId { get; set; }

	public ListIngredientPricelist IngredientPriceList => GetListObject<ListIngredientPricelist>(IngredientPriceListId);

	/// <summary>
	/// The field is editable only when the ingredient's price base name equals OnDryMatter's name.
	/// </summary>
	public Boolean IsPriceOnDryMatterReadOnly =>
		PriceBaseName != BestmixPriceBase.OnDryMatter.Name;

	public Boolean IsPriceOnPercentDryMatterReadOnly =>
		PriceBaseName != BestmixPriceBase.OnPercentDryMatter.Name;
}

/// <summary>
/// Observable collection of AskPriceRow items, which can start empty or be filled from a sequence
/// through AddRange.
/// </summary>
public class AskPriceRowCollection : NorrorelObservableCollection<AskPriceRow>
{
	public AskPriceRowCollection()
	{
	}

	public AskPriceRowCollection(IEnumerable<AskPriceRow> items)
	{
		AddRange(items);
	}
}
