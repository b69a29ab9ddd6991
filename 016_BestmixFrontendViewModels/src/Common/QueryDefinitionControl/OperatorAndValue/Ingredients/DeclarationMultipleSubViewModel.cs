/*
 * Lets a query filter on several allergens or origins at once. The declaration option given to the
 * constructor decides which list type and domain type the selection dialog uses. The choice is
 * kept as a DeclarationMultipleValueViewModel that is either all selected or a set of ids. Its ids
 * are copied into DeclarationSubModelIds, which Validate checks. Stored choices come back through
 * InitializeValues and new ones through SelectDomainsCommand, and both replace the whole
 * ValueModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;

[AddINotifyPropertyChangedInterface]
public class DeclarationMultipleSubViewModel : IIngredientDeclarationSubViewModel
{
	private readonly IDialogProvider _dialogProvider;
	private readonly IListObjectCache _listObjectCache;

	private DeclarationMultipleValueViewModel _valueModel;
	private IngredientDeclarationOption _declarationOption;

	public RelayCommand SelectDomainsCommand { get; }
	public int DeclarationSetId { get; set; }

	public List<int> DeclarationSubModelIds { get; set; }

	public NorrorelEnum Operator { get; set; }

	public double? Value { get; set; }

	public bool ValueHasErrors { get; private set; }

	/// <summary>
	/// The second argument is read as a selection type name, not an operator, and the value
	/// argument is ignored. For example, the All type name yields an all-selected model over the
	/// given ids, and an unknown name throws.
	/// </summary>
	public void InitializeValues(List<int> declarationOptionIds, string ingredientQueryTypeName, double? value = null)
	{
		var valueModel = ingredientQueryTypeName switch
		{
			_ when ingredientQueryTypeName == EntitiesSelectedQueryType.All.Name =>
				DeclarationMultipleValueViewModel.CreateAllSelected(declarationOptionIds),

			_ when ingredientQueryTypeName == EntitiesSelectedQueryType.EntityIds.Name =>
				DeclarationMultipleValueViewModel.CreateSomeSelected(declarationOptionIds, _listObjectCache, _declarationOption),

			_ => throw new ArgumentException("Unknown ingredientQueryTypeName: " + ingredientQueryTypeName)
		};

		ValueModel = valueModel;
	}

	public DeclarationMultipleSubViewModel(
		IDialogProvider dialogProvider,
		IListObjectCache listObjectCache,
		int declarationSetId,
		IngredientDeclarationOption declarationOption)
	{
		SelectDomainsCommand = new RelayCommand(SelectDomains);
		_dialogProvider = dialogProvider;
		_listObjectCache = listObjectCache;
		_declarationOption = declarationOption;

		DeclarationSetId = declarationSetId;
		// An empty some-selected model, so DeclarationSubModelIds starts as an empty list and
		// Validate reports an error until something is picked.
		ValueModel = DeclarationMultipleValueViewModel.CreateSomeSelected(new List<int>(), listObjectCache, _declarationOption);
	}

	public DeclarationMultipleValueViewModel ValueModel
	{
		get => _valueModel;
		set
		{
			if (Equals(_valueModel, value))
			{
				return;
			}

			_valueModel = value;

			// DeclarationSubModelIds is reassigned only here and by its public setter, so it stays
			// equal to the current model's ids.
			DeclarationSubModelIds = _valueModel.Ids;
		}
	}

	private async Task SelectDomains(object obj)
	{
		// Only the origin and allergen options have a list type; any other option throws when the
		// command runs.
		switch (_declarationOption.Name)
		{
			case nameof(IngredientDeclarationOption.DeclarationOrigins):
				await Select<ListOrigin>(domainTypeName: BestmixDomainType.Origin.Name);
				break;

			case nameof(IngredientDeclarationOption.DeclarationAllergens):
				await Select<ListAllergen>(domainTypeName: BestmixDomainType.Allergen.Name);
				break;

			default:
				throw new ArgumentException("Unsupported declaration option: " + _declarationOption.Name);
		}
	}

	private async Task Select<T>(string domainTypeName) where T : class, IListObject
	{
		// Saved selections and query definitions are offered only for this domain type and only
		// where the user has read permission.
		var selections = _listObjectCache
			.Get<ListSelection>()
			.Where(x => x.DomainTypeName == domainTypeName && x.HasReadPermission)
			.ToList();

		var queryDefinitions = _listObjectCache
			.Get<ListQueryDefinition>()
			.Where(x => x.DomainTypeName == domainTypeName && x.HasReadPermission)
			.ToList();

		var dlg = CreateSelectFormulasDialog<T>(selections, queryDefinitions);

		// A cancelled dialog leaves ValueModel unchanged.
		if (await _dialogProvider.ShowDialog(dlg))
		{
			var selectedIds = dlg.SelectedItems
				.Select(r => r.Id)
				.ToList();

			// A checked root folder is stored as all selected rather than as the ids picked at
			// that moment; a null FolderNavigation counts as not checked.
			if (dlg.SelectFromListViewModel.FolderNavigation?.RootFolderIsChecked ?? false)
			{
				ValueModel = DeclarationMultipleValueViewModel.CreateAllSelected(selectedIds);
			}
			else
			{
				ValueModel = DeclarationMultipleValueViewModel.CreateSomeSelected(selectedIds, _listObjectCache, _declarationOption);
			}
		}
	}

	private QueryDefinitionSelectEntityFromListDialogViewModel<T> CreateSelectFormulasDialog<T>(
		IEnumerable<ISelection> selections = null,
		IEnumerable<IQueryDefinition> queryDefinitions = null)
		where T : class, IListObject
	{
		var context = new SelectFromListContext<T>
		{
			HideFolderNavigationPane = false,
			HideSelectedItemsPane = false,
		};

		// An all-selected model carries no usable id list here, so every cached item of type T is
		// preselected instead.
		var preSelectedItemIds = !ValueModel.AllSelected
			? ValueModel.Ids
			: _listObjectCache.Get<T>().Select(x => x.Id);

		var dlg = new QueryDefinitionSelectEntityFromListDialogViewModel<T>(
			filter: null,
			selectContext: context,
			isLogicalOperatorVisible: false,
			preselectedIds: preSelectedItemIds,
			selections: selections,
			queryDefinitions: queryDefinitions,
			isMultiSelectMode: true);

		return dlg;
	}
	public void Validate()
	{
		ValueHasErrors = DeclarationSubModelIds.IsNullOrEmpty();
	}
}
