/*
 * Lets the user edit and save a recipe's label selections per product master and, when allowed,
 * which compendium rules apply. OnInitialized builds the button bar and the label grid, then
 * LoadProductMasters asks the server to initialize declaration data for the recipe, which fills
 * both row collections. Cloned snapshots of the rows are taken right after loading, and
 * CheckForChanges compares the live rows against them to find pending edits. With compendium
 * access, a product-master grid picks the product master whose rules the compendium grid is
 * filtered to. Saving validates the label rows and sends them with the used compendium rules to
 * the server. It then passes the declaration set ids in use to a shared function, marks the recipe
 * declaration dirty when something changed and retakes the snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
	/// <summary>
	/// Implements ICanSaveAndClose through Save and SaveAndClose, and IHasButtonBar through Buttons
	/// and ButtonBarAutomationID. CanSave is fixed in the constructor, so whether saving is
	/// possible does not change while the dialog is open.
	/// </summary>
	public class RecipeDeclarationSettingsEditViewModel : DialogViewModelBase, ICanSaveAndClose, IHasButtonBar
	{
		#region Fields

		/// <summary>
		/// The recipe whose declaration is edited. LoadProductMasters writes its product master
		/// link and timestamps, and the save calls pass it to the server.
		/// </summary>
		private readonly Recipe _recipe;
		/// <summary>
		/// Created in OnInitialized before LoadProductMasters runs, because LoadProductMasters
		/// reads UseRecipeVersions from it.
		/// </summary>
		private ApplicationSettings _appSettings;
		/// <summary>
		/// Cloned snapshot of the label rows as last loaded or saved. CheckForChanges compares
		/// against it by index. The save uses its product master ids to send placeholder rows for
		/// product masters that no longer have any rows.
		/// </summary>
		private readonly List<ProductMasterLabelDefinitionRow> _imageProductMasterLabelDefinitions = new List<ProductMasterLabelDefinitionRow>();
		/// <summary>
		/// Cloned snapshot of the compendium rule rows. It is filled only when
		/// HasAccessCompendiumRules is true, and it is compared with the live rows by index.
		/// </summary>
		private readonly List<ProductMasterCompendiumRuleRow> _imageProductMasterCompendiumRules = new List<ProductMasterCompendiumRuleRow>();

		#endregion Fields

		#region Properties

		public bool HasAccessCompendiumRules { get; }

		/// <summary>
		/// True only with more than one product master. A null list gives a null count, and null
		/// &gt; 1 is false.
		/// </summary>
		public bool ShowProductMastersContext => ProductMasters?.Count > 1;

		/// <summary>
		/// Evaluated on each read. Users with the ignore-blocked-recipe permission never see it
		/// true. While it is true, LoadProductMasters shows an error and loads nothing.
		/// </summary>
		public bool HasBlockedFormula => !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false) && BlockedRecipeHelper.HasBlockedIncludedFormulas(_recipe);

		public override NorrorelTranslateToken DisplayToken
		{
			get
			{
				// The domain type name, lowered to suit the UI language, and the recipe display
				// value fill the title token's two parameters.
				return BestmixToken.UiLabel_RecipeEditDeclarationSettings.WithParams(_recipe.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), _recipe.DisplayValue);
			}
		}

		public NorrorelTranslateToken SelectionsToken => BestmixToken.Navigation_Selections;

		public NorrorelTranslateToken CompendiumRulesToken => BestmixDomainType.CompendiumRule.TranslateTokenPlural;

		private NorrorelTranslateToken selectedProductMastersDisplayValue;
		public NorrorelTranslateToken SelectedProductMastersDisplayValue
		{
			get => selectedProductMastersDisplayValue;
			set
			{
				if (Equals(selectedProductMastersDisplayValue, value))
					return;

				selectedProductMastersDisplayValue = value;
				OnPropertyChanged(nameof(SelectedProductMastersDisplayValue));
			}
		}

		private ListProductMaster selectedProductMaster;
		public ListProductMaster SelectedProductMaster
		{
			get => selectedProductMaster;
			set
			{
				if (Equals(selectedProductMaster, value))
					return;

				selectedProductMaster = value;
				OnPropertyChanged(nameof(SelectedProductMaster));
			}
		}

		public IControlUserSetting DeclarationGridUserSettings => UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_Edit_DeclarationGrid);

		public IControlUserSetting CompendiumRulesGridUserSettings => UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_Edit_CompendiumRulesGrid);

		/// <summary>
		/// Layout string set once in the constructor: "*,Auto,*" with compendium access, otherwise
		/// "*".
		/// </summary>
		public string DeclarationGridRows { get; }
		/// <summary>
		/// Set once in the constructor from ShowProductMastersContext. It therefore reflects the
		/// product masters passed in, not those loaded later by LoadProductMasters.
		/// </summary>
		public string CompendiumRulesGridColumns { get; }

		public override NorrorelImage Image => BestmixImage.Label;

		private NorrorelMenuItemCollection buttons;
		public NorrorelMenuItemCollection Buttons
		{
			get => buttons;
			set
			{
				if (Equals(buttons, value))
					return;

				buttons = value;
				OnPropertyChanged(nameof(Buttons));
			}
		}

		public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

		private NorrorelGridContext<ProductMasterLabelDefinitionRow> productMasterLabelDefinitionsContext;
		public NorrorelGridContext<ProductMasterLabelDefinitionRow> ProductMasterLabelDefinitionsContext
		{
			get => productMasterLabelDefinitionsContext;
			set
			{
				if (Equals(productMasterLabelDefinitionsContext, value))
					return;

				productMasterLabelDefinitionsContext = value;
				OnPropertyChanged(nameof(ProductMasterLabelDefinitionsContext));
			}
		}

		private INorrorelGridContext productMastersContext;
		public INorrorelGridContext ProductMastersContext
		{
			get => productMastersContext;
			private set
			{
				if (Equals(productMastersContext, value))
					return;
				productMastersContext = value;
				OnPropertyChanged(nameof(ProductMastersContext));
			}
		}

		private INorrorelGridContext compendiumRulesContext;
		public INorrorelGridContext CompendiumRulesContext
		{
			get => compendiumRulesContext;
			private set
			{
				if (Equals(compendiumRulesContext, value))
					return;

				compendiumRulesContext = value;
				OnPropertyChanged(nameof(CompendiumRulesContext));
			}
		}

		/// <summary>
		/// Read by the compendium grid through the delegate passed to CreateCompendiumRulesContext,
		/// and keyed on ProductMasterId. It is replaced, not mutated, whenever another product
		/// master is chosen.
		/// </summary>
		private NorrorelFilter<ProductMasterCompendiumRuleRow> productMasterFilter;
		public NorrorelFilter<ProductMasterCompendiumRuleRow> ProductMasterFilter
		{
			get => productMasterFilter;
			private set
			{
				if (Equals(productMasterFilter, value))
					return;

				productMasterFilter = value;
				OnPropertyChanged(nameof(ProductMasterFilter));
			}
		}

		/// <summary>
		/// Replaced as a whole by LoadProductMasters and LoadProductMasterSelections. The grid's
		/// DynamicItems delegate reads this property each time it is invoked, so it sees the
		/// replacement instance.
		/// </summary>
		private NorrorelObservableCollection<ProductMasterLabelDefinitionRow> productMasterLabelDefinitionRows = new NorrorelObservableCollection<ProductMasterLabelDefinitionRow>();
		public NorrorelObservableCollection<ProductMasterLabelDefinitionRow> ProductMasterLabelDefinitionRows
		{
			get => productMasterLabelDefinitionRows;
			set
			{
				if (Equals(productMasterLabelDefinitionRows, value))
					return;

				productMasterLabelDefinitionRows = value;
				OnPropertyChanged(nameof(ProductMasterLabelDefinitionRows));
			}
		}

		/// <summary>
		/// Replaced as a whole by LoadProductMasters and ValidateCompendiumRules. The compendium
		/// grid reads it through a delegate, so a new instance is picked up the same way.
		/// </summary>
		private NorrorelObservableCollection<ProductMasterCompendiumRuleRow> productMasterCompendiumRulesRows = new NorrorelObservableCollection<ProductMasterCompendiumRuleRow>();
		public NorrorelObservableCollection<ProductMasterCompendiumRuleRow> ProductMasterCompendiumRulesRows
		{
			get => productMasterCompendiumRulesRows;
			set
			{
				if (Equals(productMasterCompendiumRulesRows, value))
					return;

				productMasterCompendiumRulesRows = value;
				OnPropertyChanged(nameof(ProductMasterCompendiumRulesRows));
			}
		}

		/// <summary>
		/// The setter also raises ShowProductMastersContext, because that property is derived from
		/// this list's count.
		/// </summary>
		public IList<ListProductMaster> ProductMasters
		{
			get => productMasters;
			set
			{
				if (Equals(productMasters, value))
					return;

				productMasters = value;
				OnPropertyChanged(nameof(ShowProductMastersContext));
				OnPropertyChanged(nameof(ProductMasters));
			}
		}

		/// <summary>
		/// Used by copy and remove to leave out rows that are not actual rows or are read-only.
		/// </summary>
		private bool RowNotEligibleForSaving(ProductMasterLabelDefinitionRow row)
		{
			return !row.IsActualRow || row.IsReadOnly;
		}

		private IList<ListProductMaster> productMasters;

		#endregion Properties

		#region Constructors

		/// <summary>
		/// ProductMasters is assigned before the layout strings are computed, because
		/// CompendiumRulesGridColumns reads ShowProductMastersContext.
		/// </summary>
		public RecipeDeclarationSettingsEditViewModel(Recipe recipe, IList<ListProductMaster> productMasters, bool hasAccessCompendiumRules, bool hasAccessUpdate, bool isViewMode)
		{
			_recipe = recipe;
			UseModernStyle = false;
			ProductMasters = productMasters;
			HasAccessCompendiumRules = hasAccessCompendiumRules;
			DeclarationGridRows = HasAccessCompendiumRules ? "*,Auto,*" : "*";
			// Must follow the ProductMasters assignment. With two or more product masters passed
			// in, the columns become "*,Auto,*"; with zero or one they stay "*".
			CompendiumRulesGridColumns = ShowProductMastersContext ? "*,Auto,*" : "*";
			ReserveSpaceForBottomButtons = false;
			// For example, update access with isViewMode true gives CanSave false. That disables
			// both save buttons and makes HandlePendingChanges return true at once.
			CanSave = hasAccessUpdate && !isViewMode;
		}

		#endregion Constructors

		#region Standard Events

		/// <summary>
		/// The order matters. _appSettings must exist before LoadProductMasters, and the grid
		/// context must exist before rows arrive. The label snapshot is taken only after
		/// LoadProductMasters has filled the rows, otherwise every loaded row would count as a
		/// change.
		/// </summary>
		public override async Task OnInitialized()
		{
			await base.OnInitialized();
			_appSettings = new ApplicationSettings(ClientContext);
			CreateButtonBar();
			// Runs on the still-empty initial collection. LoadProductMasters later replaces the
			// collection and runs the helper again on the loaded rows.
			await DeclarationViewModelHelper.InitializeAlternativeSetLists(ProductMasterLabelDefinitionRows, ApiClient);
			await CreateProductMasterLabelDefinitionsContext();
			await LoadProductMasters();

			// If LoadProductMasters returned early because of a blocked formula or a server error,
			// this snapshot mirrors whatever rows are present, possibly none.
			_imageProductMasterLabelDefinitions.AddRange(ProductMasterLabelDefinitionRows.Select(x => x.Clone()));
			if (HasAccessCompendiumRules)
			{
				// A failure while building the product master grid is only logged, with the count
				// and ids of the product masters. ProductMastersContext then stays null, and the
				// later Select call tolerates that through the null-conditional operator.
				try
				{
					ProductMastersContext = RecipeCompendiumRulesViewModelHelper.CreateProductMastersContext(() => ProductMasters, SelectedProductMasterChanged);
				}
				catch (System.Exception ex)
				{
					NorrorelTracker.TrackTrace(NorrorelTrackCategory.ClientLogs, $"{ex.InnerException?.Message} : One of the following ProductMasters {ProductMasters.Count} couldn't find it's DisplayValue: {string.Join(", ", ProductMasters.Select(x => x.Id))}");
				}
				// The compendium filter starts on the first product master. With none,
				// ProductMasterFilter stays null.
				if (ProductMasters.Any())
				{
					ProductMasterFilter = new NorrorelFilter<ProductMasterCompendiumRuleRow>(x => x.ProductMasterId, ProductMasters.First().Id);
				}
				// The grid reads its rows and its filter through delegates, so later replacements
				// of ProductMasterCompendiumRulesRows or ProductMasterFilter reach it without
				// rebuilding the context.
				var compendiumRulesGrid = RecipeCompendiumRulesViewModelHelper.CreateCompendiumRulesContext(() => ProductMasterCompendiumRulesRows, () => ProductMasterFilter, UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_Edit_CompendiumRulesGridDetails), true);
				compendiumRulesGrid.EmptyStatesManager.WithPropertiesForState(NorrorelViewEmptyState.Empty.Name, BestmixToken.UiLabel_NoCompendiumRulesApplicable, NorrorelTranslateToken.Empty);
				compendiumRulesGrid.EmptyStatesManager.ViewSize = Norrorel.Framework.Frontend.Classes.EmptyStatesView.EEmptyStatesViewSize.Normal;
				CompendiumRulesContext = compendiumRulesGrid;

				// Taken after LoadProductMasters filled the compendium rows, so the unchanged
				// loaded rules do not count as pending changes.
				_imageProductMasterCompendiumRules.AddRange(ProductMasterCompendiumRulesRows.Select(x => x.Clone()));

				// Selects the first product master in its grid and mirrors it into
				// SelectedProductMaster and the display token, matching the filter set above.
				if (ProductMasters.Any())
				{
					var pm = ProductMasters.First();
					ProductMastersContext?.Select(pm.Id);
					SelectedProductMaster = pm;
					SelectedProductMastersDisplayValue = pm.DisplayToken;
				}
				else
				{
					SelectedProductMastersDisplayValue = BestmixToken.UILabel_NoProductMasterSelectedYet;
				}
			}
		}

		/// <summary>
		/// Groups with priorities 10 and 50 are created, but all three buttons are placed in group
		/// 10. The values 10, 20 and 50 passed to the builders are separate from the group each
		/// button is added to.
		/// </summary>
		private void CreateButtonBar()
		{
			var allGroups = new NorrorelMenuItemGroupCollection();
			allGroups.GetOrCreateGroupWithPriority(10);
			allGroups.GetOrCreateGroupWithPriority(50);

			var saveCloseButton = ButtonBuilder.CreateSaveCloseButton(this, () => CanSave, 10);
			var saveButton = ButtonBuilder.CreateSaveButton(this, () => CanSave, 20);

			var closeButton = ButtonBuilder.CreateCloseButton(this, () => true, 50);
			// Replaces the command made by the builder, so the button and Ctrl+F4 both invoke
			// CloseDialog with true.
			closeButton.Command = CommandBuilder.Create(() => CloseDialog(true), null, Key.F4, ModifierKeys.Control);

			allGroups.AddToSpecificGroup(10, saveCloseButton);
			allGroups.AddToSpecificGroup(10, saveButton);
			allGroups.AddToSpecificGroup(10, closeButton);

			Buttons = allGroups.OrderGroupsByPriority().GetJoinedGroupCollections();
		}

		#endregion Standard Events

		#region Implementations

		#region ICanSaveAndClose

		public bool CanSave { get; }

		/// <summary>
		/// Saving means saving the product master selections; both SaveAndClose and
		/// HandlePendingChanges go through here.
		/// </summary>
		public async Task<bool> Save()
		{
			return await SaveProductMasterSelections();
		}

		/// <summary>
		/// Closes only when Save returns true, so validation or server failures keep the dialog
		/// open with the edits intact.
		/// </summary>
		public async Task SaveAndClose()
		{
			if (await Save())
			{
				await CloseDialog.Invoke(true);
			}
		}

		#endregion ICanSaveAndClose

		#endregion Implementations

		/// <summary>
		/// Returns true when the caller may continue. Read-only dialogs and dialogs without changes
		/// continue at once. Otherwise the keep-changes prompt decides: null blocks, false
		/// continues without saving, and true continues only if Save succeeds.
		/// </summary>
		public override async Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null)
		{
			if (!CanSave)
			{
				return true;
			}

			if (!CheckForChanges())
			{
				return await Task.FromResult(true);
			}

			var result = ShowKeepPendingChangesMessage();
			if (result == null)
			{
				return false;
			}

			return result == false || await Save();
		}

		/// <summary>
		/// The base result is discarded; only CheckForChanges decides.
		/// </summary>
		public override async Task<bool> HasPendingChanges()
		{
			await base.HasPendingChanges();
			return CheckForChanges();
		}

		/// <summary>
		/// Compares each snapshot row with the live row at the same index, so any difference in
		/// count counts as a change. For example, a snapshot of 3 rows against 4 live rows after a
		/// copy returns true without comparing any fields. Compendium rows are checked only with
		/// compendium access.
		/// </summary>
		private bool CheckForChanges()
		{
			if (_imageProductMasterLabelDefinitions.Count == ProductMasterLabelDefinitionRows.Count)
			{
				if (_imageProductMasterLabelDefinitions.Where((row, itr) => HasRowChanges(row, ProductMasterLabelDefinitionRows[itr])).Any())
				{
					return true;
				}
			}
			else
			{
				return true;
			}

			if (HasAccessCompendiumRules)
			{
				if (_imageProductMasterCompendiumRules.Count == ProductMasterCompendiumRulesRows.Count)
				{
					if (_imageProductMasterCompendiumRules.Where((row, itr) => HasRowChanges(row, ProductMasterCompendiumRulesRows[itr])).Any())
					{
						return true;
					}
				}
				else
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Extra languages and servings are compared as sets of entity ids, so their order does not
		/// matter. Only the fields in this expression take part; Code, SiteId, CustomerId and the
		/// descriptions are not part of the comparison.
		/// </summary>
		private static bool HasRowChanges(ProductMasterLabelDefinitionRow rowA, ProductMasterLabelDefinitionRow rowB)
		{
			return !(rowA.Use == rowB.Use
			         && rowA.LabelDefinitionId == rowB.LabelDefinitionId
			         && rowA.FolderId == rowB.FolderId
			         && rowA.DeclarationSetId == rowB.DeclarationSetId
			         && rowA.AlternativeSetId == rowB.AlternativeSetId
			         && rowA.Language1Id == rowB.Language1Id
			         && rowA.ExtraLanguageIds.EntityIds.ToHashSet()
				         .SetEquals(rowB.ExtraLanguageIds.EntityIds)
			         && rowA.ServingIds.EntityIds.ToHashSet().SetEquals(rowB.ServingIds.EntityIds));
		}

		/// <summary>
		/// Only the Use flag is compared for compendium rule rows.
		/// </summary>
		private static bool HasRowChanges(ProductMasterCompendiumRuleRow rowA, ProductMasterCompendiumRuleRow rowB)
		{
			return !(rowA.Use == rowB.Use);
		}

		/// <summary>
		/// Fetches the lookup lists first, then defines one column per setting. Every column except
		/// the product master label becomes read-only on rows flagged IsReadOnly. Each foreign-key
		/// lookup writes the chosen id back to the row through its change handler.
		/// </summary>
		private async Task CreateProductMasterLabelDefinitionsContext()
		{
			var labelFolders = await ApiClient.GetListObjects<ListFolder>();
			// Folders are first narrowed to those where the user may create labels, then to
			// folders of the Label domain type.
			labelFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(labelFolders, BestmixDomainType.Label, "FolderId", EntityPermission.Create);
			labelFolders = labelFolders.Where(x => x.DomainTypeName == "Label").ToList();

			var labelDefinitions = await ApiClient.GetListObjects<ListLabelDefinition>();
			var declarationSets = await ApiClient.GetListObjects<ListDeclarationSet>();
			var languages = await ApiClient.GetListObjects<ListDataLanguage>();
			// Sites and customers need read permission, and id -1 is left out of both lookups.
			// OnCustomerChanged stores that same value when the customer is cleared.
			var allowedSites = (await ApiClient.GetListObjects<ListSite>()).Where(s => s.HasReadPermission && s.Id != -1).ToList();
			var allowedCustomers = (await ApiClient.GetListObjects<ListCustomer>()).Where(s => s.HasReadPermission && s.Id != -1).ToList();

			var grid = new NorrorelGridContext<ProductMasterLabelDefinitionRow>();
			grid.AddFieldCheckBox(BestmixToken.Field_Use,
					x => x.Use)
				.WithShowCheckboxAutoFilterOptions()
				.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly);
			// Code is limited to 20 characters. Its decorator is passed the field name and the
			// row's OverrideCode.
			grid.AddFieldText(NorrorelTranslateToken.Field_Code,
					x => x.Code, true)
				.WithMaxLength(20)
				.WithDecorator(x => DeclarationViewModelHelper.Decorating(x, nameof(ProductMasterLabelDefinitionRow.Code), ((ProductMasterLabelDefinitionRow)x.CurrentRow).OverrideCode))
				.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly);
			grid.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description,
					x => x.Description, true)
				.WithDecorator(x => DeclarationViewModelHelper.HighlightOverride(((ProductMasterLabelDefinitionRow)x.CurrentRow).OverrideDescription))
				.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly);
			// Extended description starts hidden.
			grid.AddFieldMultiLanguage(NorrorelTranslateToken.Field_ExtendedDescription,
					x => x.ExtendedDescription, true)
				.WithDecorator(x => DeclarationViewModelHelper.HighlightOverride(((ProductMasterLabelDefinitionRow)x.CurrentRow).OverrideExtendedDescription))
				.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly)
				.WithIsVisible(false);
			grid.AddFieldForeignKeyLookup(this, BestmixDomainType.Site.TranslateToken, x => x.Site, allowedSites, OnSiteChanged, true)
				.WithDecorator(x => DeclarationViewModelHelper.Decorating(x, nameof(ProductMasterLabelDefinitionRow.SiteId), ((ProductMasterLabelDefinitionRow)x.CurrentRow).OverrideSite))
				.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly);
			grid.AddFieldForeignKeyLookup(this, BestmixDomainType.Customer.TranslateToken, x => x.Customer, allowedCustomers, OnCustomerChanged, false)
				.WithDecorator(x => DeclarationViewModelHelper.Decorating(x, nameof(ProductMasterLabelDefinitionRow.CustomerId), ((ProductMasterLabelDefinitionRow)x.CurrentRow).OverrideCustomer))
				.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly)
				.WithShowClearButton(true);
			grid.AddFieldForeignKeyLookup(this, NorrorelTranslateToken.Field_Folder, x => x.Folder, labelFolders, OnFolderChanged, true)
				.WithDecorator(x => DeclarationViewModelHelper.Decorating(x, nameof(ProductMasterLabelDefinitionRow.FolderId)))
				.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly);
			// The product master is shown as plain text and has no editor in this grid.
			grid.AddFieldLabel(BestmixDomainType.ProductMaster.TranslateToken,
					x => x.ProductMaster.DisplayValue);
			// Choosing a label definition fills in the declaration set and alternative set
			// defaults through OnLabelDefinitionChanged.
			grid.AddFieldForeignKeyLookup(this, BestmixDomainType.LabelDefinition.TranslateToken, x => x.LabelDefinition, labelDefinitions, OnLabelDefinitionChanged, true)
				.WithDecorator(x => DeclarationViewModelHelper.Decorating(x, nameof(ProductMasterLabelDefinitionRow.LabelDefinitionId)))
				.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly);
			// The declaration set change goes to DeclarationViewModelHelper together with
			// ApiClient.
			grid.AddFieldForeignKeyLookup(this, BestmixDomainType.DeclarationSet.TranslateToken, x => x.DeclarationSet, declarationSets, (row, value) => DeclarationViewModelHelper.OnDeclarationSetChanged(row, value, ApiClient), true)
				.WithDecorator(x => DeclarationViewModelHelper.Decorating(x, nameof(ProductMasterLabelDefinitionRow.DeclarationSetId), ((ProductMasterLabelDefinitionRow)x.CurrentRow).OverrideDeclarationSet))
				.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly);
			// The choices come from each row's own AlternativeSets list. That is why rows are
			// passed to InitializeAlternativeSetLists after loading, copying or a label definition
			// change.
			grid.AddFieldForeignKeyLookup(this, BestmixDomainType.AlternativeSet.TranslateToken, x => x.AlternativeSet, x => x.AlternativeSets, OnAlternativeSetChanged, false)
				.WithDecorator(x => DeclarationViewModelHelper.HighlightOverride(((ProductMasterLabelDefinitionRow)x.CurrentRow).OverrideAlternativeSet))
				.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly)
				.WithAllowNullInput()
				.ShowClearButton = true;
			grid.AddFieldForeignKeyLookup(this, BestmixToken.Field_MainLanguage, x => x.Language1, languages, OnLanguage1Changed, true)
				.WithDecorator(x => DeclarationViewModelHelper.Decorating(x, nameof(ProductMasterLabelDefinitionRow.Language1Id)))
				.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly);
			// The cell shows ExtraLanguagesDisplayValue. Selecting and clearing go through
			// LabelSelectionCommandProvider commands instead of inline editing.
			grid.AddFieldMultiSelect(BestmixToken.Field_ExtraLanguages,
					x => x.ExtraLanguagesDisplayValue, CommandBuilder.CreateAsync(x => LabelSelectionCommandProvider.SelectExtraLanguages(this, x)),
					CommandBuilder.CreateAsync(LabelSelectionCommandProvider.ClearExtraLanguages))
				.WithIsOneWayBinding(true)
				.WithWidthInPixels(200)
				.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly);
			// The servings column is added only when the food or pet food feature is enabled.
			if (Permissions.HasFeature(BestmixFeature.FoodOrPetFood))
			{
				grid.AddFieldMultiSelect(BestmixToken.Navigation_Servings,
						x => x.ServingsDisplayValue, CommandBuilder.CreateAsync(x => LabelSelectionCommandProvider.SelectServingsWithPropertyLabelId(this, x)),
						CommandBuilder.CreateAsync(LabelSelectionCommandProvider.ClearServings))
					.WithIsOneWayBinding(true)
					.WithWidthInPixels(200)
					.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly);
			}
			grid.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_DeclarationEditGrid);
			grid.DynamicItems = () => ProductMasterLabelDefinitionRows;
			grid.EmptyStatesManager.ViewSize = Norrorel.Framework.Frontend.Classes.EmptyStatesView.EEmptyStatesViewSize.Normal;
			grid.ShowEditorButtonsAlways = true;
			// The context menu offers copying and removing the selected rows.
			grid.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(BestmixToken.Button_CopySelections, NorrorelImage.Copy, CommandBuilder.CreateAsync(CopyProductMasterSelections)),
				new NorrorelMenuButton(BestmixToken.Button_RemoveSelections, NorrorelImage.Delete, CommandBuilder.CreateAsync(RemoveProductMasterSelections)));

			ProductMasterLabelDefinitionsContext = grid;
		}

		/// <summary>
		/// Appends clones of the eligible selected rows and then selects the clones. If no eligible
		/// row is selected, nothing happens. Row coloring is recomputed after the rows are added.
		/// </summary>
		public async Task CopyProductMasterSelections()
		{
			var selectedRows = ProductMasterLabelDefinitionsContext.SelectedItems;
			_ = selectedRows.RemoveAll(RowNotEligibleForSaving);
			if (selectedRows.IsNullOrEmpty())
			{
				return;
			}

			// The clones get their alternative set lists initialized before they join the
			// collection, so their lookup column has choices.
			var clonedRows = NorrorelCloner.Clone(selectedRows);
			await DeclarationViewModelHelper.InitializeAlternativeSetLists(clonedRows, ApiClient);
			ProductMasterLabelDefinitionRows.AddRange(clonedRows);
			DeclarationViewModelHelper.SetCustomRowColoring(ProductMasterLabelDefinitionRows);
			ProductMasterLabelDefinitionsContext.SelectedItems = clonedRows;
		}

		/// <summary>
		/// Replaces the label rows with the rows the server stores for this recipe id; when the
		/// call fails, the current rows stay. The snapshot is not retaken, so loaded rows that
		/// differ from it show as pending changes.
		/// </summary>
		public async Task LoadProductMasterSelections()
		{
			var result = await ExecuteFunction(ApiFunction.RecipeDeclarationLoadProductMasterRows, new Recipe(), new FunctionArgument().WithInt(_recipe.Id));
			if (result.Success)
			{
				ProductMasterLabelDefinitionRows = result.Result.Json.FromJson<NorrorelObservableCollection<ProductMasterLabelDefinitionRow>>();
				await DeclarationViewModelHelper.InitializeAlternativeSetLists(ProductMasterLabelDefinitionRows, ApiClient);
			}

			await Task.CompletedTask;
		}

		/// <summary>
		/// Sends the recipe JSON without related data and replaces the compendium rows with the
		/// server's answer. ResetProductMasterDisplayValue then moves the selection if the selected
		/// product master has no rules left.
		/// </summary>
		public async Task ValidateCompendiumRules()
		{
			var productMasterCompendiumRulesRows = ((await ExecuteFunction(ApiFunction.RecipeDeclarationValidateCompendiumRules, new Recipe(), new FunctionArgument() {Json = _recipe.ToJsonWithoutRelatedData()})).Result.Json).FromJson<NorrorelObservableCollection<ProductMasterCompendiumRuleRow>>();
			ProductMasterCompendiumRulesRows = productMasterCompendiumRulesRows;
			ResetProductMasterDisplayValue();
		}

		/// <summary>
		/// Stops with an error message when a blocked formula is included. Otherwise it reloads the
		/// product masters (with compendium access), asks the server to initialize declaration data
		/// and, when no error is returned, replaces both row collections. When the server reports a
		/// linked product master, the link id, timestamp and modification data are copied into the
		/// recipe. With recipe versions the link is also sent for all versions, and the product
		/// master list is reloaded.
		/// </summary>
		public async Task LoadProductMasters()
		{
			if (HasBlockedFormula)
			{
				DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_LoadingProductMastersCompositionContainsBlockedFormula, image: MsgBoxImage.Error);
				return;
			}

			if (HasAccessCompendiumRules)
			{
				ProductMasters = await GetProductMasters();
			}

			var result = await ExecuteFunction(ApiFunction.RecipeInitializeDeclarationData, new Recipe(), new FunctionArgument { Json = _recipe.ToJsonWithoutRelatedData(), Bool = true });
			var initializationData = result.Result.Json.FromJson<RecipeInitializeDeclarationDataResult>();
			if (initializationData.ErrorResult == null)
			{
				// With exactly one label row, it waits for the list cache to hold that row's
				// product master. It also warns when the default label settings could not be
				// assigned.
				if (initializationData.ProductMasterLabelDefinitionRows.Count == 1)
				{
					var productMasterId = initializationData.ProductMasterLabelDefinitionRows.Select(x => x.ProductMasterId).First();
					await EnsureValidCacheForProductMasters(productMasterId);
					if (!initializationData.hasPermissionsDefaultLabelSettings)
					{
						DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_WarningDefaultLabelSelectionCannotBeAssigned, BestmixToken.UiLabel_LabelSelection, image: MsgBoxImage.Warning);
					}
				}

				// The JSON round trip turns the server's rows into new observable collections of
				// the row types.
				ProductMasterLabelDefinitionRows = initializationData.ProductMasterLabelDefinitionRows.ToJson().FromJson<NorrorelObservableCollection<ProductMasterLabelDefinitionRow>>();
				ProductMasterCompendiumRulesRows = initializationData.ProductMasterCompendiumRuleRows.ToJson().FromJson<NorrorelObservableCollection<ProductMasterCompendiumRuleRow>>();
				await DeclarationViewModelHelper.InitializeAlternativeSetLists(ProductMasterLabelDefinitionRows, ApiClient);
				if (initializationData.ProductMasterIsLinked)
				{
					_recipe.ActiveProductProductMasterId = initializationData.ProductMasterId;
					_recipe.Ts = initializationData.RecipeTs;
					_recipe.ModifiedOn = initializationData.RecipeModifiedOn;
					_recipe.ModifiedBy = initializationData.RecipeModifiedBy;
					if (_appSettings.UseRecipeVersions)
					{
						var linkInfo = new FormulaMasterGuidWithNewPmInfo(_recipe.FormulaMasterGuid.Value,
							initializationData.ProductMasterId, _recipe.Id);
						await ExecuteFunction(ApiFunction.UpdateActiveProductProductMasterIdForAllVersions, new Recipe(), new FunctionArgument().WithJsonObject(new List<FormulaMasterGuidWithNewPmInfo> {linkInfo}));
					}

					if (HasAccessCompendiumRules)
					{
						ProductMasters = await GetProductMasters();
					}
				}
			}
			else
			{
				var errorToken = initializationData.ErrorResult;
				// When the error token carries the recipe template domain type name as a
				// parameter, that parameter is replaced by the recipe's template description,
				// added last. If Remove returns false, the token is shown unchanged.
				if (errorToken.Parameters.Remove(BestmixDomainType.RecipeTemplate.Name))
				{
					errorToken.Parameters.Add(_recipe.FormulaTemplate.DescriptionOrNoDescription);
				}
				DialogProvider.ShowMessageBox(this, errorToken, BestmixToken.UILabel_LoadProductMasters, image: MsgBoxImage.Error);
				return;
			}

			DeclarationViewModelHelper.SetCustomRowColoring(ProductMasterLabelDefinitionRows);
			ResetProductMasterDisplayValue();
		}

		/// <summary>
		/// Polls every 500 ms until the list object for the id exists and is not blocked by
		/// security, and gives up after 10 retries, that is after about 5 seconds of waiting plus
		/// request time. It reports nothing either way, and callers simply go on.
		/// </summary>
		private async Task EnsureValidCacheForProductMasters(int id)
		{
			// Must make sure the cache is updated as all actions happen on the DTO
			// Needed for NBP-28510 : Declaration tab lookup columns populate Code, Site, Customer but not Short desc, Long desc and Alt. desc.
			var productMaster = (await ApiClient.GetListObjects<ListProductMaster>(ApiFilter.ForId(id))).FirstOrDefault();
			var retryTimeout = 0;
			while (productMaster == null || productMaster.BlockedBySecurity)
			{
				await Task.Delay(500);
				productMaster = (await ApiClient.GetListObjects<ListProductMaster>(ApiFilter.ForId(id))).FirstOrDefault();
				retryTimeout++;
				if (retryTimeout >= 10)
				{
					break;
				}
			}
		}

		#region SettingEvents

		/// <summary>
		/// Stores the chosen site id, or null when cleared; an unchanged id is not written again.
		/// </summary>
		private Task OnSiteChanged(ProductMasterLabelDefinitionRow row, ListSite site)
		{
			if (row.SiteId == site?.Id)
			{
				return Task.CompletedTask;
			}

			row.SiteId = site?.Id;

			return Task.CompletedTask;
		}

		/// <summary>
		/// Clearing stores -1 rather than null. Because ValidateRows only rejects a null
		/// CustomerId, a row with a cleared customer still passes the required-field check.
		/// </summary>
		private Task OnCustomerChanged(ProductMasterLabelDefinitionRow row, ListCustomer customer)
		{
			if (customer == null)
			{
				row.CustomerId = -1;
				return Task.CompletedTask;
			}

			if (row.CustomerId == customer?.Id)
			{
				return Task.CompletedTask;
			}

			row.CustomerId = customer?.Id;

			return Task.CompletedTask;
		}

		/// <summary>
		/// Stores the chosen folder id, or null when cleared.
		/// </summary>
		private Task OnFolderChanged(ProductMasterLabelDefinitionRow row, ListFolder value)
		{
			if (row.FolderId == value?.Id)
			{
				return Task.CompletedTask;
			}

			row.FolderId = value?.Id;

			return Task.CompletedTask;
		}

		/// <summary>
		/// Ignores null, so the product master can be changed but not cleared.
		/// </summary>
		private Task OnProductMasterChanged(ProductMasterLabelDefinitionRow row, ListProductMaster productMaster)
		{
			if (row.ProductMasterId == productMaster?.Id)
			{
				return Task.CompletedTask;
			}

			if (productMaster == null)
			{
				return Task.CompletedTask;
			}

			row.ProductMasterId = productMaster.Id;
			return Task.CompletedTask;
		}

		#region AsyncEvents

		/// <summary>
		/// Fetches the full label definition and copies its declaration set and alternative set
		/// into both the row's current values and the LabelDefinition default fields. The
		/// alternative set lists are initialized after the declaration set is assigned and before
		/// the alternative set is. Clearing the label definition nulls all four values.
		/// </summary>
		private async Task OnLabelDefinitionChanged(ProductMasterLabelDefinitionRow row, ListLabelDefinition value)
		{
			if (row.LabelDefinitionId == value?.Id)
			{
				return;
			}

			row.LabelDefinitionId = value?.Id;
			if (row.LabelDefinitionId.HasValue)
			{
				var labelDefinition = await ApiClient.Get<LabelDefinition>(row.LabelDefinitionId.Value);
				row.DeclarationSetId = row.LabelDefinitionDeclarationSetId = labelDefinition.DeclarationSetId;
				await DeclarationViewModelHelper.InitializeAlternativeSetLists(row, ApiClient);
				row.AlternativeSetId = row.LabelDefinitionAlternativeSetId = labelDefinition.AlternativeSetId;
			}
			else
			{
				row.DeclarationSetId = row.LabelDefinitionDeclarationSetId = row.AlternativeSetId = row.LabelDefinitionAlternativeSetId = null;
			}
		}

		#endregion AsyncEvents

		private Task OnAlternativeSetChanged(ProductMasterLabelDefinitionRow row, ListAlternativeSet value)
		{
			if (row.AlternativeSetId == value?.Id)
			{
				return Task.CompletedTask;
			}

			row.AlternativeSetId = value?.Id;

			return Task.CompletedTask;
		}

		private Task OnLanguage1Changed(ProductMasterLabelDefinitionRow row, ListDataLanguage value)
		{
			if (row.Language1Id == value?.Id)
			{
				return Task.CompletedTask;
			}

			row.Language1Id = value?.Id;

			return Task.CompletedTask;
		}

		#endregion SettingEvents

		/// <summary>
		/// Checks for invalid code characters, trims the codes and then validates. Only then does
		/// it send the rows to the server. Any failure returns false and leaves the snapshots as
		/// they were, so the edits stay pending.
		/// </summary>
		public async Task<bool> SaveProductMasterSelections()
		{
			if (ProductMasterLabelDefinitionRows.Any(x => x.Code.ContainsAny(Constants.InvalidCodeCharacters)))
			{
				DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.CodeContainsInvalidCharacters.WithParams(string.Concat(Constants.InvalidCodeCharacters)), NorrorelTranslateToken.MsgBox_SaveFailedTitle, image: MsgBoxImage.Error);
				return false;
			}

			foreach (var row in ProductMasterLabelDefinitionRows)
			{
				// Trailing spaces are removed before ValidateRows, so the duplicate check sees the
				// trimmed codes.
				row.Code = row.Code.TrimEnd();
				row.Description.TrimEnd();
				row.ExtendedDescription.TrimEnd();
			}
			// Item1 means incomplete rows and Item2 duplicate keys. Both together give the
			// combined message; each alone gives its own message.
			var validationResults = ValidateRows(ProductMasterLabelDefinitionRows.ToList());
			if (validationResults.Item1 && validationResults.Item2)
			{
				DialogProvider.ShowMessageBox(this,
					BestmixToken.MsgBox_SaveNotPossibleBecauseStillRequiredAndCombinationOfCodeSiteCustomerProductMasterLabelDefinitionLanguage.WithParams(
						NorrorelTranslateToken.Field_Code,
						BestmixToken.Field_Site,
						BestmixToken.Field_Customer,
						BestmixDomainType.ProductMaster.TranslateToken,
						BestmixDomainType.LabelDefinition.TranslateToken,
						NorrorelTranslateToken.Field_Language),
					BestmixToken.MsgBox_SaveSelectionsNotPossibleTitle,
					image: MsgBoxImage.Error);
				return false;
			}

			if (validationResults.Item1)
			{
				DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_StillRequiredFields, NorrorelTranslateToken.MsgBox_SaveFailedTitle, image: MsgBoxImage.Error);
				return false;
			}

			if (validationResults.Item2)
			{
				DialogProvider.ShowMessageBox(this,
					BestmixToken.MsgBox_SaveNotPossibleBecauseCombinationOfCodeSiteCustomerProductMasterLabelDefinitionLanguage.WithParams(
						NorrorelTranslateToken.Field_Code,
						BestmixToken.Field_Site,
						BestmixToken.Field_Customer,
						BestmixDomainType.ProductMaster.TranslateToken,
						BestmixDomainType.LabelDefinition.TranslateToken,
						NorrorelTranslateToken.Field_Language),
					BestmixToken.MsgBox_SaveSelectionsNotPossibleTitle,
					image: MsgBoxImage.Error);
				return false;
			}

			// Product masters that are in the snapshot but no longer have live rows get a
			// placeholder row carrying only their id, so the server still receives that product
			// master. For example, snapshot ids {1, 2} with live rows only for 1 add one row with
			// ProductMasterId 2.
			var allRows = ProductMasterLabelDefinitionRows.ToList();
			var currentProductMasterIds = allRows.Select(pm => pm.ProductMasterId).Distinct().ToList();
			allRows.AddRange(_imageProductMasterLabelDefinitions.Select(pm => pm.ProductMasterId)
				.Where(ipm => !currentProductMasterIds.Contains(ipm))
				.Select(rpm => new ProductMasterLabelDefinitionRow {ProductMasterId = rpm}));

			List<int> productMasterIds = new List<int>();
			// The id list sent is the known ProductMasters when there are any. Otherwise it is the
			// ids of all rows, placeholders included, without removing duplicates.
			if (this.ProductMasters.IsNullOrEmpty())
			{
				productMasterIds = allRows.Select(x => x.ProductMasterId).ToList();
			}
			else
			{
				productMasterIds = this.ProductMasters.Select(x => x.Id).ToList();
			}
			// Only compendium rules with Use set are sent.
			var saveArgs = new RecipeSaveDeclarationTabProductMasterSettingsArg(productMasterIds,
				allRows,
				ProductMasterCompendiumRulesRows.Where(x => x.Use));
			var saveResult = await ExecuteFunction(ApiFunction.RecipeSaveDeclarationTabProductMasterSettings, _recipe, new FunctionArgument().WithJsonObject(saveArgs));
			if (!saveResult.Success)
			{
				return false;
			}

			// Collects the declaration set ids in use: each row's own set, plus the label
			// definition default for rows without one. For example, rows (5, default 9), (null,
			// default 7) and (3, none) give {5, 7, 3}, which is passed to the shared function for
			// orphaned declaration set ids.
			HashSet<int> entityIds = allRows.Where(x => x.DeclarationSetId.HasValue).Select(x => x.DeclarationSetId.Value).Union(allRows.Where(x => x.LabelDefinitionDeclarationSetId.HasValue && !x.DeclarationSetId.HasValue).Select(x => x.LabelDefinitionDeclarationSetId.Value)).ToHashSet();
			await ExecuteSharedFunction(SharedFunction.RecipeRemoveOrphanedDeclarationSetIdsFromRecipeDeclaration, _recipe, new FunctionArgument().WithIntList(entityIds));

			// Checked before the snapshots are retaken, since afterwards CheckForChanges would
			// report no changes.
			if (CheckForChanges())
			{
				_recipe.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);
			}
			_imageProductMasterLabelDefinitions.Clear();
			_imageProductMasterLabelDefinitions.AddRange(ProductMasterLabelDefinitionRows.Select(x => x.Clone()));
			if (HasAccessCompendiumRules)
			{
				_imageProductMasterCompendiumRules.Clear();
				_imageProductMasterCompendiumRules.AddRange(ProductMasterCompendiumRulesRows.Select(x => x.Clone()));
			}

			return true;
		}

		/// <summary>
		/// Only IsActualRow rows count. Item1 is true when any row lacks a code, site, customer,
		/// label definition, declaration set, main language or folder; alternative set, extra
		/// languages and servings are optional. Item2 is true when two rows share a DomainKey,
		/// detected by HashSet.Add returning false.
		/// </summary>
		private Tuple<bool, bool> ValidateRows(List<ProductMasterLabelDefinitionRow> rows)
		{
			var incompleteSelections = false;
			foreach (var pm in rows.Where(x => x.IsActualRow))
			{
				if (pm.Code.IsNullOrEmpty() || pm.SiteId == null || pm.CustomerId == null || pm.LabelDefinitionId == null || pm.DeclarationSetId == null || pm.Language1Id == null || pm.FolderId == null)
				{
					incompleteSelections = true;
				}
			}

			var duplicateCombinations = false;
			var keys = rows.Where(x => x.IsActualRow).Select(x => x.DomainKey);
			var keySet = new HashSet<string>();
			if (keys.Any(e => !keySet.Add(e)))
			{
				duplicateCombinations = true;
			}

			return new Tuple<bool, bool>(incompleteSelections, duplicateCombinations);
		}

		/// <summary>
		/// Copies the selection into a list before filtering, asks for confirmation and removes the
		/// rows only on Yes. Coloring is recomputed either way. When the last row of a product
		/// master is removed, the next save sends a placeholder row for it.
		/// </summary>
		private Task RemoveProductMasterSelections()
		{
			var selectedRows = ProductMasterLabelDefinitionsContext.SelectedItems.ToList();
			_ = selectedRows.RemoveAll(RowNotEligibleForSaving);
			if (selectedRows.IsNullOrEmpty())
			{
				return Task.CompletedTask;
			}
			var dialogResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectionsConfirmation, BestmixToken.Button_RemoveSelections, MsgBoxButton.YesNo, MsgBoxImage.Question);
			if (dialogResult == true)
			{
				foreach (var row in selectedRows)
				{
					_ = ProductMasterLabelDefinitionRows.Remove(row);
				}
			}

			DeclarationViewModelHelper.SetCustomRowColoring(ProductMasterLabelDefinitionRows);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Callback from the product master grid. Choosing a product master rebuilds the compendium
		/// filter. A null selection only changes the display text and keeps the previous filter and
		/// SelectedProductMaster.
		/// </summary>
		private Task SelectedProductMasterChanged(ListProductMaster productMaster)
		{

			if (productMaster != null)
			{
				ProductMasterFilter = new NorrorelFilter<ProductMasterCompendiumRuleRow>(x => x.ProductMasterId, productMaster.Id);
				SelectedProductMaster = productMaster;
				SelectedProductMastersDisplayValue = productMaster.DisplayToken;
			}
			else
			{
				SelectedProductMastersDisplayValue = BestmixToken.UILabel_NoProductMasterSelectedYet;
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Falls back to the first product master when nothing is selected or the selected one has
		/// no compendium rows. For example, selected id 4 with rows only for ids 2 and 3 switches
		/// to ProductMasters.First(). Only the selection and the display value change here;
		/// ProductMasterFilter is set elsewhere.
		/// </summary>
		private void ResetProductMasterDisplayValue()
		{
			if (ProductMasters.IsNotNullOrEmpty())
			{
				if (SelectedProductMaster == null || ProductMasterCompendiumRulesRows.All(x => x.ProductMasterId != (SelectedProductMaster?.Id ?? 0)))
				{
					SelectedProductMaster = ProductMasters.First();
					SelectedProductMastersDisplayValue = SelectedProductMaster.DisplayToken;
				}
				else
				{
					SelectedProductMastersDisplayValue = SelectedProductMaster?.DisplayToken ?? BestmixToken.UILabel_NoProductMasterSelectedYet;
				}
			}
			else
			{
				SelectedProductMastersDisplayValue = BestmixToken.UILabel_NoProductMasterSelectedYet;
			}
		}

		/// <summary>
		/// Reads the recipe's product master links from the server and maps their ids through the
		/// list object cache. With exactly one link, it first waits for that cache entry through
		/// EnsureValidCacheForProductMasters.
		/// </summary>
		private async Task<IList<ListProductMaster>> GetProductMasters()
		{
			var result = await ApiClient.ExecuteFunction(ApiFunction.GetRecipeProductMasterLinks, new ProductMaster(), new FunctionArgument().WithIntList(new List<int>() { _recipe.Id }));
			var productMasterLinks = (result.Result.Json).FromJson<List<RecipeProductMaster>>();
			var productMasterIds = productMasterLinks.Select(x => x.ProductMasterId);
			if (productMasterIds.Count() == 1)
			{
				await EnsureValidCacheForProductMasters(productMasterIds.First());
			}
			return SharedBusinessServices.ListObjectCache.Get<ListProductMaster>(productMasterIds);
		}
	}
}
