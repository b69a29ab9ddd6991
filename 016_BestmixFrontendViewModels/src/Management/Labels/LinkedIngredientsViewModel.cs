/*
 * Shows, for each declaration ingredient of a declaration set, the ingredients linked to it, and
 * in dialog mode lets the user edit, add and remove those links. OnInitialized builds a navigation
 * list of declaration ingredients, two grid contexts that both read the one
 * IngredientDeclarationRows collection through their own filters, and either an edit button or
 * add/actions buttons depending on Origin. Picking a declaration ingredient loads the rows from
 * the server once, then narrows the linked grid to that declaration ingredient, and picking a row
 * narrows the second grid to that ingredient and refreshes the total percentage. Edits flag rows,
 * and removals are held in RemovedRows and RowsToRemoveByIngredientId. BeforeSave validates,
 * SaveLinkedIngredients sends the changes, UpdateChangesAfterSave brings keys and original values
 * in line with the result, and ClearPendingChanges reverts everything instead.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.DeclarationSets;
using Bestmix.Domain.FunctionArguments.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

/// <summary>
/// ViewModel to display the linked ingredients and edit the relationship between ingredients of a <see cref="DeclarationSet"/>.
/// </summary>
public class LinkedIngredientsViewModel : ViewModelBase
{
	#region Properties

	/// <summary>
	/// Fixed for the lifetime of the view model: Tab builds a read-only layout with an edit button,
	/// Dialog builds editable columns plus add and remove buttons.
	/// </summary>
	public ViewModelOrigin Origin { get; }

	/// <summary>
	/// Read while the grid contexts are being built, so it decides once which columns are editable.
	/// </summary>
	public bool CanEdit => Origin is ViewModelOrigin.Dialog;

	/// <summary>
	/// Gets the original selected declaration ingredient.
	/// </summary>
	public DeclarationIngredient OriginalSelectedDeclarationIngredient
	{
		get => this.originalSelectedDeclarationIngredient;
		private set
		{
			if (Equals(this.originalSelectedDeclarationIngredient, value))
			{
				return;
			}

			this.originalSelectedDeclarationIngredient = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Used only by DetermineIndex to choose which navigation item starts selected; set from the
	/// second constructor and, on each activation, copied from the current selection so a rebuilt
	/// navigation keeps the user's place.
	/// </summary>
	private DeclarationIngredient originalSelectedDeclarationIngredient;

	/// <summary>
	/// Rebuilt on every activation so its preselected index follows
	/// OriginalSelectedDeclarationIngredient; each item's callback runs
	/// SelectDeclarationIngredient.
	/// </summary>
	public NorrorelNavigationItemCollection DeclarationIngredientsNavigation
	{
		get => this.declarationIngredientsNavigation;
		set
		{
			if (Equals(this.declarationIngredientsNavigation, value))
			{
				return;
			}

			this.declarationIngredientsNavigation = value;
			OnPropertyChanged();
		}
	}

	private NorrorelNavigationItemCollection declarationIngredientsNavigation;

	/// <summary>
	/// Shows only the rows of the selected declaration ingredient, through
	/// LinkedIngredientsContextFilter; the setter also raises CanEditLinkedIngredient because that
	/// property reads this context's selection.
	/// </summary>
	public NorrorelGridContext<IngredientDeclarationRow> LinkedIngredientsGridContext
	{
		get => this.linkedIngredientsGridContext;
		set
		{
			if (Equals(this.linkedIngredientsGridContext, value))
			{
				return;
			}

			this.linkedIngredientsGridContext = value;
			OnPropertyChanged(nameof(this.CanEditLinkedIngredient));
			OnPropertyChanged();
		}
	}

	private NorrorelGridContext<IngredientDeclarationRow> linkedIngredientsGridContext;

	/// <summary>
	/// Gets or sets the context based on the <see cref="DeclarationIngredient"/> to edit.
	/// </summary>
	public NorrorelGridContext<IngredientDeclarationRow> IngredientDeclarationGridContext
	{
		get => this.ingredientDeclarationGridContext;
		set
		{
			if (Equals(this.ingredientDeclarationGridContext, value))
			{
				return;
			}

			this.ingredientDeclarationGridContext = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Backs the second grid, which shows every row of the ingredient selected in the linked grid,
	/// whatever its declaration ingredient; apart from the percentage in dialog mode, its columns
	/// are read-only.
	/// </summary>
	private NorrorelGridContext<IngredientDeclarationRow> ingredientDeclarationGridContext;

	/// <summary>
	/// Only filled when Origin is Tab; its single button opens the linked-ingredient edit dialog.
	/// </summary>
	public NorrorelMenuItemCollection EditButton
	{
		get => this.editButton;
		set
		{
			if (Equals(this.editButton, value))
			{
				return;
			}

			this.editButton = value;
			OnPropertyChanged();
		}
	}

	private NorrorelMenuItemCollection editButton;

	/// <summary>
	/// Only filled when Origin is Dialog: a plus flyout for adding ingredients and an actions
	/// button that reuses the linked grid's context menu.
	/// </summary>
	public NorrorelMenuItemCollection LinkedIngredientsButtons
	{
		get => this.linkedIngredientsButtons;
		set
		{
			if (Equals(this.linkedIngredientsButtons, value))
			{
				return;
			}

			this.linkedIngredientsButtons = value;
			OnPropertyChanged();
		}
	}

	private NorrorelMenuItemCollection linkedIngredientsButtons;

	/// <summary>
	/// Removed rows grouped by ingredient id and sent as-is to UpdateLinkedIngredients; any entry
	/// makes HasChanges and HasPendingChanges true. RemoveLinkedIngredients adds to the existing
	/// dictionary in place, so only assigning a new dictionary raises HasChanges from here.
	/// </summary>
	public Dictionary<int, List<IngredientDeclarationRow>> RowsToRemoveByIngredientId
	{
		get => this.rowsToRemoveByIngredientId;
		set
		{
			if (Equals(this.rowsToRemoveByIngredientId, value))
			{
				return;
			}

			this.rowsToRemoveByIngredientId = value;
			OnPropertyChanged(nameof(this.HasChanges));
			OnPropertyChanged();
		}
	}

	private Dictionary<int, List<IngredientDeclarationRow>> rowsToRemoveByIngredientId = new Dictionary<int, List<IngredientDeclarationRow>>();

	/// <summary>
	/// The single row collection both grids read through DynamicItems; each grid's fixed filter
	/// decides which rows it shows. Replacing it changes the percentage sum, hence the extra
	/// notifications.
	/// </summary>
	public NorrorelObservableCollection<IngredientDeclarationRow> IngredientDeclarationRows
	{
		get => this.ingredientDeclarationRows;
		set
		{
			if (Equals(this.ingredientDeclarationRows, value))
			{
				return;
			}

			this.ingredientDeclarationRows = value;
			OnPropertyChanged(nameof(this.TotalPercentage));
			OnPropertyChanged(nameof(this.TotalPercentageToken));
			OnPropertyChanged("WarningImageIsVisible");
			OnPropertyChanged(nameof(this.HasChanges));
			OnPropertyChanged();
		}
	}

	private NorrorelObservableCollection<IngredientDeclarationRow> ingredientDeclarationRows = new NorrorelObservableCollection<IngredientDeclarationRow>();

	/// <summary>
	/// Keeps the removed row objects so ClearPendingChanges can put them back into
	/// IngredientDeclarationRows.
	/// </summary>
	public List<IngredientDeclarationRow> RemovedRows
	{
		get => this.removedRows;
		set
		{
			if (Equals(this.removedRows, value))
			{
				return;
			}

			this.removedRows = value;
			OnPropertyChanged();
		}
	}

	private List<IngredientDeclarationRow> removedRows = new List<IngredientDeclarationRow>();

	/// <summary>
	/// Set at the end of SelectDeclarationIngredient from the matching instance in DeclarationSet.
	/// </summary>
	public NorrorelTranslateToken SelectedDeclarationIngredientToken
	{
		get => this.selectedDeclarationIngredientToken;
		set
		{
			if (Equals(this.selectedDeclarationIngredientToken, value))
			{
				return;
			}

			this.selectedDeclarationIngredientToken = value;
			OnPropertyChanged();
		}
	}

	private NorrorelTranslateToken selectedDeclarationIngredientToken;

	/// <summary>
	/// Display token of the ingredient selected in the linked grid, or the empty token when no row
	/// carries that ingredient id.
	/// </summary>
	public NorrorelTranslateToken SelectedIngredientToken
	{
		get => this.selectedIngredientToken;
		set
		{
			if (Equals(this.selectedIngredientToken, value))
			{
				return;
			}

			this.selectedIngredientToken = value;
			OnPropertyChanged();
		}
	}

	private NorrorelTranslateToken selectedIngredientToken;

	/// <summary>
	/// Not cached; code that changes percentages or the selected ingredient must raise its change
	/// notification, as NotifyTotalPercentageProperties does.
	/// </summary>
	public NorrorelTranslateToken TotalPercentageToken => BestmixToken.UiLabel_TotalPercentage.WithParams(this.TotalPercentage);

	/// <summary>
	/// Adds up Percentage of every row with the selected ingredient id across all declaration
	/// ingredients, then rounds to two decimals away from zero; for example 33.333 and 16.666 give
	/// 49.999, shown as 50. Returns 0 when no ingredient id is set.
	/// </summary>
	public double? TotalPercentage
	{
		get
		{
			if (this.SelectedIngredientId is not { } id)
			{
				return 0;
			}

			return this.IngredientDeclarationRows
				.Where(x => x.IngredientId == id)
				.Sum(x => x.Percentage)
				.Round(2, MidpointRounding.AwayFromZero);
		}
	}

	/// <summary>
	/// True only with exactly one selected row; it reads the linked grid context, so it has a value
	/// only after OnInitialized has created that context.
	/// </summary>
	public bool CanEditLinkedIngredient => this.LinkedIngredientsGridContext.SelectedItems.Count == 1;

	/// <summary>
	/// Gets whether there are pending changes that are not saved yet.
	/// </summary>
	public bool HasChanges => (IngredientDeclarationRows?.Any(x => x.SaveRow) ?? false) || RowsToRemoveByIngredientId.Any();

	/// <summary>
	/// Gets the ingredient to edit: contains declaration data and info.
	/// Need to replace instance before refreshing edit view.
	/// </summary>
	public DeclarationIngredient SelectedDeclarationIngredient
	{
		get => this.selectedDeclarationIngredient;
		set
		{
			if (Equals(this.selectedDeclarationIngredient, value))
			{
				return;
			}

			this.selectedDeclarationIngredient = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// SelectDeclarationIngredient compares by Id, not by reference, so selecting another instance
	/// with the same Id is ignored.
	/// </summary>
	private DeclarationIngredient selectedDeclarationIngredient;

	/// <summary>
	/// Gets the ingredient to edit: contains the master data.
	/// </summary>
	public int? SelectedIngredientId
	{
		get => this.selectedIngredientId;
		set
		{
			if (Equals(this.selectedIngredientId, value))
			{
				return;
			}

			this.selectedIngredientId = value;
			OnPropertyChanged(nameof(this.TotalPercentage));
			OnPropertyChanged(nameof(this.TotalPercentageToken));
			OnPropertyChanged("WarningImageIsVisible");
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// OnIngredientSelected stores 0 when no row is selected, so TotalPercentage then sums rows
	/// with ingredient id 0 instead of taking its null branch.
	/// </summary>
	private int? selectedIngredientId;

	/// <summary>
	/// The category combo box reads this through a delegate each time it opens, so it always lists
	/// the categories of the current declaration ingredient.
	/// </summary>
	public IEnumerable<ListDeclarationCategory> Categories
	{
		get => this.categories;
		private set
		{
			if (Equals(this.categories, value))
			{
				return;
			}

			this.categories = value;
			OnPropertyChanged();
		}
	}

	private IEnumerable<ListDeclarationCategory> categories;

	/// <summary>
	/// Filter on IngredientId for the second grid, read through its DynamicFixedFilter; replaced in
	/// OnIngredientSelected.
	/// </summary>
	public INorrorelFilter IngredientDeclarationContextFilter
	{
		get => this.ingredientDeclarationContextFilter;
		private set
		{
			if (Equals(this.ingredientDeclarationContextFilter, value))
			{
				return;
			}

			this.ingredientDeclarationContextFilter = value;
			OnPropertyChanged();
		}
	}

	private INorrorelFilter ingredientDeclarationContextFilter;

	/// <summary>
	/// Filter on DeclarationIngredientId for the linked grid, read through its DynamicFixedFilter;
	/// replaced in SelectDeclarationIngredient.
	/// </summary>
	public INorrorelFilter LinkedIngredientsContextFilter
	{
		get => this.linkedIngredientsContextFilter;
		private set
		{
			if (Equals(this.linkedIngredientsContextFilter, value))
			{
				return;
			}

			this.linkedIngredientsContextFilter = value;
			OnPropertyChanged();
		}
	}

	private INorrorelFilter linkedIngredientsContextFilter;

	/// <summary>
	/// Assigned to both grid contexts, so the two grids share one stored user setting.
	/// </summary>
	public IControlUserSetting LinkedIngredientsGridUserSetting
	{
		get => this.linkedIngredientsGridUserSetting;
		set
		{
			if (Equals(this.linkedIngredientsGridUserSetting, value))
			{
				return;
			}

			this.linkedIngredientsGridUserSetting = value;
			OnPropertyChanged();
		}
	}

	private IControlUserSetting linkedIngredientsGridUserSetting;

	public IControlUserSetting DeclarationIngredientsNavigationUserSetting
	{
		get => this.declarationIngredientsNavigationUserSetting;
		set
		{
			if (Equals(this.declarationIngredientsNavigationUserSetting, value))
			{
				return;
			}

			this.declarationIngredientsNavigationUserSetting = value;
			OnPropertyChanged();
		}
	}

	private IControlUserSetting declarationIngredientsNavigationUserSetting;

	/// <summary>
	/// When null, OnInitialized and OnActivated return early and no grid or navigation is built.
	/// </summary>
	public DeclarationSet DeclarationSet { get; }

	/// <summary>
	/// Owner for the edit dialog opened from the Tab layout; only the first constructor sets it.
	/// </summary>
	public ViewModelBase ParentViewModel { get; }

	#endregion

	#region ctor

	/// <summary>
	/// Starts with an empty row collection, so the first declaration ingredient selected triggers
	/// the server load; OriginalSelectedDeclarationIngredient stays null, so navigation starts at
	/// index 0.
	/// </summary>
	public LinkedIngredientsViewModel(
		ViewModelBase parentViewModel,
		DeclarationSet declarationSet,
		ViewModelOrigin origin,
		IControlUserSetting linkedIngredientsGridUserSetting,
		IControlUserSetting declarationIngredientsNavigationUserSetting)
	{
		this.ParentViewModel = parentViewModel;
		this.DeclarationSet = declarationSet;
		this.Origin = origin;
		this.LinkedIngredientsGridUserSetting = linkedIngredientsGridUserSetting;
		this.DeclarationIngredientsNavigationUserSetting = declarationIngredientsNavigationUserSetting;
	}

	/// <summary>
	/// Receives existing rows and a declaration ingredient to preselect; because the rows are not
	/// empty, SelectDeclarationIngredient refreshes them with UpdateInformation instead of
	/// fetching. ParentViewModel stays null here.
	/// </summary>
	public LinkedIngredientsViewModel(
		DeclarationSet declarationSet,
		ViewModelOrigin origin,
		IControlUserSetting linkedIngredientsGridUserSetting,
		IControlUserSetting declarationIngredientsNavigationUserSetting,
		DeclarationIngredient selectedDeclarationIngredient,
		NorrorelObservableCollection<IngredientDeclarationRow> ingredientDeclarationRows)
	{
		this.DeclarationSet = declarationSet;
		this.Origin = origin;
		this.LinkedIngredientsGridUserSetting = linkedIngredientsGridUserSetting;
		this.DeclarationIngredientsNavigationUserSetting = declarationIngredientsNavigationUserSetting;
		this.OriginalSelectedDeclarationIngredient = selectedDeclarationIngredient;
		this.IngredientDeclarationRows = ingredientDeclarationRows;
	}

	#endregion

	#region Overrides of ViewModelBase

	/// <summary>
	/// Order matters: CreateLinkedIngredientsButtons reads
	/// LinkedIngredientsGridContext.ContextMenuItems, so the grid contexts must exist before the
	/// buttons are built.
	/// </summary>
	public override async Task OnInitialized()
	{
		await base.OnInitialized();

		if (this.DeclarationSet is null)
		{
			return;
		}

		this.DeclarationIngredientsNavigation =
			CreateDeclarationIngredientsNavigationGridContext(this.SelectDeclarationIngredient);
		this.LinkedIngredientsGridContext = CreateLinkedIngredientsGridContext();
		this.IngredientDeclarationGridContext = CreateIngredientDeclarationContext();

		if (this.Origin is ViewModelOrigin.Tab)
		{
			CreateEditButton();
		}
		else
		{
			CreateLinkedIngredientsButtons();
		}
	}

	/// <summary>
	/// Copies the current selection into OriginalSelectedDeclarationIngredient before rebuilding
	/// the navigation so the same item is preselected, then UpdateInformation pushes any edits of
	/// the declaration ingredient into its rows.
	/// </summary>
	public override async Task OnActivated()
	{
		await base.OnActivated();

		if (this.DeclarationSet is null)
		{
			return;
		}

		this.OriginalSelectedDeclarationIngredient = this.SelectedDeclarationIngredient;
		this.DeclarationIngredientsNavigation =
			CreateDeclarationIngredientsNavigationGridContext(this.SelectDeclarationIngredient);

		UpdateInformation();
	}

	/// <summary>
	/// Only rows of the selected declaration ingredient are touched: their inherited allergens and
	/// origins are replaced with the declaration ingredient's current ids, its parameter values are
	/// assigned, and the set's parameter ids are stored, each followed by a notification so the
	/// grid redraws. An absent Parameters list gives an empty id list.
	/// </summary>
	private void UpdateInformation()
	{
		List<int> allDeclarationSetParameterIds =
			this.DeclarationSet.Parameters?.EntityIds.ToList() ?? new List<int>();

		// Updates when the declaration ingredient was modified.
		this.IngredientDeclarationRows?.Where(x => x.DeclarationIngredientId == this.SelectedDeclarationIngredient.Id)
			.ForEach(x =>
			{
				x.InheritedAllergens.EntityIds.Clear();
				x.InheritedAllergens.EntityIds.AddRange(this.SelectedDeclarationIngredient.Allergens.EntityIds);
				x.NotifyOfPropertyChange(nameof(x.AllergensDisplayValue));

				x.InheritedOrigins.EntityIds.Clear();
				x.InheritedOrigins.EntityIds.AddRange(this.SelectedDeclarationIngredient.Origins.EntityIds);
				x.NotifyOfPropertyChange(nameof(x.OriginsDisplayValue));

				x.InheritedParameterDeclarationValues = this.SelectedDeclarationIngredient.ParameterDeclarationValues;
				x.NotifyOfPropertyChange(nameof(x.ParameterFieldListDisplayValuesList));

				x.AllDeclarationSetParameterIds = allDeclarationSetParameterIds;
				x.NotifyOfPropertyChange(nameof(x.AllDeclarationSetParameterIds));
			});
	}

	#endregion

	#region Methods

	/// <summary>
	/// Items are sorted by description without tags, the same order DetermineIndex uses, so the
	/// computed index points at the right item. Items whose declaration ingredient has
	/// FullAllergenHighlight are shown fully highlighted, and each callback captures its own
	/// declaration ingredient.
	/// </summary>
	private NorrorelNavigationItemCollection CreateDeclarationIngredientsNavigationGridContext(
		Func<DeclarationIngredient, Task> selectDeclarationIngredient)
	{
		int index = DetermineIndex();

		var navList = new NorrorelNavigationItemList(
			BestmixDomainType.DeclarationIngredient.TranslateToken,
			BestmixDomainType.DeclarationIngredient.Image,
			items: null,
			selectedIndex: index,
			textStyleForCustomFormat: NorrorelTextStyle.Bold)
		{
			HeaderVisible = false
		};

		foreach (DeclarationIngredient declarationIngredient in this.DeclarationSet.DeclarationIngredients
			.OrderBy(x => x.DescriptionOrNoDescriptionWithoutTags))
		{
			NorrorelTranslateToken token = declarationIngredient.FullAllergenHighlight
				? RichTextParser.WithFullHighlight(declarationIngredient.DescriptionOrNoDescription).AsToken()
				: declarationIngredient.DescriptionOrNoDescription.AsToken();
			var item = new NorrorelNavigationItem(
				token,
				null,
				onSelected: async o => await selectDeclarationIngredient(declarationIngredient));

			navList.NavItems.Add(item);
		}

		return new NorrorelNavigationItemCollection(navList) { DefaultSelectedIndex = 0 };
	}

	/// <summary>
	/// Example: sorted ids 7, 3, 9 with the original id 3 give index 1. IndexOf returns -1 when the
	/// original is no longer in the set; with no original the index is 0.
	/// </summary>
	private int DetermineIndex()
	{
		var index = 0;

		if (this.OriginalSelectedDeclarationIngredient is not null)
		{
			List<int> ids = this.DeclarationSet.DeclarationIngredients
				.OrderBy(x => x.DescriptionOrNoDescriptionWithoutTags)
				.Select(x => x.Id)
				.ToList();
			index = ids.IndexOf(this.OriginalSelectedDeclarationIngredient.Id);
		}

		return index;
	}

	/// <summary>
	/// Entry point for navigation clicks; re-selecting the same Id returns at once, so none of the
	/// filter or grid work below is repeated.
	/// </summary>
	public async Task SelectDeclarationIngredient(DeclarationIngredient declarationIngredient)
	{
		if (this.SelectedDeclarationIngredient?.Id == declarationIngredient.Id)
		{
			return;
		}

		this.SelectedDeclarationIngredient = declarationIngredient;
		this.Categories = this.SelectedDeclarationIngredient.Categories.ListObjects.Cast<ListDeclarationCategory>();

		// Rows are fetched once: the first selection with an empty collection asks the server for
		// the rows of every declaration ingredient in the set, passing each one's allergen ids,
		// origin ids and parameter values keyed by its id, plus the set's parameter ids. Later
		// selections only refresh inherited values.
		if (this.IngredientDeclarationRows.IsNullOrEmpty())
		{
			var arg = new GetIngredientDeclarationRowsArg(
				this.DeclarationSet.DeclarationIngredients.Select(x => x.Id).ToList(),
				this.DeclarationSet.DeclarationIngredients
					.ToDictionary(x => x.Id, y => y.Allergens.EntityIds.ToList()),
				this.DeclarationSet.DeclarationIngredients
					.ToDictionary(x => x.Id, y => y.Origins.EntityIds.ToList()),
				this.DeclarationSet.DeclarationIngredients
					.ToDictionary(x => x.Id, y => y.ParameterDeclarationValues),
				this.DeclarationSet.Parameters.EntityIds.ToList());
			// The server's JSON result is deserialized into the row collection; assigning through
			// the property raises the total-percentage and HasChanges notifications.
			this.IngredientDeclarationRows =
				(await ExecuteFunction(ApiFunction.GetIngredientDeclarationRows, new DeclarationSet(), arg))
				.Result.Json.FromJson<NorrorelObservableCollection<IngredientDeclarationRow>>();
		}
		else
		{
			UpdateInformation();
		}

		// The filter is replaced after the rows are in place so the linked grid immediately shows
		// only this declaration ingredient's rows; SelectIngredientInGrid then picks the first of
		// them to drive the second grid.
		this.LinkedIngredientsContextFilter = new NorrorelFilter<IngredientDeclarationRow>(
			x => x.DeclarationIngredientId,
			NorrorelFilterOperator.EqualTo,
			this.SelectedDeclarationIngredient.Id);

		SelectIngredientInGrid();

		// Looks the token up in DeclarationSet by Id, so the passed declaration ingredient is
		// expected to belong to the set.
		this.SelectedDeclarationIngredientToken = this.DeclarationSet.DeclarationIngredients
			.First(x => x.Id == declarationIngredient.Id).DisplayTokenWithoutTags;
	}

	/// <summary>
	/// Percentage is editable only when CanEdit, and each edit calls OnPercentageEdited. In dialog
	/// mode, category, allergens, origins, addenda and a remove action are editable; otherwise the
	/// same data appears as labels with tooltips. Parameter columns are appended in their own band
	/// at the end.
	/// </summary>
	private NorrorelGridContext<IngredientDeclarationRow> CreateLinkedIngredientsGridContext()
	{
		var ctx = new NorrorelGridContext<IngredientDeclarationRow>();
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
		ctx.AddFieldLabel(
			NorrorelTranslateToken.Field_Description,
			x => x.Ingredient.Description);
		ctx.AddFieldLabel(
			NorrorelTranslateToken.Field_ExtendedDescription,
			x => x.Ingredient.ExtendedDescription).WithIsVisible(false);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
		ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer!.Description);
		ctx.AddFieldNumeric(
			BestmixToken.Field_Percentage,
			x => x.Percentage,
			CanEdit,
			2,
			this.OnPercentageEdited);

		if (CanEdit)
		{
			// The combo box's value member is the whole ListDeclarationCategory object, which is
			// why OnCategoryChanged accepts either an id or a category.
			NorrorelGridContext<ListDeclarationCategory> categoryContext =
				GridContextBuilder.CreateComboBoxContext<ListDeclarationCategory>(
					() => Categories,
					null,
					displaymember: x => x.DescriptionOrNoDescriptionWithoutTags,
					valuemember: x => x);

			NorrorelGridField categoryField = ctx.AddFieldLookup(
					BestmixToken.Field_Category,
					x => x.DefaultCategory,
					x => x.DefaultCategory.DescriptionOrNoDescription,
					categoryContext,
					true)
				.WithAllowNullInput().WithShowClearButton()
				.WithApplyRichTextStyle(NorrorelTextStyle.Bold)
				.WithIsHighlighted<IngredientDeclarationRow>(x => x.DefaultCategory.FullAllergenHighlight);

			// For additive rows the category cell is marked as a required value; other rows get no
			// decoration. BeforeSave enforces the same rule by blocking additive rows without a
			// category.
			categoryField.WithDecorator<IngredientDeclarationRow>(
					cell =>
					{
						if (!cell.CurrentRow.IsTypeAdditive)
						{
							return null;
						}

						return CommonGridCellDecorators.InputResultValueRequired(cell);
					},
					x => x.DefaultCategoryId)
				.WithCustomSortHandler(new BestmixCustomSortForExtraFormattedDescription())
				.OnGridCellUserEditing = OnCategoryChanged;

			ctx.AddFieldCheckBox(BestmixToken.Field_ProcessingAid, x => x.ProcessingAid);
			// Allergens are shown one-way from the display value; the button opens
			// SelectAllergens, and each row can make the cell read-only through
			// IsMultiSelectReadOnly.
			ctx.AddFieldMultiSelect(
					BestmixToken.Field_Allergens,
					x => x.AllergensDisplayValue,
					CommandBuilder.CreateAsync(
						SelectAllergens))
				.WithIsOneWayBinding()
				.WithDynamicIsReadonly<IngredientDeclarationRow>(x => x.IsMultiSelectReadOnly)
				.WithApplyRichTextStyle(NorrorelTextStyle.ColorGray);
			ctx.AddFieldMultiSelect(
					BestmixToken.Field_Origins,
					x => x.OriginsDisplayValue,
					CommandBuilder.CreateAsync(
						SelectOrigins))
				.WithIsOneWayBinding()
				.WithDynamicIsReadonly<IngredientDeclarationRow>(x => x.IsMultiSelectReadOnly)
				.WithApplyRichTextStyle(NorrorelTextStyle.ColorGray);
			// Besides SelectAddenda, addenda get a clear command that empties the row's addenda
			// through ClearAddenda.
			ctx.AddFieldMultiSelect(
					BestmixToken.Field_Addenda,
					x => x.AddendaDisplayValue,
					CommandBuilder.CreateAsync(
						SelectAddenda),
					CommandBuilder.CreateAsync(ClearAddenda),
					false)
				.WithIsOneWayBinding()
				.WithDynamicIsReadonly<IngredientDeclarationRow>(x => x.IsMultiSelectReadOnly);

			// The remove action is enabled only while a row is selected and is bound to the Delete
			// key; the actions button built in CreateLinkedIngredientsButtons shows these same
			// items.
			ctx.ContextMenuItems = new NorrorelMenuItemCollection
			{
				new NorrorelMenuButton(
					BestmixToken.UILabel_RemoveLinkedIngredients,
					NorrorelImage.Delete,
					CommandBuilder.CreateAsync(
						RemoveLinkedIngredients,
						() => this.LinkedIngredientsGridContext.SelectedItem is not null,
						key: Key.Delete),
					() => true)
			};
		}
		else
		{
			ctx.AddFieldLabelRichText(
					BestmixToken.Field_Category,
					x => x.DefaultCategory.DescriptionOrNoDescription,
					NorrorelTextStyle.Bold)
				.WithCustomSortHandler(new BestmixCustomSortForExtraFormattedDescription());
			ctx.AddFieldCheckBox(
				BestmixToken.Field_ProcessingAid,
				x => x.ProcessingAid,
				false);
			ctx.AddFieldLabelRichText(
					BestmixToken.Field_Allergens,
					x => x.AllergensDisplayValue,
					NorrorelTextStyle.ColorGray)
				.WithDynamicTooltipBindingPath<IngredientDeclarationRow>(x => x.AllergensToolTipValue);
			ctx.AddFieldLabelRichText(
					BestmixToken.Field_Origins,
					x => x.OriginsDisplayValue,
					NorrorelTextStyle.ColorGray)
				.WithDynamicTooltipBindingPath<IngredientDeclarationRow>(x => x.OriginsToolTipValue);
			ctx.AddFieldLabel(BestmixToken.Field_Addenda, x => x.AddendaDisplayValue);
		}

		// Every column added so far goes into one header-less band; the parameter columns added
		// next get their own band.
		ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();

		var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken);
		ctx.GridFields.ForEach(x => x.Band = emptyBand);
		ctx.GridBands.Add(emptyBand);

		BuildDynamicParameterColumns(ctx, CanEdit);

		// Both grids use OnIngredientSelected, so selecting in either one refilters the second
		// grid and updates the totals.
		ctx.SelectedItemChanged = OnIngredientSelected;

		ctx.UserSettings = this.LinkedIngredientsGridUserSetting;
		// Items and filter are read through delegates, so replacing IngredientDeclarationRows or
		// the filter property takes effect without rebuilding the context.
		ctx.DynamicItems = () => IngredientDeclarationRows;
		ctx.DynamicFixedFilter = () => LinkedIngredientsContextFilter;
		ctx.EmptyStatesManager.ViewSize = default;

		return ctx;
	}

	/// <summary>
	/// The lookup may report either an id or a category object; any other value, including null,
	/// leaves DefaultCategoryId as it is.
	/// </summary>
	private Task OnCategoryChanged(RowCellValue arg)
	{
		if (arg.CurrentRow is IngredientDeclarationRow row)
		{
			switch (arg.CellValue)
			{
				case int categoryId:
					row.DefaultCategoryId = categoryId;
					break;
				case ListDeclarationCategory cat:
					row.DefaultCategoryId = cat.Id;
					break;
			}
		}

		return Task.CompletedTask;
	}

	/// <summary>
	/// Builds dynamic parameter columns for the grid.
	/// </summary>
	/// <param name="ctx">Grid context.</param>
	/// <param name="canEdit">Permission to edit fields.</param>
	private void BuildDynamicParameterColumns(NorrorelGridContext<IngredientDeclarationRow> ctx, bool canEdit)
	{
		// A set without parameters gets no parameter band and no parameter columns.
		if (this.DeclarationSet?.Parameters?.EntityIds.Any() != true)
		{
			return;
		}

		var parameterBand = new NorrorelGridBand(NorrorelTranslateToken.Field_Parameter);

		// One column per ListParameter; each cell reads the row's display and tooltip values
		// indexed by the parameter's id, and each lambda captures its own parameter.
		foreach (ListParameter? parameter in this.DeclarationSet.Parameters.ListObjects.OfType<ListParameter>())
		{
			NorrorelGridField grid;

			// No migration of translation token needed -> parameters are dynamic.
			if (canEdit)
			{
				// The select and clear commands act on ctx.SelectedItem at click time, not at
				// build time.
				grid = ctx.AddFieldMultiSelect(
						parameter.DescriptionOrNoDescription.AsToken(),
						x => x.ParameterFieldListDisplayValuesList[parameter.Id],
						CommandBuilder.CreateAsync(() => SelectParameterValues(ctx.SelectedItem, parameter)),
						CommandBuilder.CreateAsync(() => ClearParameterValues(ctx.SelectedItem, parameter.Id)),
						false).WithIsOneWayBinding()
					.WithDynamicTooltipBindingPath<IngredientDeclarationRow>(x => x.ParameterFieldListTooltipValuesList[parameter.Id])
					.WithDynamicIsReadonly<IngredientDeclarationRow>(y => y.IsMultiSelectReadOnly)
					.WithApplyRichTextStyle(NorrorelTextStyle.ColorGray);
			}
			else
			{
				grid = ctx.AddFieldLabel(parameter.DescriptionOrNoDescription.AsToken(),
						x => x.ParameterFieldListDisplayValuesList[parameter.Id])
					.WithIsLabelTextBound()
					.WithDynamicTooltipBindingPath<IngredientDeclarationRow>(x => x.ParameterFieldListTooltipValuesList[parameter.Id])
					.WithApplyRichTextStyle(NorrorelTextStyle.ColorGray);
			}

			grid.Band = parameterBand;
		}

		// The band is added after all parameter fields are assigned to it; ForceGridFieldChange
		// then makes the grid pick up the new fields.
		ctx.GridBands.Add(parameterBand);
		ctx.ForceGridFieldChange();
	}

	/// <summary>
	/// Refuses to open when the row's value for this parameter refers to a parameter blocked by
	/// security. Otherwise the dialog starts from the row's own codes and the inherited codes for
	/// the parameter, and only an OK result writes the selection back.
	/// </summary>
	private async Task SelectParameterValues(
		object? ingredientDeclarationValueRow,
		ListParameter parameter)
	{
		if (ingredientDeclarationValueRow is IngredientDeclarationRow row)
		{
			if (row.ParameterDeclarationValues.FirstOrDefault(x => x.ParameterId == parameter.Id)?.Parameter
				    .BlockedBySecurity == true)
			{
				DialogProvider.ShowMessageBox(
					this,
					BestmixToken.UILabel_ParametersNoAccessRights,
					BestmixToken.UILabel_ParameterSelection,
					MsgBoxButton.OK,
					MsgBoxImage.Asterix);

				return;
			}

			var dlg = new SelectFieldListCodesDialogViewModel(parameter,
				row.ParameterDeclarationValues.GetCodesByParameterId(parameter.Id).ToHashSet(),
				row.InheritedParameterDeclarationValues.GetCodesByParameterId(parameter.Id).ToHashSet());

			// The dialog runs through the current thread's dispatcher, and the row is updated
			// inside that callback after the dialog closes.
			await Dispatcher.CurrentDispatcher.InvokeAsync(
				async () =>
				{
					if (await DialogProvider.ShowDialog(dlg, this) is true)
					{
						SetParameterValues(row, dlg.SelectedFieldListCodes, parameter.Id);
					}
				});
		}
	}

	/// <summary>
	/// Passes an empty set, so SetParameterValues removes the row's value for this parameter
	/// entirely rather than keeping an empty one.
	/// </summary>
	private Task ClearParameterValues(object? ingredientDeclarationValueRow, int parameterId)
	{
		if (ingredientDeclarationValueRow is IngredientDeclarationRow row)
		{
			SetParameterValues(row, [], parameterId);
		}

		return Task.CompletedTask;
	}

	/// <summary>
	/// Finds the row's value by its domain key, the parameter id as text, then either adds a new
	/// value or replaces its codes. Values left with no codes are pruned afterwards; for example,
	/// clearing parameter 5 drops its entry altogether.
	/// </summary>
	private void SetParameterValues(IngredientDeclarationRow row, HashSet<string> fieldListCodes, int parameterId)
	{
		ParameterDeclarationValue? pdv = row.ParameterDeclarationValues.GetByDomainKey(parameterId.ToString());

		if (pdv is null)
		{
			row.ParameterDeclarationValues.Add(new ParameterDeclarationValue
			{
				ParameterId = parameterId, ParameterFieldListCodes = fieldListCodes.ToList()
			});
		}
		else
		{
			pdv.ParameterFieldListCodes = fieldListCodes.ToList();
		}

		// Remove parameter values that do not contain any selected parameter.
		foreach (ParameterDeclarationValue rpdv in row.ParameterDeclarationValues
			.Where(x => x.ParameterFieldListCodes.IsNullOrEmpty()).ToList())
		{
			row.ParameterDeclarationValues.Remove(rpdv);
		}

		// The display and tooltip dictionaries are derived from ParameterDeclarationValues, so all
		// three notifications are needed for the cells to refresh.
		row.NotifyOfPropertyChange(nameof(row.ParameterDeclarationValues));
		row.NotifyOfPropertyChange(nameof(row.ParameterFieldListDisplayValuesList));
		row.NotifyOfPropertyChange(nameof(row.ParameterFieldListTooltipValuesList));
	}

	/// <summary>
	/// When the grid reports no selection but the current declaration ingredient still has rows,
	/// the previous ingredient selection is kept. Otherwise the ingredient id (0 for none) drives
	/// the second grid's filter, the ingredient token and the total percentage.
	/// </summary>
	private Task OnIngredientSelected(IngredientDeclarationRow? row)
	{
		if (row is null && this.IngredientDeclarationRows.Any(x => x.DeclarationIngredientId == this.SelectedDeclarationIngredient.Id))
		{
			return Task.CompletedTask;
		}

		this.SelectedIngredientId = row?.IngredientId ?? 0;

		this.IngredientDeclarationContextFilter = new NorrorelFilter<IngredientDeclarationRow>(
			x => x.IngredientId,
			NorrorelFilterOperator.EqualTo,
			this.SelectedIngredientId);
		this.SelectedIngredientToken = this.IngredientDeclarationRows.FirstOrDefault(x => x.IngredientId == this.SelectedIngredientId)
			?.Ingredient.DisplayToken ?? NorrorelTranslateToken.Empty;
		NotifyTotalPercentageProperties();

		return Task.CompletedTask;
	}

	/// <summary>
	/// Mirrors the linked grid's rows from the declaration ingredient side: code, description, E
	/// number and type of the declaration ingredient, with everything read-only except the
	/// percentage in dialog mode. Parameter columns are always built read-only here.
	/// </summary>
	private NorrorelGridContext<IngredientDeclarationRow> CreateIngredientDeclarationContext()
	{
		var ctx = new NorrorelGridContext<IngredientDeclarationRow>();
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.DeclarationIngredient.Code);
		ctx.AddFieldLabelRichText(
				NorrorelTranslateToken.Field_Description,
				x => x.DeclarationIngredient.DescriptionOrNoDescription,
				NorrorelTextStyle.Bold)
			.WithCustomSortHandler(new BestmixCustomSortForFormattedDescription())
			.WithApplyRichTextStyle(NorrorelTextStyle.Bold)
			.WithIsHighlighted<IngredientDeclarationRow>(x => x.DeclarationIngredient.FullAllergenHighlight);
		ctx.AddFieldLabel(BestmixToken.Field_Enumber, x => x.DeclarationIngredient.Enumber);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.DeclarationIngredient.TypeName);
		ctx.AddFieldNumeric(
			BestmixToken.Field_Percentage,
			x => x.Percentage,
			CanEdit,
			2,
			this.OnPercentageEdited);
		ctx.AddFieldLabelRichText(
				BestmixToken.Field_Category,
				x => x.DefaultCategory.DescriptionOrNoDescription,
				NorrorelTextStyle.Bold)
			.WithCustomSortHandler(new BestmixCustomSortForExtraFormattedDescription());
		ctx.AddFieldCheckBox(
			BestmixToken.Field_ProcessingAid,
			x => x.ProcessingAid,
			false);
		ctx.AddFieldLabelRichText(
				BestmixToken.Field_Allergens,
				x => x.AllergensDisplayValue,
				NorrorelTextStyle.ColorGray)
			.WithDynamicTooltipBindingPath<IngredientDeclarationRow>(x => x.AllergensToolTipValue);
		ctx.AddFieldLabelRichText(
				BestmixToken.Field_Origins,
				x => x.OriginsDisplayValue,
				NorrorelTextStyle.ColorGray)
			.WithDynamicTooltipBindingPath<IngredientDeclarationRow>(x => x.OriginsToolTipValue);
		ctx.AddFieldLabel(BestmixToken.Field_Addenda, x => x.AddendaDisplayValue);

		ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();

		var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken);
		ctx.GridFields.ForEach(x => x.Band = emptyBand);
		ctx.GridBands.Add(emptyBand);

		BuildDynamicParameterColumns(ctx, false);

		ctx.SelectedItemChanged = OnIngredientSelected;

		ctx.UserSettings = this.LinkedIngredientsGridUserSetting;
		ctx.DynamicItems = () => IngredientDeclarationRows;
		ctx.DynamicFixedFilter = () => IngredientDeclarationContextFilter;
		ctx.EmptyStatesManager.ViewSize = default;

		return ctx;
	}

	/// <summary>
	/// TotalPercentage is computed on read, so raising notifications is enough to refresh the total
	/// after an edit.
	/// </summary>
	private Task OnPercentageEdited(RowCellValue value)
	{
		NotifyTotalPercentageProperties();
		return Task.CompletedTask;
	}

	private void NotifyTotalPercentageProperties()
	{
		NotifyOfPropertyChange(nameof(this.TotalPercentage));
		NotifyOfPropertyChange(nameof(this.TotalPercentageToken));
		NotifyOfPropertyChange("WarningImageIsVisible");
	}

	/// <summary>
	/// Refuses to open when any own or inherited allergen is blocked by security. The dialog
	/// preselects both own and inherited ids, keeps the declaration ingredient's ids read-only, and
	/// marks those items as inherent through DetermineInheritance; only an OK result updates the
	/// row.
	/// </summary>
	private async Task SelectAllergens(object? argument)
	{
		if (argument is IngredientDeclarationRow ingredientDeclarationRow)
		{
			if (ingredientDeclarationRow.Allergens.ListObjects.Any(x => x.BlockedBySecurity) ||
			    ingredientDeclarationRow.InheritedAllergens.ListObjects.Any(x => x.BlockedBySecurity))
			{
				DialogProvider.ShowMessageBox(
					this,
					BestmixToken.UILabel_AllergenInIngredientNoAccessRights,
					BestmixToken.UILabel_AllergenSelection,
					MsgBoxButton.OK,
					MsgBoxImage.Asterix);

				return;
			}

			var inheritedGridItemsInvalidator = new NorrorelGridContextItemsInvalidator<ListAllergen>(
				NorrorelTranslateToken.NullToken,
				BestmixToken.Field_Inherent,
				i => i,
				arg => DetermineInheritance(arg));

			NorrorelObservableCollection<int> inheritedAllergenIds =
				ingredientDeclarationRow.DeclarationIngredient.Allergens.EntityIds;
			// The dialog starts with own and inherited ids selected; readonlySelectionIds marks the
			// ids that come from the declaration ingredient.
			var dlg = new SelectFromListDialogViewModel<ListAllergen>(true,
				new NorrorelFilter<ListAllergen>(),
				invalidator: inheritedGridItemsInvalidator,
				preselectedIds: ingredientDeclarationRow.Allergens.EntityIds
					.Concat(inheritedAllergenIds),
				readonlySelectionIds: inheritedAllergenIds);

			await Dispatcher.CurrentDispatcher.InvokeAsync(
				async () =>
				{
					if (await DialogProvider.ShowDialog(dlg, this) is true)
					{
						SetAllergens(
							ingredientDeclarationRow,
							dlg.SelectedItems.Select(x => x.Id));
					}
				});
		}
	}

	/// <summary>
	/// Returns a boxed bool for the invalidator. It checks the selected declaration ingredient,
	/// which matches the row's own declaration ingredient because the linked grid shows only that
	/// declaration ingredient's rows.
	/// </summary>
	private object DetermineInheritance(object arg)
	{
		return arg is SelectionValue<ListAllergen> selectionValue &&
		       this.SelectedDeclarationIngredient.Allergens.EntityIds.Contains(selectionValue.Value.Id);
	}

	/// <summary>
	/// Splits the chosen ids: those on the row's declaration ingredient become inherited, the rest
	/// become the row's own. For example, with declaration ingredient allergens 1 and 2 and a
	/// choice of 1 and 3, the own list becomes 3 and the inherited list 1. The lazy queries read
	/// only the chosen ids and the declaration ingredient's list, so clearing the row's lists first
	/// does not affect them.
	/// </summary>
	private void SetAllergens(IngredientDeclarationRow ingredientDeclarationRow, IEnumerable<int> allergenIds)
	{
		ingredientDeclarationRow.Allergens.EntityIds.Clear();
		ingredientDeclarationRow.InheritedAllergens.EntityIds.Clear();

		IEnumerable<int> nonInheritedItems = allergenIds.Where(x =>
			!ingredientDeclarationRow.DeclarationIngredient.Allergens.EntityIds.Contains(x));
		IEnumerable<int> inheritedItems = allergenIds.Where(x =>
			ingredientDeclarationRow.DeclarationIngredient.Allergens.EntityIds.Contains(x));

		ingredientDeclarationRow.Allergens.EntityIds.AddRange(nonInheritedItems);
		ingredientDeclarationRow.InheritedAllergens.EntityIds.AddRange(inheritedItems);

		ingredientDeclarationRow.NotifyOfPropertyChange(nameof(ingredientDeclarationRow.AllergensDisplayValue));
	}

	/// <summary>
	/// Same flow as SelectAllergens, applied to origins: refuses when any own or inherited origin
	/// is blocked, and preselects own plus inherited ids with the inherited ones read-only.
	/// </summary>
	private async Task SelectOrigins(object? argument)
	{
		if (argument is IngredientDeclarationRow ingredientDeclarationRow)
		{
			if (ingredientDeclarationRow.Origins.ListObjects.Any(x => x.BlockedBySecurity) ||
			    ingredientDeclarationRow.InheritedOrigins.ListObjects.Any(x => x.BlockedBySecurity))
			{
				DialogProvider.ShowMessageBox(
					this,
					BestmixToken.UILabel_OriginInIngredientNoAccessRights,
					BestmixToken.UILabel_OriginSelection,
					MsgBoxButton.OK,
					MsgBoxImage.Asterix);

				return;
			}

			var inheritedGridItemsInvalidator = new NorrorelGridContextItemsInvalidator<ListOrigin>(
				NorrorelTranslateToken.NullToken,
				BestmixToken.Field_Inherent,
				i => i,
				arg => DetermineOriginInheritance(arg));

			NorrorelObservableCollection<int> inheritedOriginIds =
				ingredientDeclarationRow.DeclarationIngredient.Origins.EntityIds;
			var dlg = new SelectFromListDialogViewModel<ListOrigin>(true,
				new NorrorelFilter<ListOrigin>(),
				invalidator: inheritedGridItemsInvalidator,
				preselectedIds: ingredientDeclarationRow.Origins.EntityIds
					.Concat(inheritedOriginIds),
				readonlySelectionIds: inheritedOriginIds);

			await Dispatcher.CurrentDispatcher.InvokeAsync(
				async () =>
				{
					if (await DialogProvider.ShowDialog(dlg, this) is true)
					{
						SetOrigins(
							ingredientDeclarationRow,
							dlg.SelectedItems.Select(x => x.Id));
					}
				});
		}
	}

	/// <summary>
	/// Boxed bool telling the invalidator whether an origin comes from the selected declaration
	/// ingredient.
	/// </summary>
	private object DetermineOriginInheritance(object arg)
	{
		return arg is SelectionValue<ListOrigin> selectionValue &&
		       this.SelectedDeclarationIngredient.Origins.EntityIds.Contains(selectionValue.Value.Id);
	}

	/// <summary>
	/// Same split as SetAllergens: chosen origins found on the declaration ingredient go to
	/// InheritedOrigins, all others go to Origins.
	/// </summary>
	private void SetOrigins(IngredientDeclarationRow ingredientDeclarationRow, IEnumerable<int> originIds)
	{
		ingredientDeclarationRow.Origins.EntityIds.Clear();
		ingredientDeclarationRow.InheritedOrigins.EntityIds.Clear();

		IEnumerable<int> nonInheritedItems = originIds.Where(x =>
			!ingredientDeclarationRow.DeclarationIngredient.Origins.EntityIds.Contains(x));
		IEnumerable<int> inheritedItems = originIds.Where(x =>
			ingredientDeclarationRow.DeclarationIngredient.Origins.EntityIds.Contains(x));

		ingredientDeclarationRow.Origins.EntityIds.AddRange(nonInheritedItems);
		ingredientDeclarationRow.InheritedOrigins.EntityIds.AddRange(inheritedItems);

		ingredientDeclarationRow.NotifyOfPropertyChange(nameof(ingredientDeclarationRow.OriginsDisplayValue));
	}

	private async Task SelectAddenda(object? argument)
	{
		if (argument is IngredientDeclarationRow ingredientDeclarationRow)
		{
			// The dialog's starting filter is built from the TextIds of the set's addenda, and the
			// row's current addenda are preselected.
			var initialFilter = new NorrorelFilter<ListLibrary>(
				x => x.Id,
				this.DeclarationSet.Addenda.Select(a => a.TextId),
				true);
			var dlg = new SelectFromListDialogViewModel<ListLibrary>(true,
				initialFilter,
				preselectedIds: ingredientDeclarationRow.Addenda.EntityIds);

			await Dispatcher.CurrentDispatcher.InvokeAsync(
				async () =>
				{
					if (await DialogProvider.ShowDialog(dlg, this) is true)
					{
						SetAddenda(
							ingredientDeclarationRow,
							dlg.SelectedItems.Select(x => x.Id));
					}
				});
		}
	}

	/// <summary>
	/// Applies the difference in place instead of replacing the list. For example, current addenda
	/// 4 and 5 with a choice of 5 and 6 add 6 and remove 4. An empty choice removes every addendum.
	/// </summary>
	private void SetAddenda(IngredientDeclarationRow ingredientDeclarationRow, IEnumerable<int> addendaIds)
	{
		List<int> added = addendaIds.Where(x => !ingredientDeclarationRow.Addenda.EntityIds.Contains(x)).ToList();
		List<int> removed =
			ingredientDeclarationRow.Addenda.EntityIds.Where(x => !addendaIds.Contains(x)).ToList();

		ingredientDeclarationRow.Addenda.EntityIds.AddRange(added);
		ingredientDeclarationRow.Addenda.EntityIds.RemoveRange(removed);

		ingredientDeclarationRow.NotifyOfPropertyChange(nameof(ingredientDeclarationRow.AddendaDisplayValue));
	}

	/// <summary>
	/// Clears by applying an empty selection, so it follows the same in-place removal path as a
	/// dialog result.
	/// </summary>
	private Task ClearAddenda(object? argument)
	{
		if (argument is IngredientDeclarationRow ingredientDeclarationRow)
		{
			SetAddenda(ingredientDeclarationRow, Enumerable.Empty<int>());
		}

		return Task.CompletedTask;
	}

	private Task RemoveLinkedIngredients()
	{
		// Returns without asking when the linked grid has no selected rows.
		if (this.LinkedIngredientsGridContext.SelectedItems?.Any() == false)
		{
			return Task.CompletedTask;
		}

		bool? result = DialogProvider.ShowMessageBox(
			this,
			BestmixToken.MsgBox_RemoveSelectedLinkedIngredients,
			BestmixToken.UILabel_RemoveLinkedIngredients,
			MsgBoxButton.YesNo,
			MsgBoxImage.Question);

		// A dismissed or No answer yields false, so nothing is removed.
		if (result.GetValueOrDefault())
		{
			List<IngredientDeclarationRow> rowsToRemove =
				this.LinkedIngredientsGridContext.SelectedItems.ToList();
			// Rows leave the shared collection at once but stay in RemovedRows so
			// ClearPendingChanges can restore them.
			this.IngredientDeclarationRows.RemoveRange(rowsToRemove);
			this.RemovedRows.AddRange(rowsToRemove);

			List<int> removedIngredientIds = rowsToRemove.Select(x => x.IngredientId).ToList();
			IEnumerable<IngredientDeclarationRow> sameIngredients = this.IngredientDeclarationRows
				.Where(x => removedIngredientIds.Contains(x.IngredientId));

			if (sameIngredients.Any())
			{
				foreach (IngredientDeclarationRow? sameIngredientRow in sameIngredients)
				{
					IngredientDeclarationRow? identicalItem = rowsToRemove.FirstOrDefault(item =>
						item.IngredientId == sameIngredientRow.IngredientId &&
						item.DefaultCategoryId == sameIngredientRow.DefaultCategoryId &&
						item.DeclarationIngredientId == sameIngredientRow.DeclarationIngredientId);

					if (identicalItem is not null)
					{
						removedIngredientIds.Remove(identicalItem.IngredientId);
					}
				}
			}

			// Each removed row is recorded under its ingredient id; for example, removing two rows
			// of ingredient 12 gives one key, 12, with both rows in its list.
			foreach (IngredientDeclarationRow row in rowsToRemove)
			{
				RowsToRemoveByIngredientId.AddOrExtendValueListForKey(row.IngredientId, row);
			}

			// Reselects the first remaining row of the declaration ingredient; when none remain,
			// the null selection resets the ingredient id to 0.
			SelectIngredientInGrid();
		}

		return Task.CompletedTask;
	}

	/// <summary>
	/// Calls OnIngredientSelected directly before setting the grid selection, so the filter, token
	/// and totals are updated even when the grid raises no selection change.
	/// </summary>
	private void SelectIngredientInGrid()
	{
		var oldSelectedItem = this.IngredientDeclarationRows
			.FirstOrDefault(x => x.DeclarationIngredientId == this.SelectedDeclarationIngredient.Id);
		OnIngredientSelected(oldSelectedItem);
		this.LinkedIngredientsGridContext.SelectedItem = oldSelectedItem;
	}

	private void CreateEditButton()
	{
		this.EditButton = new NorrorelMenuItemCollection
		{
			new NorrorelMenuButton(
				BestmixToken.Button_EditLinkedIngredients,
				NorrorelImage.Edit,
				CommandBuilder.CreateAsync(CreateEditLinkedIngredientsDialog),
				() => true)
		};
	}

	/// <summary>
	/// The dialog gets the current set, selection and rows, with ParentViewModel as owner. Its
	/// result is not checked: after it closes, the rows are always replaced by the dialog's
	/// ActiveIngredientDeclarationRows.
	/// </summary>
	private async Task CreateEditLinkedIngredientsDialog()
	{
		var viewModel = new DeclarationSetEditLinkedIngredientsViewModel(
			this.DeclarationSet,
			this.SelectedDeclarationIngredient,
			this.IngredientDeclarationRows);
		await DialogProvider.ShowDialog(viewModel, this.ParentViewModel);
		this.IngredientDeclarationRows = viewModel.ActiveIngredientDeclarationRows;
	}

	/// <summary>
	/// The flyout offers ingredients filtered to those the user may read, and chosen ingredients
	/// become new rows. The actions button shows the linked grid's context menu items, so the grid
	/// context has to exist first.
	/// </summary>
	private void CreateLinkedIngredientsButtons()
	{
		var collection = new NorrorelMenuItemCollection();

		NorrorelFilter<ListIngredient> filter = FilterHelper.CreateFilter<ListIngredient>(Norrorel.Framework.Enums.EntityPermission.Read);
		ISelectModelsFromSearchableFlyoutViewModel flyout =
			SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>();
		flyout.Filter = filter;

		flyout.EntitiesSelected += (_, args) => { CreateNewIngredientDeclarationRow(args.Entities); };

		NorrorelMenuFlyoutButton flyoutButton = NorrorelPlusButtonBuilder.Create(
			BestmixToken.UiLabel_AddIngredient,
			flyout);
		var actionsButton = new NorrorelMenuButton(
			NorrorelTranslateToken.Button_Actions,
			NorrorelImage.Dots,
			null,
			() => true)
		{
			Items = this.LinkedIngredientsGridContext.ContextMenuItems
		};

		collection.Add(flyoutButton, actionsButton);

		this.LinkedIngredientsButtons = collection;
	}

	/// <summary>
	/// Ignores empty input and does nothing when no declaration ingredient is selected or rows are
	/// not loaded. Each chosen ingredient gets a row linked to the selected declaration ingredient
	/// with the set's default category. Duplicates are not checked here; BeforeSave rejects
	/// duplicate combinations.
	/// </summary>
	private void CreateNewIngredientDeclarationRow(IEnumerable<IListObject> entities)
	{
		if (entities.IsNullOrEmpty() || this.SelectedDeclarationIngredient is null
		    || this.IngredientDeclarationRows is null)
		{
			return;
		}

		IEnumerable<ListIngredient> listIngredients = entities.Cast<ListIngredient>();
		var newRows = new List<IngredientDeclarationRow>();

		foreach (ListIngredient listIngredient in listIngredients)
		{
			var newRow = new IngredientDeclarationRow(
				listIngredient.Id,
				this.SelectedDeclarationIngredient,
				this.DeclarationSet.CategoryAsDefault);
			newRows.Add(newRow);
		}

		// Computed before the new rows are added; afterwards the check would always be false.
		var isFirst = !this.IngredientDeclarationRows.Any(x =>
			x.DeclarationIngredientId == this.SelectedDeclarationIngredient.Id);
		this.IngredientDeclarationRows.AddRange(newRows);

		// If the linked ingredients ar empty, the first item would not be highlighted - when selecting an ingredient the first.
		if (isFirst)
		{
			// Selecting the first new row fills the second grid and the totals.
			OnIngredientSelected(newRows.First());
		}
	}

	/// <summary>
	/// Unlike HasChanges, flagged rows count only when their ingredient has update permission; any
	/// pending removal still counts.
	/// </summary>
	public override Task<bool> HasPendingChanges()
	{
		return Task.FromResult(this.IngredientDeclarationRows
			.Any(x => x.Ingredient.HasUpdatePermission && x.SaveRow) ||
		                       this.RowsToRemoveByIngredientId.Any());
	}

	/// <summary>
	/// Each row gets its original values back, removed rows return, and rows marked IsNew are
	/// dropped. Because the removed rows are re-added before the IsNew cleanup, a new row that was
	/// also removed is discarded rather than restored.
	/// </summary>
	public Task ClearPendingChanges()
	{
		foreach (IngredientDeclarationRow row in this.IngredientDeclarationRows)
		{
			row.Percentage = row.OriginalPercentage;
			row.Addenda = row.OriginalAddenda;
			row.DefaultCategoryId = row.OriginalDefaultCategoryId;
			row.Allergens = row.OriginalAllergens;
			row.Origins = row.OriginalOrigins;
			row.ProcessingAid = row.OriginalProcessingAid;
			row.ParameterDeclarationValues = row.OriginalParameterDeclarationValues;
		}

		this.IngredientDeclarationRows.AddRange(this.RemovedRows);
		this.IngredientDeclarationRows.RemoveAll(x => x.IsNew);

		// Assigning a new dictionary through the property raises the HasChanges notification.
		this.RowsToRemoveByIngredientId = new Dictionary<int, List<IngredientDeclarationRow>>();
		this.RemovedRows.Clear();

		return Task.CompletedTask;
	}

	/// <summary>
	/// Sends the rows flagged SaveRow, the removal dictionary and the set's Id; the JSON reply
	/// holds the rows that received keys. Validation lives in BeforeSave, which this method does
	/// not call, and the method always returns true.
	/// </summary>
	public async Task<bool> SaveLinkedIngredients()
	{
		var arg = new UpdateLinkedIngredientsArg(
			this.IngredientDeclarationRows.Where(x => x.SaveRow),
			this.RowsToRemoveByIngredientId,
			this.DeclarationSet.Id);

		List<IngredientDeclarationRow> newlyAddedRows =
			(await ExecuteFunction(ApiFunction.UpdateLinkedIngredients, new DeclarationSet(), arg))
			.Result.Json.FromJson<List<IngredientDeclarationRow>>();

		UpdateChangesAfterSave(newlyAddedRows);

		return true;
	}

	/// <summary>
	/// Updates the local data to match the saved data.
	/// </summary>
	/// <param name="newlyAddedRows">The rows for which a new key was assigned.</param>
	public void UpdateChangesAfterSave(List<IngredientDeclarationRow> newlyAddedRows)
	{
		// Rows without a key are matched to returned rows by ingredient, declaration ingredient
		// and category. BeforeSave's uniqueness check keeps that combination unique, so each match
		// is unambiguous.
		foreach (IngredientDeclarationRow row in this.IngredientDeclarationRows.Where(x => !x.Key.HasValue))
		{
			// Every row still without a key must have a match among the returned rows; First
			// throws if the server returned none for the same ingredient, declaration ingredient
			// and category combination.
			IngredientDeclarationRow keyingRow = newlyAddedRows.First(x =>
				x.IngredientId == row.IngredientId &&
				x.DeclarationIngredientId == row.DeclarationIngredientId &&
				x.DefaultCategoryId == row.DefaultCategoryId);

			row.Key = keyingRow.Key;
		}

		// Update the original values to the saved values.
		foreach (IngredientDeclarationRow? row in this.IngredientDeclarationRows.Where(x =>
			         x.Ingredient.HasUpdatePermission))
		{
			row.OriginalPercentage = row.Percentage;
			row.OriginalAddenda = row.Addenda;
			row.OriginalDefaultCategoryId = row.DefaultCategoryId;
			row.OriginalAllergens = row.Allergens;
			row.OriginalOrigins = row.Origins;
			row.OriginalProcessingAid = row.ProcessingAid;
			row.OriginalParameterDeclarationValues = row.ParameterDeclarationValues;
			row.IsNew = false;
		}

		// Rows whose ingredient lacks update permission are set back to their original values.
		foreach (IngredientDeclarationRow? row in this.IngredientDeclarationRows.Where(x =>
			         !x.Ingredient.HasUpdatePermission))
		{
			row.Percentage = row.OriginalPercentage;
			row.Addenda = row.OriginalAddenda;
			row.DefaultCategoryId = row.OriginalDefaultCategoryId;
			row.Allergens = row.OriginalAllergens;
			row.Origins = row.OriginalOrigins;
			row.ProcessingAid = row.OriginalProcessingAid;
			row.ParameterDeclarationValues = row.OriginalParameterDeclarationValues;
		}

		// Remove rows that were deleted via the "Additives" action menu
		this.RowsToRemoveByIngredientId = new Dictionary<int, List<IngredientDeclarationRow>>();
		this.RemovedRows.Clear();

		// After saving, rows with no percentage are dropped from the collection; for example, a
		// row whose percentage was emptied leaves both grids.
		List<IngredientDeclarationRow> rowsToRemove = this.IngredientDeclarationRows
			.Where(x => x.Percentage is null).ToList();
		this.IngredientDeclarationRows.RemoveRange(rowsToRemove);
	}

	/// <summary>
	/// Returns true at once when nothing changed. It then checks, in order: update permission on
	/// the touched ingredients (with a Yes/No prompt), duplicate combinations, and additive rows
	/// without a category. Either of the last two shows a message and returns false.
	/// </summary>
	public async Task<bool> BeforeSave()
	{
		if (!this.HasChanges)
		{
			return true;
		}

		IEnumerable<IngredientDeclarationRow> ingredientDeclarationValuesToUpdate =
			this.IngredientDeclarationRows.Where(x => x.SaveRow);
		// Union gives each touched ingredient id once, whether it comes from a removal, a row to
		// save, or both.
		IEnumerable<int> ingredientIds = this.RowsToRemoveByIngredientId.Keys
			.Union(ingredientDeclarationValuesToUpdate.Select(x => x.IngredientId).ToList());

		// Loads all ingredient list objects and keeps only the touched ids before checking update
		// permission.
		IEnumerable<ListIngredient> ingredients =
			(await ApiClient.GetListObjects<ListIngredient>()).Where(x => ingredientIds.Contains(x.Id));
		if (ingredients.Any(x => !x.HasUpdatePermission))
		{
			bool? result = DialogProvider.ShowMessageBox(
				this,
				BestmixToken.MsgBox_IngredientsInsufficientPermissionsContinue,
				NorrorelTranslateToken.MsgBox_SavePendingChangesTitle,
				MsgBoxButton.YesNo,
				MsgBoxImage.Question);

			// Only an explicit No aborts; a null result from the message box lets saving continue.
			if (result is false)
			{
				return false;
			}
		}

		// Rows are grouped on ingredient, declaration ingredient and category; any group with more
		// than one row is a duplicate. DistinctBy keeps one row per ingredient so each
		// ingredient is listed once in the message, even if it has several duplicate groups.
		List<IngredientDeclarationRow> combinationNotUnique = this.IngredientDeclarationRows.GroupBy(x =>
				new
				{
					x.IngredientId,
					x.DeclarationIngredientId,
					x.DefaultCategoryId
				})
			.Where(x => x.Count() > 1).SelectMany(x => x)
			.DistinctBy(x => x.IngredientId).ToList();

		if (combinationNotUnique.Any())
		{
			// Each offending ingredient adds one line; the customer part is left out when
			// CustomerId equals -1.
			string issues = string.Empty;
			combinationNotUnique.ForEach(x =>
			{
				issues += "\nIngredient " + x.Ingredient.Code + " - " + x.Ingredient.DescriptionOrNoDescription +
				          (x.Ingredient.CustomerId == -1 ? "" : " - Customer " + x.Ingredient.CustomerDescription);
			});

			DialogProvider.ShowMessageBox(
				this,
				BestmixToken.ErrMsg_SaveNotPossibleCombinationOfDeclarationIngredientAndCategoryIsNotUnique
					.WithParams(issues),
				NorrorelTranslateToken.MsgBox_SaveFailedTitle,
				MsgBoxButton.OK,
				MsgBoxImage.Question);

			// Prevent dialog close.
			return false;
		}

		// Only rows about to be saved are checked, and only additive ones, matching the
		// required-value decorator on the category cell.
		IEnumerable<IngredientDeclarationRow> ingredientsWithoutCategory = ingredientDeclarationValuesToUpdate.Where(x =>
			x.IsTypeAdditive && x.DefaultCategoryId is null);
		if (ingredientsWithoutCategory.Any())
		{
			// Lines list the ingredient, its customer unless CustomerId is -1, and the declaration
			// ingredient lacking a category.
			string issues = string.Empty;
			ingredientsWithoutCategory.ForEach(x =>
			{
				issues += "\nIngredient " + x.Ingredient.Code + " - " + x.Ingredient.DescriptionOrNoDescription +
				          (x.Ingredient.CustomerId == -1 ? "" : " - Customer " + x.Ingredient.CustomerDescription) +
				          " - Declaration ingredient " + x.DeclarationIngredient.Code + " - " +
				          x.DeclarationIngredient.DescriptionOrNoDescriptionWithoutTags;
			});

			DialogProvider.ShowMessageBox(
				this,
				BestmixToken.ErrMsg_SaveNotPossibleCategoryNotSelectedForFollowingDeclarationIngredients.WithParams(
					issues),
				NorrorelTranslateToken.MsgBox_SaveFailedTitle,
				MsgBoxButton.OK,
				MsgBoxImage.Question);

			// Prevent dialog close.
			return false;
		}

		return true;
	}

	#endregion
	
	/// <summary>
	/// Selects the layout: Tab gives read-only columns with an edit button, Dialog gives editable
	/// columns with add and remove actions.
	/// </summary>
	public enum ViewModelOrigin
	{
		Tab,
		Dialog
	}
}
