/*
 * Holds the editing state for a Configuration entity. It exposes tab positions, flags for which
 * sections and grids to show, and the form, grid and menu contexts that the view binds to. Most
 * visibility flags are not stored: each read works them out from the entity's composed type name,
 * its domain type names, its Settings, and the user's permissions and features. Each GridVisibleN
 * flag gates the SelectItemsNGridVisible and IsSelectViaOptionN properties for the same grid, so a
 * hidden grid never reports a select-via mode. Stored properties raise PropertyChanged only when
 * the new value differs from the old one.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;
namespace Bestmix.Frontend.ViewModels.Main;

public sealed partial class ConfigurationEditViewModel : EditViewModelBase<Configuration>, IHasTabIndexValidation
{
	/// <summary>
	/// Sub-tab index inside the selections tab. It is kept apart from _selectedTabIndex, so each
	/// level keeps its own position.
	/// </summary>
	private int _selectionsSelectedTabIndex;
	/// <summary>
	/// Positions of the top-level tabs, counted from zero with the general tab first.
	/// </summary>
	private const int TabIndexGeneral = 0;
	private const int TabIndexSelections = 1;
	private const int TabIndexSettings = 2;
	private const int TabIndexPreview = 3;
	private const int TabIndexItem = 4;
	// The translations tab follows the item tab.
	private const int TabIndexTranslations = 5;
	/// <summary>
	/// Sub-tab positions inside the selections tab; value 5 is the feeding livestock sub-tab, and
	/// positions 2 to 4 have no constant here.
	/// </summary>
	private const int SubtabIndexSelectionsMain = 0;
	private const int SubtabIndexBatchProcessingLotsAnalysisSelectionsNutrients = 1;
	private const int SubtabIndexFeedingLivestock = 5;
	private int _selectedTabIndex;
	private bool _isPublicReadonly;
	private bool _isFormSelectionsVisible;
	private bool _selectionsSectionVisible;
	private bool _settingsSectionVisible;
	private bool _referencesSectionVisible;
	private bool _itemsSectionVisible;
	private NorrorelFormContext<Configuration> _generalFormContext;
	private string _formSelectionsLabelContent;
	private NorrorelFormContext<Configuration> _formSelectionsFormContext;
	/// <summary>
	/// Backing fields for grid one and grids two to five; each grid has a translate-token override,
	/// selection buttons, a selection form context and a grid context.
	/// </summary>
	private NorrorelTranslateToken _mainTranslateTokenOverride;
	private NorrorelMenuItemCollection _mainSelectionButtons;
	private INorrorelFormContext _mainItemSelectionFormContext;
	private INorrorelGridContext _mainGridContext;
	private NorrorelTranslateToken _domainType2TranslateTokenOverwrite;
	private NorrorelMenuItemCollection _selectionButtons2;
	private INorrorelFormContext _item2SelectionFormContext;
	private INorrorelGridContext _gridContext2;
	private NorrorelTranslateToken _domainType3TranslateTokenOverwrite;
	private NorrorelMenuItemCollection _selectionButtons3;
	private INorrorelFormContext _item3SelectionFormContext;
	private INorrorelGridContext _gridContext3;
	private NorrorelTranslateToken _domainType4TranslateTokenOverwrite;
	private NorrorelMenuItemCollection _selectionButtons4;
	private INorrorelFormContext _item4SelectionFormContext;
	private INorrorelGridContext _gridContext4;
	private NorrorelTranslateToken _domainType5TranslateTokenOverwrite;
	private NorrorelMenuItemCollection _selectionButtons5;
	private INorrorelFormContext _item5SelectionFormContext;
	private INorrorelGridContext _gridContext5;
	private INorrorelGridContext _customGridContext;
	private NorrorelMenuItemCollection _feedingLivestockSelectionButtons;
	private INorrorelGridContext _feedingLivestockGridContext;
	private NorrorelMenuItemCollection _itemSelectionButtons;
	private INorrorelGridContext _itemSelectionGridContext;
	private INorrorelFormContext _previewFormContext;
	private INorrorelGridContext _previewGridContext;
	/// <summary>
	/// These fields are nullable and may stay unset until the matching feature or tab is first
	/// used.
	/// </summary>
	private IList<FunctionPermission>? _functionPermissions;
	private ConfigurationSettingsViewModel? _settingsViewModel;
	private List<BestmixFormulaMaterialConstraintType> _formulaMaterialConstraintTypes;
	private bool _isSettingsInitialized;
	private NorrorelCompositeReport? _compositeReport;
	private IDomainObject? _previewItem;
	private int? _previousTabIndex;
	/// <summary>
	/// Maps a translate token to a ConfigurationObjectIndex.
	/// </summary>
	private Dictionary<NorrorelTranslateToken, ConfigurationObjectIndex> _translateTokenObjectIndexes;
	private bool _isUpdating;
	private IList? _selectedItems;
	/// <summary>
	/// Bound sub-tab index; setting the current value again raises no change notification.
	/// </summary>
	public int SelectionsSelectedTabIndex
	{
		get
		{
			return _selectionsSelectedTabIndex;
		}
		set
		{
			if (_selectionsSelectedTabIndex != value)
			{
				_selectionsSelectedTabIndex = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectionsSelectedTabIndex)));
			}
		}
	}

	/// <summary>
	/// Bound top-level tab index, compared against the TabIndex constants above.
	/// </summary>
	public int SelectedTabIndex
	{
		get
		{
			return _selectedTabIndex;
		}
		set
		{
			if (_selectedTabIndex != value)
			{
				_selectedTabIndex = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedTabIndex)));
			}
		}
	}

	/// <summary>
	/// A new set is built on every read with ordinal, case-sensitive matching, so "user" would not
	/// be excluded and callers who change the returned set do not affect later reads.
	/// </summary>
	public override HashSet<string> ValidationFieldNamesToExclude
	{
		get
		{
			return new HashSet<string>(StringComparer.Ordinal) { "User", "UserId" };
		}
	}

	public bool CanCreatePublicConfiguration
	{
		get
		{
			// Only an explicit function permission counts here; the false argument is passed on
			// unchanged to HasFunctionPermission.
			return base.Permissions.HasFunctionPermission(BestmixFunctionPermission.ConfigurationFunction_CreatePublicItem, false);
		}
	}

	public bool IsPublicReadonly
	{
		get
		{
			return _isPublicReadonly;
		}
		private set
		{
			if (_isPublicReadonly != value)
			{
				_isPublicReadonly = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPublicReadonly)));
			}
		}
	}

	/// <summary>
	/// The base create right is always required. A private entity needs nothing more, but a public
	/// entity, or no entity at all (IsPrivate != true holds for null), also needs
	/// CanCreatePublicConfiguration. Example: base allows create, entity is public, and the
	/// permission is missing, so the result is false.
	/// </summary>
	public override bool HasAccessCreate
	{
		get
		{
			if (base.HasAccessCreate)
			{
				if (base.Entity?.IsPrivate != true)
				{
					return CanCreatePublicConfiguration;
				}
				return true;
			}
			return false;
		}
	}

	public bool IsFormSelectionsVisible
	{
		get
		{
			return _isFormSelectionsVisible;
		}
		private set
		{
			if (_isFormSelectionsVisible != value)
			{
				_isFormSelectionsVisible = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsFormSelectionsVisible)));
			}
		}
	}

	public bool SelectionsSectionVisible
	{
		get
		{
			return _selectionsSectionVisible;
		}
		private set
		{
			if (_selectionsSectionVisible != value)
			{
				_selectionsSectionVisible = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectionsSectionVisible)));
			}
		}
	}

	public bool SettingsSectionVisible
	{
		get
		{
			return _settingsSectionVisible;
		}
		private set
		{
			if (_settingsSectionVisible != value)
			{
				_settingsSectionVisible = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SettingsSectionVisible)));
			}
		}
	}

	public bool ReferencesSectionVisible
	{
		get
		{
			return _referencesSectionVisible;
		}
		private set
		{
			if (_referencesSectionVisible != value)
			{
				_referencesSectionVisible = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReferencesSectionVisible)));
			}
		}
	}

	public bool ItemsSectionVisible
	{
		get
		{
			return _itemsSectionVisible;
		}
		private set
		{
			if (_itemsSectionVisible != value)
			{
				_itemsSectionVisible = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ItemsSectionVisible)));
			}
		}
	}

	public bool IsExportRecipesJson
	{
		get
		{
			// Needs a loaded Entity; Settings is read only when the composed type is
			// ExportRecipes, and the layout name must then match the JSON layout exactly.
			if (base.Entity!.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipes.Name)
			{
				return base.Entity.Settings!.ExportFileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name;
			}
			return false;
		}
	}

	/// <summary>
	/// Hides the main grid for four composed types: export production orders, batch production
	/// order detail, livestock feeding rations and recursive product updates. With no entity, every
	/// comparison is null against a name, so the grid counts as visible.
	/// </summary>
	public bool MainGridContextVisible
	{
		get
		{
			if (base.Entity?.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ExportProductionOrders.Name && base.Entity?.ConfigurationComposedTypeName != BestmixConfigurationComposedType.BatchProcessingProductionOrdersDetail.Name && base.Entity?.ConfigurationComposedTypeName != BestmixConfigurationComposedType.LivestockFeedingRations.Name)
			{
				return base.Entity?.ConfigurationComposedTypeName != BestmixConfigurationComposedType.BatchProcessingProductsRecursiveUpdate.Name;
			}
			return false;
		}
	}

	/// <summary>
	/// Shown only when the main grid is visible; the main select-via option name, which may be
	/// null, decides whether items are picked directly.
	/// </summary>
	public bool SelectMainItemsGridVisible
	{
		get
		{
			if (MainGridContextVisible)
			{
				return BestmixSelectViaOptions.SelectViaItems(base.Entity?.Settings?.SelectViaOptionMainName);
			}
			return false;
		}
	}

	/// <summary>
	/// Exact name match against the Selections option, and false whenever the main grid is hidden.
	/// </summary>
	public bool IsSelectViaOptionMainSelection
	{
		get
		{
			if (MainGridContextVisible)
			{
				return base.Entity?.Settings?.SelectViaOptionMainName == BestmixSelectViaOptions.Selections.Name;
			}
			return false;
		}
	}

	public bool IsSelectViaOptionMainQueryDefinition
	{
		get
		{
			if (MainGridContextVisible)
			{
				return base.Entity?.Settings?.SelectViaOptionMainName == BestmixSelectViaOptions.QueryDefinitions.Name;
			}
			return false;
		}
	}

	/// <summary>
	/// True for every composed type except ExportProductionOrders, and also when no entity is
	/// loaded.
	/// </summary>
	public bool GridVisible1 => base.Entity?.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ExportProductionOrders.Name;
	public bool GridVisible2 => GetGridVisible2();
	public bool SelectItems2GridVisible
	{
		get
		{
			if (GridVisible2)
			{
				return BestmixSelectViaOptions.SelectViaItems(base.Entity?.Settings?.SelectViaOption2Name);
			}
			return false;
		}
	}

	public bool IsSelectViaOption2Selection
	{
		get
		{
			if (GridVisible2)
			{
				return base.Entity?.Settings?.SelectViaOption2Name == BestmixSelectViaOptions.Selections.Name;
			}
			return false;
		}
	}

	public bool IsSelectViaOption2QueryDefinition
	{
		get
		{
			if (GridVisible2)
			{
				return base.Entity?.Settings?.SelectViaOption2Name == BestmixSelectViaOptions.QueryDefinitions.Name;
			}
			return false;
		}
	}

	/// <summary>
	/// The checks run in order, and the first match wins. ExportRecipes is decided only by the JSON
	/// layout, even when DomainType2Name is null. Otherwise a second domain type is required, and a
	/// null type name or a formula-compare list report hides the grid. Example:
	/// ListReportIngredientAnalysisValues with DomainType2Name set reaches the switch and returns
	/// false.
	/// </summary>
	private bool GetGridVisible2()
	{
		if (base.Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipes.Name)
		{
			return IsExportRecipesJson;
		}
		if (base.Entity?.DomainType2Name == null)
		{
			return false;
		}
		string? text = base.Entity?.ConfigurationComposedTypeName;
		if (text == null || BestmixConfigurationComposedType.IsListReportFormulaCompare(text))
		{
			return false;
		}
		bool flag;
		// Compares the composed type name against raw string literals rather than the .Name
		// members used elsewhere.
		switch (text)
		{
		case "ListReportIngredientAnalysisValues":
		case "ItemReportProductionOrders":
		case "BatchProcessingProductsDetail":
		case "BatchProcessingProductsParameterValues":
		case "ListReportIngredientAllergensAndClaims":
		case "LotAnalysis":
		case "ListReportRecipeNutrientDeviation":
			flag = false;
			break;
		default:
			flag = true;
			break;
		}
		return flag;
	}

	public bool GridVisible3 => GetGridVisible3();
	public bool SelectItems3GridVisible
	{
		get
		{
			if (GridVisible3)
			{
				return BestmixSelectViaOptions.SelectViaItems(base.Entity?.Settings?.SelectViaOption3Name);
			}
			return false;
		}
	}

	public bool IsSelectViaOption3Selection
	{
		get
		{
			if (GridVisible3)
			{
				return base.Entity?.Settings?.SelectViaOption3Name == BestmixSelectViaOptions.Selections.Name;
			}
			return false;
		}
	}

	public bool IsSelectViaOption3QueryDefinition
	{
		get
		{
			if (GridVisible3)
			{
				return base.Entity?.Settings?.SelectViaOption3Name == BestmixSelectViaOptions.QueryDefinitions.Name;
			}
			return false;
		}
	}

	/// <summary>
	/// The order matters. For ExportIngredients, only the site analysis values setting counts. A
	/// Dimension third domain type with the Dimension feature shows the grid before any exclusion
	/// below is checked. A forecast list compare without the ShowHidden feature is hidden.
	/// Otherwise a third domain type is needed, and price reports, product compare, product item
	/// reports and allergen/claim lists are excluded. Example: a Dimension type with the feature on
	/// ListReportProductCompare returns true at the second check.
	/// </summary>
	private bool GetGridVisible3()
	{
		if (base.Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
		{
			return base.Entity?.Settings?.ExportSiteAnalysisValues == true;
		}
		if (base.Entity?.DomainType3Name == BestmixDomainType.Dimension.Name && base.Permissions.HasFeature(BestmixFeature.Dimension, false))
		{
			return true;
		}
		if (base.Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportForecastListCompare.Name && !base.Permissions.HasFeature(BestmixFeature.ShowHidden, false))
		{
			return false;
		}
		if (base.Entity?.DomainType3Name != null && !BestmixConfigurationComposedType.IsListReportPrices(base.Entity?.ConfigurationComposedTypeName) && base.Entity?.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ListReportProductCompare.Name && base.Entity?.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ItemReportProducts.Name)
		{
			return base.Entity?.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ListReportIngredientAllergensAndClaims.Name;
		}
		return false;
	}

	public bool GridVisible4 => GetGridVisible4();
	public bool SelectItems4GridVisible
	{
		get
		{
			if (GridVisible4)
			{
				return BestmixSelectViaOptions.SelectViaItems(base.Entity?.Settings?.SelectViaOption4Name);
			}
			return false;
		}
	}

	public bool IsSelectViaOption4Selection
	{
		get
		{
			if (GridVisible4)
			{
				return base.Entity?.Settings?.SelectViaOption4Name == BestmixSelectViaOptions.Selections.Name;
			}
			return false;
		}
	}

	public bool IsSelectViaOption4QueryDefinition
	{
		get
		{
			if (GridVisible4)
			{
				return base.Entity?.Settings?.SelectViaOption4Name == BestmixSelectViaOptions.QueryDefinitions.Name;
			}
			return false;
		}
	}

	/// <summary>
	/// Public, unlike GetGridVisible2 and GetGridVisible3. Apart from ExportIngredients, which
	/// depends on ExportCustomerAnalysisValues being true, the result is true exactly when
	/// DomainType4Name is set.
	/// </summary>
	public bool GetGridVisible4()
	{
		if (base.Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
		{
			return base.Entity?.Settings?.ExportCustomerAnalysisValues == true;
		}
		if (base.Entity?.DomainType4Name == BestmixDomainType.Dimension.Name && base.Permissions.HasFeature(BestmixFeature.Dimension, false))
		{
			return true;
		}
		return base.Entity?.DomainType4Name != null;
	}

	/// <summary>
	/// The fifth grid depends only on whether a fifth domain type name is set.
	/// </summary>
	public bool GridVisible5 => base.Entity?.DomainType5Name != null;
	public bool SelectItems5GridVisible
	{
		get
		{
			if (GridVisible5)
			{
				return BestmixSelectViaOptions.SelectViaItems(base.Entity?.Settings?.SelectViaOption5Name);
			}
			return false;
		}
	}

	public bool IsSelectViaOption5Selection
	{
		get
		{
			if (GridVisible5)
			{
				return base.Entity?.Settings?.SelectViaOption5Name == BestmixSelectViaOptions.Selections.Name;
			}
			return false;
		}
	}

	public bool IsSelectViaOption5QueryDefinition
	{
		get
		{
			if (GridVisible5)
			{
				return base.Entity?.Settings?.SelectViaOption5Name == BestmixSelectViaOptions.QueryDefinitions.Name;
			}
			return false;
		}
	}

	/// <summary>
	/// Needs a custom type name and a non-null composed type name. Batch recipe/ration equation
	/// types and the five listed types are then excluded; every other composed type shows the
	/// custom grid.
	/// </summary>
	public bool CustomGridVisible
	{
		get
		{
			if (base.Entity?.CustomTypeName == null)
			{
				return false;
			}
			string? text = base.Entity?.ConfigurationComposedTypeName;
			if (text == null || BestmixConfigurationComposedType.IsBatchProcessingRecipesRationsEquation(text))
			{
				return false;
			}
			bool flag;
			switch (text)
			{
			case "ListReportProductCompare":
			case "BatchProcessingIngredientsUpdatePremixIngredients":
			case "BatchProcessingRecipesAssignLabelSelections":
			case "BatchProcessingProductMastersDetail":
			case "ListReportRecipeNutrientDeviation":
				flag = false;
				break;
			default:
				flag = true;
				break;
			}
			return flag;
		}
	}

	/// <summary>
	/// The entity's IsTypeFeedingLivestock flag decides; with no entity loaded the grids stay
	/// hidden.
	/// </summary>
	public bool AreFeedingLivestockGridsVisible
	{
		get
		{
			if (base.Entity != null)
			{
				return base.Entity!.IsTypeFeedingLivestock;
			}
			return false;
		}
	}

	/// <summary>
	/// Visible only for the two copy-to-sites batch types, one for recipes and one for rations.
	/// </summary>
	public bool ItemSelectionGridVisible
	{
		get
		{
			if (base.Entity != null)
			{
				if (base.Entity?.ConfigurationComposedTypeName != BestmixConfigurationComposedType.BatchProcessingRecipesCopyToSites.Name)
				{
					return base.Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRationsCopyToSites.Name;
				}
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Exact name match; false when no entity is loaded.
	/// </summary>
	public bool IsExportTranslation => base.Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportTranslations.Name;

	/// <summary>
	/// object.Equals uses the context's own Equals override if it has one, so an equal but distinct
	/// context raises no notification.
	/// </summary>
	public NorrorelFormContext<Configuration> GeneralFormContext
	{
		get
		{
			return _generalFormContext;
		}
		private set
		{
			if (!object.Equals(_generalFormContext, value))
			{
				_generalFormContext = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(GeneralFormContext)));
			}
		}
	}

	public string FormSelectionsLabelContent
	{
		get
		{
			return _formSelectionsLabelContent;
		}
		private set
		{
			// Ordinal comparison that handles null on either side, so changing from null to an
			// empty string still notifies.
			if (!string.Equals(_formSelectionsLabelContent, value, StringComparison.Ordinal))
			{
				_formSelectionsLabelContent = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FormSelectionsLabelContent)));
			}
		}
	}

	public NorrorelFormContext<Configuration> FormSelectionsFormContext
	{
		get
		{
			return _formSelectionsFormContext;
		}
		private set
		{
			if (!object.Equals(_formSelectionsFormContext, value))
			{
				_formSelectionsFormContext = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FormSelectionsFormContext)));
			}
		}
	}

	/// <summary>
	/// Uses the override when one is set, otherwise the plural token of the entity's main domain
	/// type, and null if neither exists.
	/// </summary>
	public NorrorelTranslateToken? MainTranslateToken => MainTranslateTokenOverride ?? base.Entity?.DomainType?.TranslateTokenPlural;

	/// <summary>
	/// This computed token raises no change event of its own, so the override setter raises
	/// MainTranslateToken first and then MainTranslateTokenOverride, and bindings to either one
	/// refresh.
	/// </summary>
	public NorrorelTranslateToken? MainTranslateTokenOverride
	{
		get
		{
			return _mainTranslateTokenOverride;
		}
		private set
		{
			if (!object.Equals(_mainTranslateTokenOverride, value))
			{
				_mainTranslateTokenOverride = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(MainTranslateToken)));
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(MainTranslateTokenOverride)));
			}
		}
	}

	/// <summary>
	/// Public setter, unlike most contexts here, so outside code can replace the whole button
	/// collection.
	/// </summary>
	public NorrorelMenuItemCollection MainSelectionButtons
	{
		get
		{
			return _mainSelectionButtons;
		}
		set
		{
			if (!object.Equals(_mainSelectionButtons, value))
			{
				_mainSelectionButtons = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(MainSelectionButtons)));
			}
		}
	}

	/// <summary>
	/// Nullable, unlike the item selection contexts for grids two to five.
	/// </summary>
	public INorrorelFormContext? MainItemSelectionFormContext
	{
		get
		{
			return _mainItemSelectionFormContext;
		}
		private set
		{
			if (!object.Equals(_mainItemSelectionFormContext, value))
			{
				_mainItemSelectionFormContext = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(MainItemSelectionFormContext)));
			}
		}
	}

	public INorrorelGridContext? MainGridContext
	{
		get
		{
			return _mainGridContext;
		}
		private set
		{
			if (!object.Equals(_mainGridContext, value))
			{
				_mainGridContext = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(MainGridContext)));
			}
		}
	}

	/// <summary>
	/// Same fallback as MainTranslateToken, but reads DomainType2 instead of the main domain type.
	/// </summary>
	public NorrorelTranslateToken? DomainType2TranslateToken => DomainType2TranslateTokenOverwrite ?? base.Entity?.DomainType2?.TranslateTokenPlural;

	/// <summary>
	/// Public setter. Like the main override, it notifies the computed DomainType2TranslateToken as
	/// well as itself.
	/// </summary>
	public NorrorelTranslateToken? DomainType2TranslateTokenOverwrite
	{
		get
		{
			return _domainType2TranslateTokenOverwrite;
		}
		set
		{
			if (!object.Equals(_domainType2TranslateTokenOverwrite, value))
			{
				_domainType2TranslateTokenOverwrite = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(DomainType2TranslateToken)));
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(DomainType2TranslateTokenOverwrite)));
			}
		}
	}

	public NorrorelMenuItemCollection SelectionButtons2
	{
		get
		{
			return _selectionButtons2;
		}
		set
		{
			if (!object.Equals(_selectionButtons2, value))
			{
				_selectionButtons2 = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectionButtons2)));
			}
		}
	}

	/// <summary>
	/// Item selection form context for grid two; its setter stays private, so only this class
	/// replaces it.
	/// </summary>
	public INorrorelFormContext Item2SelectionFormContext
	{
		get
		{
			return _item2SelectionFormContext;
		}
		private set
		{
			if (!object.Equals(_item2SelectionFormContext, value))
			{
				_item2SelectionFormContext = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Item2SelectionFormContext)));
			}
		}
	}

	/// <summary>
	/// Grid context for the second grid; whether it is shown is decided separately by GridVisible2.
	/// </summary>
	public INorrorelGridContext GridContext2
	{
		get
		{
			return _gridContext2;
		}
		private set
		{
			if (!object.Equals(_gridContext2, value))
			{
				_gridContext2 = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(GridContext2)));
			}
		}
	}

	/// <summary>
	/// Override first, then the plural token of DomainType3, and null when the entity or its third
	/// domain type is missing.
	/// </summary>
	public NorrorelTranslateToken? DomainType3TranslateToken => DomainType3TranslateTokenOverwrite ?? base.Entity?.DomainType3?.TranslateTokenPlural;

	/// <summary>
	/// Raises the computed DomainType3TranslateToken along with itself, so labels bound to the
	/// effective token update when the override changes.
	/// </summary>
	public NorrorelTranslateToken? DomainType3TranslateTokenOverwrite
	{
		get
		{
			return _domainType3TranslateTokenOverwrite;
		}
		set
		{
			if (!object.Equals(_domainType3TranslateTokenOverwrite, value))
			{
				_domainType3TranslateTokenOverwrite = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(DomainType3TranslateToken)));
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(DomainType3TranslateTokenOverwrite)));
			}
		}
	}
}
