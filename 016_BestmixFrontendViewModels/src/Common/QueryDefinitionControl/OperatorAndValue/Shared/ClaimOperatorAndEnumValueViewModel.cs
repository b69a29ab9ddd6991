/*
 * Edits the claim part of a query-definition filter through three nested view models:
 * ClaimValueViewModel holds the claims picked in a selection dialog, ClaimPropertySubViewModel
 * chooses which claim status property to test once at least one claim is chosen, and
 * ClaimOperatorAndEnumValueViewModel holds the operator and status value for that property. Each
 * level creates its child lazily in a property setter and folds the child's HasErrors into its
 * own. Loading a saved filter runs top-down through InitializeFilter, and each parent sets its own
 * value first so that the child exists before it is initialized. ClaimValue pairs one claim with
 * its display text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Annotations;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using JetBrains.Annotations;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;

/// <summary>
/// Supports only the three claim status properties. A new instance starts with operator IsIn and
/// value Yes, chosen from the statuses offered for query definitions, so both error flags start
/// false.
/// </summary>
public class ClaimOperatorAndEnumValueViewModel : IClaimOperatorAndValueViewModel, INotifyPropertyChanged
{
	private ForeignKeyFilterOperator _operator;

	private NorrorelEnum _editValue;

	private NorrorelObservableCollection<NorrorelEnum> _values = new NorrorelObservableCollection<NorrorelEnum>();

	private bool _operatorHasErrors;

	private bool _valueHasErrors;

	public event PropertyChangedEventHandler PropertyChanged;

	public ForeignKeyFilterOperator Operator
	{
		get { return _operator; }
		set
		{
			if (Equals(_operator, value))
			{
				return;
			}

			_operator = value;
			OnPropertyChanged(nameof(OperatorName));
			OnPropertyChanged(nameof(Operator));
			// A null operator raises the error flag and any other value clears it. The flag setter
			// also raises HasErrors.
			OperatorHasErrors = value == null;
		}
	}

	public string OperatorName => Operator?.Name;

	/// <summary>
	/// Gives the chosen status's name, or null when no value is chosen.
	/// </summary>
	public object OperatorValue => EditValue?.Name;

	public ReadOnlyCollection<ForeignKeyFilterOperator> Operators { get; }

	public NorrorelEnum EditValue
	{
		get { return _editValue; }
		set
		{
			if (Equals(_editValue, value))
			{
				return;
			}

			_editValue = value;
			OnPropertyChanged(nameof(OperatorValue));
			OnPropertyChanged(nameof(EditValue));
			ValueHasErrors = value == null;
		}
	}

	public NorrorelObservableCollection<NorrorelEnum> Values
	{
		get { return _values; }
		private set
		{
			if (Equals(_values, value))
			{
				return;
			}

			_values = value;
			OnPropertyChanged(nameof(Values));
		}
	}

	public bool OperatorHasErrors
	{
		get { return _operatorHasErrors; }
		private set
		{
			if (_operatorHasErrors == value)
			{
				return;
			}

			_operatorHasErrors = value;
			OnPropertyChanged(nameof(HasErrors));
			OnPropertyChanged(nameof(OperatorHasErrors));
		}
	}

	public bool ValueHasErrors
	{
		get { return _valueHasErrors; }
		private set
		{
			if (_valueHasErrors == value)
			{
				return;
			}

			_valueHasErrors = value;
			OnPropertyChanged(nameof(HasErrors));
			OnPropertyChanged(nameof(ValueHasErrors));
		}
	}

	public bool HasErrors => OperatorHasErrors || ValueHasErrors;

	public ClaimOperatorAndEnumValueViewModel(ClaimValueProperty value)
	{
		Operator = ForeignKeyFilterOperator.IsIn;
		Operators = NorrorelEnum.GetAll<ForeignKeyFilterOperator>().ToReadOnlyCollection();
		// Any other property name throws NotSupportedException. ClaimPropertySubViewModel checks
		// for the same three names before it constructs this class.
		switch (value.Name)
		{
			case "Status":
			case "CalculatedStatus":
			case "DeclarationStatus":
				Values.AddRange(BestmixClaimStatus.GetAllForQueryDefinition());
				EditValue = BestmixClaimStatus.Yes;
				break;
			default:
				throw new NotSupportedException();
		}

		// Derives both flags again from the current values. With the defaults above, both end up
		// false.
		Validate();
	}

	public Task InitializeFilter(IClaimValueFilter filter)
	{
		// The operator comes from the stored operator name. If the lookup returns null, the
		// Operator setter marks the operator as in error.
		Operator = NorrorelEnum.GetByName<ForeignKeyFilterOperator>(filter.OperatorName);
		// All three status properties read the stored enum value as a BestmixClaimStatus. An
		// unknown property name throws.
		switch (filter.PropertyName)
		{
			case "Status":
				EditValue = NorrorelEnum.GetByName<BestmixClaimStatus>(filter.EnumValue);
				break;
			case "CalculatedStatus":
				EditValue = NorrorelEnum.GetByName<BestmixClaimStatus>(filter.EnumValue);
				break;
			case "DeclarationStatus":
				EditValue = NorrorelEnum.GetByName<BestmixClaimStatus>(filter.EnumValue);
				break;
			default:
				throw new NotSupportedException();
		}

		// Nothing here is awaited, so a completed task satisfies the asynchronous interface.
		return Task.CompletedTask;
	}

	public void Validate()
	{
		OperatorHasErrors = Operator == null;
		ValueHasErrors = EditValue == null;
	}

	protected void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}

/// <summary>
/// Chooses which claim status property the filter tests and owns the operator-and-value child for
/// that property.
/// </summary>
public class ClaimPropertySubViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
{
	private ClaimValueProperty _property;

	private IReadOnlyCollection<ClaimValueProperty> _properties;

	private IClaimOperatorAndValueViewModel _operatorAndValueViewModel;

	private bool _operatorHasErrors;

	public event PropertyChangedEventHandler PropertyChanged;

	public IReadOnlyCollection<ClaimValueProperty> Properties
	{
		get { return _properties; }
		private set
		{
			if (Equals(_properties, value))
			{
				return;
			}

			_properties = value;
			OnPropertyChanged(nameof(Properties));
		}
	}

	public IClaimOperatorAndValueViewModel OperatorAndValueViewModel
	{
		get { return _operatorAndValueViewModel; }
		private set
		{
			if (Equals(_operatorAndValueViewModel, value))
			{
				return;
			}

			_operatorAndValueViewModel = value;
			OnPropertyChanged(nameof(HasErrors));
			OnPropertyChanged(nameof(OperatorAndValueViewModel));
		}
	}

	public ClaimValueProperty Property
	{
		get { return _property; }
		set
		{
			if (Equals(_property, value))
			{
				return;
			}

			_property = value;
			OnPropertyChanged(nameof(Property));
			OperatorHasErrors = value == null;
			if (value != null)
			{
				// The child is created only when none exists. Switching between the three status
				// properties therefore keeps the current operator and value, and any other name
				// leaves the child as it is.
				if ((value.Name == "Status" || value.Name == "CalculatedStatus" || value.Name == "DeclarationStatus") && OperatorAndValueViewModel == null)
				{
					OperatorAndValueViewModel = new ClaimOperatorAndEnumValueViewModel(value);
				}
			}
			else
			{
				// Clearing the property discards the child, which also makes HasErrors true.
				OperatorAndValueViewModel = null;
			}
		}
	}

	public bool OperatorHasErrors
	{
		get { return _operatorHasErrors; }
		private set
		{
			if (_operatorHasErrors == value)
			{
				return;
			}

			_operatorHasErrors = value;
			OnPropertyChanged(nameof(HasErrors));
			OnPropertyChanged(nameof(OperatorHasErrors));
		}
	}

	/// <summary>
	/// A missing child counts as an error. This happens, for example, after choosing a property
	/// outside the three status names.
	/// </summary>
	public bool HasErrors => OperatorHasErrors || OperatorAndValueViewModel == null || OperatorAndValueViewModel.HasErrors;

	public ClaimPropertySubViewModel(BestmixQueryDefinitionType queryType)
	{
		// Product and recipe queries default to DeclarationStatus with the formula property list,
		// and every other query type defaults to Status with the ingredient list. Setting Property
		// here already creates the child.
		if (queryType == BestmixQueryDefinitionType.ProductQueryDefinition || queryType == BestmixQueryDefinitionType.RecipeQueryDefinition)
		{
			Property = ClaimValueProperty.DeclarationStatus;
			Properties = ClaimValueProperty.GetAllInOrderForFormula();
		}
		else
		{
			Property = ClaimValueProperty.Status;
			Properties = ClaimValueProperty.GetAllInOrderForIngredient();
		}
	}

	public async Task InitializeFilter(IClaimValueFilter filter)
	{
		// On an instance built by the constructor, the child already exists and is kept. The next
		// call then overwrites the child's operator and value from the filter.
		Property = NorrorelEnum.GetByName<ClaimValueProperty>(filter.PropertyName);
		if (OperatorAndValueViewModel != null)
		{
			await OperatorAndValueViewModel.InitializeFilter(filter);
		}
	}

	public void Validate()
	{
		OperatorHasErrors = Property == null;
		OperatorAndValueViewModel?.Validate();
	}

	protected void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}

/// <summary>
/// Pairs a claim, which may be null, with the text shown for it.
/// </summary>
public class ClaimValue : INotifyPropertyChanged
{
	private ListClaim _claim;

	private string _displayText;

	public event PropertyChangedEventHandler PropertyChanged;

	public ListClaim Claim
	{
		get { return _claim; }
		set
		{
			if (Equals(_claim, value))
			{
				return;
			}

			_claim = value;
			OnPropertyChanged(nameof(Claim));
		}
	}

	public string DisplayText
	{
		get { return _displayText; }
		private set
		{
			if (string.Equals(_displayText, value, StringComparison.Ordinal))
			{
				return;
			}

			_displayText = value;
			OnPropertyChanged(nameof(DisplayText));
		}
	}

	public ClaimValue([CanBeNull] ListClaim claim)
	{
		SetClaim(claim);
	}

	private void SetClaim([CanBeNull] ListClaim claim)
	{
		Claim = claim;
		// Without a claim, the text is the translated entity-selection label with the claim type
		// as a lower-cased parameter. Only SetClaim refreshes DisplayText; assigning Claim
		// directly keeps the old text.
		DisplayText = claim == null
			? NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(BestmixDomainType.Claim).TokenTranslatedValue
			: Claim.DisplayValue;
	}

	public override string ToString()
	{
		return DisplayText;
	}

	protected void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}

/// <summary>
/// Lets the user pick claims through a dialog and, once at least one claim is chosen, offers the
/// property, operator and value to filter on.
/// </summary>
public class ClaimValueViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
{
	private readonly IDialogProvider _dialogProvider;
	private readonly IListObjectCache _listObjectCache;
	private readonly BestmixQueryDefinitionType _queryType;
	private ClaimPropertySubViewModel _claimPropertySubViewModel;
	private bool _valueHasErrors;
	private SelectedEntitiesValueViewModel _value;

	public event PropertyChangedEventHandler PropertyChanged;

	public RelayCommand SelectClaimCommand { get; }

	public ClaimPropertySubViewModel ClaimPropertySubViewModel
	{
		get { return _claimPropertySubViewModel; }
		set
		{
			if (Equals(_claimPropertySubViewModel, value))
			{
				return;
			}

			_claimPropertySubViewModel = value;
			OnPropertyChanged(nameof(HasErrors));
			OnPropertyChanged(nameof(ClaimPropertySubViewModel));
		}
	}

	public bool ValueHasErrors
	{
		get { return _valueHasErrors; }
		set
		{
			if (_valueHasErrors == value)
			{
				return;
			}

			_valueHasErrors = value;

			OnPropertyChanged(nameof(HasErrors));
			OnPropertyChanged(nameof(ValueHasErrors));
		}
	}

	public bool HasErrors => ValueHasErrors || ClaimPropertySubViewModel == null || ClaimPropertySubViewModel.HasErrors;

	public ClaimValueViewModel(IDialogProvider dialogProvider, BestmixQueryDefinitionType queryType, IListObjectCache listObjectCache)
	{
		_dialogProvider = dialogProvider;
		_queryType = queryType;
		_listObjectCache = listObjectCache;
		SelectClaimCommand = new RelayCommand(SelectClaims);

		// _queryType must already be assigned at this point, because the Value setter may build a
		// ClaimPropertySubViewModel from it. The empty selection leaves ValueHasErrors true and no
		// sub view model.
		Value = CreateSelectedEntitiesValueViewModel(new List<ListClaim>());
	}

	public async Task InitializeFilter(IClaimValueFilter filter)
	{
		// A filter without claim ids leaves the view model in its empty state, which is in error.
		if (filter.ClaimIds.IsNullOrEmpty())
		{
			return;
		}
		var listClaims = _listObjectCache.Get<ListClaim>(filter.ClaimIds);
		// Setting Value first creates the sub view model for a non-empty selection, so the call
		// below can pass the filter down to it.
		Value = CreateSelectedEntitiesValueViewModel(listClaims);
		if (ClaimPropertySubViewModel != null)
		{
			await ClaimPropertySubViewModel.InitializeFilter(filter);
		}
	}
	private async Task SelectClaims(object commandParameter)
	{
		var dialog = CreateSelectEntityDialog();
		await ShowSelectEntityFromListDialog(dialog);
	}

	private QueryDefinitionSelectEntityFromListDialogViewModel<ListClaim> CreateSelectEntityDialog()
	{
		// The dialog grid hides the modified-by and modified-on columns.
		var context = new SelectFromListContext<ListClaim>
		{
			GridOptions = new SelectGridOptions().WithExcludeHeaders(NorrorelTranslateToken.Field_ModifiedBy, NorrorelTranslateToken.Field_ModifiedOn)
		};

		// Passes the ids of the current selection to the dialog.
		return new QueryDefinitionSelectEntityFromListDialogViewModel<ListClaim>(null,
			context, false, Value.SelectedIds);
	}

	private async Task ShowSelectEntityFromListDialog(QueryDefinitionSelectEntityFromListDialogViewModel<ListClaim> dialog)
	{
		var updated = await _dialogProvider.ShowDialog(dialog);
		// Only a true dialog result replaces the selection. Otherwise the previous Value and its
		// error state stay as they were.
		if (updated)
		{
			Value = CreateSelectedEntitiesValueViewModel(dialog.SelectedItems);
		}
	}

	private SelectedEntitiesValueViewModel CreateSelectedEntitiesValueViewModel(
		IEnumerable<ListClaim> selectedListObjects,
		NorrorelTranslateToken overrideDisplayToken = null)
	{
		// Selected claims are joined with the Or operator. No caller here passes
		// overrideDisplayToken.
		return new SelectedEntitiesValueViewModel(FilterLogicalOperator.Or, selectedListObjects, BestmixDomainType.Claim.ListObjectType, overrideDisplayToken);
	}

	public SelectedEntitiesValueViewModel Value
	{
		get { return _value; }
		private set
		{
			if (Equals(_value, value))
			{
				return;
			}

			_value = value;
			OnPropertyChanged(nameof(Value));
			// A selection with at least one claim clears the value error; an empty one sets it.
			ValueHasErrors = !value.SelectedIds.IsNotNullOrEmpty();
			// The sub view model is created once, on the first non-empty selection. It is kept if
			// the selection later becomes empty, and ValueHasErrors covers that case.
			if (ClaimPropertySubViewModel == null)
			{
				ClaimPropertySubViewModel = value.SelectedIds.IsNotNullOrEmpty() ? new ClaimPropertySubViewModel(_queryType) : null;
			}
		}
	}

	public void Validate()
	{
		// ValueHasErrors is not recomputed here, because the Value setter keeps it current.
		ClaimPropertySubViewModel?.Validate();
	}

	protected void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
