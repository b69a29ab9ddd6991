/*
 * A filter row for one declaration ingredient in a query definition. It picks a single ingredient
 * from the cached list for one declaration set, then pairs it with an operator and an optional
 * percentage value. The constructor selects the first operator and starts loading the cache. A
 * grid lookup or InitializeValues then sets DeclarationIngredient, Operator and Value, and their
 * setters keep IsNumeric and the error flags in step. Validate sets all three error flags for the
 * view, and DeclarationSubModelIds reports the chosen ingredient as a list of zero or one id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;

[AddINotifyPropertyChangedInterface]
public class DeclarationIngredientSubViewModel : IIngredientDeclarationSubViewModel
{
	private double? _value;
	private NorrorelEnum _operator;
	private ListDeclarationIngredient _declarationIngredient;
	private IListObjectCache _listObjectCache;

	public DeclarationIngredientSubViewModel(
		IListObjectCache listObjectCache,
		int declarationSetId)
	{
		_listObjectCache = listObjectCache;

		DeclarationSetId = declarationSetId;

		DeclarationIngredientContext = BuildDeclarationIngredientContext();

		// The two assignment operators come first, so First() below picks Assigned; IsNumeric
		// starts false and the value field stays null.
		var operators = new List<NorrorelEnum>
		{
			AssignementFilterOperator.Assigned,
			AssignementFilterOperator.NotAssigned,
		};
		operators.AddRange(NorrorelEnum.GetAll<NumericFilterOperator>());

		Operators = operators.ToReadOnlyCollection();
		Operator = Operators.First();

		// The returned task is not awaited, so the constructor finishes before the list is filled;
		// the list appears once the cache load completes.
		LoadListDeclarationIngredients();

		ActivateCommand = new RelayCommand(Load);

		DeclarationDecimals = 2;
	}

	private async Task LoadListDeclarationIngredients()
	{
		using (new WaitCursor().CreateWaitCursor())
		{
			await _listObjectCache.CacheListObjects<ListDeclarationIngredient>();
			// This runs after the cache is filled, so the filter below sees the loaded items.
			Load(null);
		}
	}

	/// <summary>
	/// The list is rebuilt in place, not replaced, because the grid reads this same collection
	/// through DynamicItems.
	/// </summary>
	private void Load(object commandParameter)
	{
		ListDeclarationIngredients.Clear();

		// Only ingredients of this view model's DeclarationSetId are shown; other sets in the
		// cache are skipped.
		ListDeclarationIngredients.AddRange(_listObjectCache
			.Get<ListDeclarationIngredient>()
			.Where(x => x.DeclarationSetId == DeclarationSetId));
	}

	private NorrorelGridContext<ListDeclarationIngredient> BuildDeclarationIngredientContext()
	{
		var dataContext = new NorrorelGridContext<ListDeclarationIngredient>
		{
			ShowAutoFilterRow = false,
			ShowColumnHeaders = false,
			ShowGridLines = false,
			IsMultiSelect = false,
			AlternateRowColor = NorrorelColor.None,
			LookupDisplayMember = "DisplayValue",
		};

		dataContext.AddFieldLabel(BestmixToken.Field_DeclarationIngredients, x => x.DisplayValue).WithWidthInStars(1);
		// Picking a row in the lookup is the grid's path into the DeclarationIngredient setter.
		dataContext.WithSelectFromListButton(x =>
		{
			DeclarationIngredient = x;
			return Task.CompletedTask;
		});

		dataContext.DynamicItems = () => ListDeclarationIngredients;

		dataContext.WatermarkToken = BestmixToken.UiLabel_SelectDeclarationIngredient;

		return dataContext;
	}
	public void InitializeValues(List<int> declarationIngredientIds, string operatorName, double? value)
	{
		// Zero or several ids leave the current state untouched, because this row holds exactly
		// one ingredient.
		if (declarationIngredientIds.Count is not 1)
		{
			return;
		}

		// This finds nothing if the list has not loaded yet; the setter then ignores the null and
		// keeps any earlier selection.
		var declarationIngredient = ListDeclarationIngredients.FirstOrDefault(x => x.Id == declarationIngredientIds[0]);

		DeclarationIngredient = declarationIngredient;
		// Value is set before Operator, so an assignment operator named here clears the value
		// again.
		Value = value;
		Operator = Operators.FirstOrDefault(x => x.Name == operatorName);
	}
	public void Validate()
	{
		LookUpHasErrors = DeclarationIngredient is null;
		// A missing value counts as an error only for numeric operators, since Assigned and
		// NotAssigned take no value.
		ValueHasErrors = Value is null && IsNumeric;
		OperatorHasErrors = OperatorVisible && Operator is null;
	}

	public bool LookUpHasErrors { get; private set; }
	public bool ValueHasErrors { get; private set; }
	public bool OperatorHasErrors { get; private set; }

	public ICommand ActivateCommand { get; }

	public bool OperatorVisible { get; private set; }
	public int DeclarationDecimals { get; }

	public IReadOnlyCollection<NorrorelEnum> Operators { get; set; }

	public NorrorelEnum Operator
	{
		get => _operator;
		set
		{
			if (Equals(_operator, value))
			{
				return;
			}

			_operator = value;

			// For example, choosing NotAssigned makes IsNumeric false and drops any entered value,
			// so no stale number travels with a value-less filter.
			IsNumeric = _operator != AssignementFilterOperator.NotAssigned
						&& _operator != AssignementFilterOperator.Assigned;

			if (!IsNumeric)
			{
				Value = null;
			}

			OperatorHasErrors = false;
		}
	}
	public double? Value
	{
		get => _value;
		set
		{
			if (_value == value)
			{
				return;
			}

			_value = value;

			// Recomputed here so the error disappears as soon as a value is typed.
			ValueHasErrors = value is null && IsNumeric;
		}
	}

	public bool IsNumeric { get; set; }
	public NorrorelTranslateToken Percentage => BestmixToken.UiLabel_Percent;

	public ListDeclarationIngredient DeclarationIngredient
	{
		get => _declarationIngredient;
		set
		{
			if (Equals(_declarationIngredient, value))
			{
				return;
			}

			// A null is ignored, so once an ingredient is chosen it can be replaced but not
			// cleared.
			if (value is not null)
			{
				_declarationIngredient = value;
				OperatorVisible = true;
				LookUpHasErrors = false;
			}
		}
	}

	public ObservableCollection<ListDeclarationIngredient> ListDeclarationIngredients { get; } = new();

	public NorrorelGridContext<ListDeclarationIngredient> DeclarationIngredientContext { get; set; }

	public int DeclarationSetId { get; set; }

	/// <summary>
	/// A new list is built on each read, so changing the result does not change the selection.
	/// </summary>
	public List<int> DeclarationSubModelIds
	{
		get
		{
			if (DeclarationIngredient is null)
			{
				return new List<int>();
			}

			var ids = new List<int>(capacity: 1);
			ids.Add(DeclarationIngredient.Id);
			return ids;
		}
	}
}
