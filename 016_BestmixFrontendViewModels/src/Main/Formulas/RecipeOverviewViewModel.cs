/*
 * Drives the recipe overview screen. It adds permission-gated ribbon buttons for finding recipes,
 * used-in queries, copying to a ration, cascading delete, batch processing and item or flash
 * reports. It also runs an optional detail panel whose visibility is stored in user settings and
 * which follows the selected recipe. Deletion shares the _deleteWithSubRecipes flag: Delete and
 * DeleteWithSubRecipes set it before calling base.Delete, and GetEntitiesToDelete and
 * CreateDeleteConfirmationDialogViewModel read it, so the flag must be set first. Changes to the
 * working dataset lead to data refreshes, forecast value updates and new detail captions.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.FlashReports;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.FlashReports;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.Copy.CopyToRation;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.Query;
using Newtonsoft.Json;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using System.Linq;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
	[UseViewFromAttribute( typeof(RecipeOverviewViewModel))]
	public class RecipeOverviewViewModel : FormulaOverviewViewModel<ListRecipe, Recipe, ListRecipeTemplate>
	{
		#region Constants

		/// <summary>
		/// Window size handed to GetOrCreateUserSettingForWindow for both the find-recipes and the
		/// used-in wizard windows.
		/// </summary>
		private const int FindWizardWidth = 1200;
		private const int FindWizardHeight = 600;

		#endregion

		#region Properties/Fields

		/// <summary>
		/// Created once in the constructor from ClientContext. AskReasonForChange reads it with
		/// null checks, and CheckForLockConflictsOnDelete reads UseDimensions from it directly.
		/// </summary>
		private readonly ApplicationSettings _appSettings;

		public string Tooltip_HideDetails => BestmixToken.Tooltip_HideDetails.TokenTranslatedValue;

		public string Tooltip_ShowDetails => BestmixToken.Tooltip_ShowDetails.TokenTranslatedValue;

	    /// <summary>
	    /// User setting key under which ShowDetails is stored as JSON. OnInitialized reads it and
	    /// ShowRecipeDetails writes it.
	    /// </summary>
	    private readonly string _userSettingsShowDetails = UserSettingKey.UserSettingsRecipe_OverviewShowDetails.Name;

		/// <summary>
		/// Set to true while an item or flash report wizard is awaited. Both report commands can
		/// only execute while it is false, so a second report cannot be started while one is open.
		/// </summary>
		private bool _hasReportWizardOpen;
		public bool HasReportWizardOpen
		{
			get => _hasReportWizardOpen;
			set
			{
				if (_hasReportWizardOpen == value)
					return;
				_hasReportWizardOpen = value;
				OnPropertyChanged(nameof(HasReportWizardOpen));
			}
		}

		/// <summary>
		/// Controls whether the copy-to-ration button is added at all. Whether it can run depends
		/// on CanCopyToRation, which also needs a selection and Create access on Ration.
		/// </summary>
		public bool HasFunctionCopyToRation =>
			Permissions.HasFeature(BestmixFeature.Feed) && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_CopyToRation);

		public bool CanCopyToRation =>
			SelectedItem != null && Permissions.HasAccessCrudOrAccessFeature(BestmixDomainType.Ration, EntityPermission.Create);

		public bool HasAccessBatchProcessing =>
			Permissions.HasFeature(BestmixFeature.BatchProcessing) && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BatchProcessing);

		public bool HasFunctionItemReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ItemReport);
		public bool HasFunctionFlashReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_FlashReport);
	    public bool HasFunctionDeleteWithSubrecipes  => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_DeleteWithSubRecipes);
		public override bool HasFunctionListReports => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ListReport);

		public override bool AllowCopyToAnotherSite => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpCopyToSites);

		public bool HasFunctionFindRecipes => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_FindRecipes);

		public bool HasFunctionUsedInRecipe => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_UsedInRecipe);

		public override bool IsViewModeButtonVisible => true;

		protected override NorrorelImage EntityImage => BestmixImage.Recipe;

		private bool _showDetails;
		private bool _deleteWithSubRecipes;

		/// <summary>
		/// Besides ShowDetails itself, the setter raises change notifications for the three derived
		/// layout properties, so bindings on the grid columns and panel visibility update together.
		/// </summary>
		public bool ShowDetails
		{
			get => _showDetails;
			set
			{
				if (_showDetails == value)
					return;
				_showDetails = value;
				OnPropertyChanged(nameof(DetailGridColumns));
				OnPropertyChanged(nameof(DetailIsVisible));
				OnPropertyChanged(nameof(DetailIsNotVisible));
				OnPropertyChanged(nameof(ShowDetails));
			}
		}

		/// <summary>
		/// Filled only by GetEntitiesToDelete in cascade mode from the API response, then handed to
		/// the delete confirmation dialog.
		/// </summary>
		private HashSet<int> _recipeIdsWithoutReadPermission;

		protected bool HasFunctionShowDetails => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowDetails);

		/// <summary>
		/// Needs both audit-trail settings to be true; if the settings object is null, both checks
		/// give false.
		/// </summary>
		protected override bool AskReasonForChange =>
			(_appSettings?.RecipeAuditTrailAskReasonForChange ?? false) && (_appSettings?.RecipeAuditTrailGeneralInformation ?? false);

		/// <summary>
		/// A single "*" column when details are not permitted or hidden; otherwise two star columns
		/// around a fixed 3-wide middle column.
		/// </summary>
		public string DetailGridColumns => !HasFunctionShowDetails || !ShowDetails ? "*" : "*,3,*";

		public bool DetailIsVisible => HasFunctionShowDetails && ShowDetails;

		/// <summary>
		/// Both this and DetailIsVisible are false when the show-details permission is missing, so
		/// neither the panel nor its show affordance appears.
		/// </summary>
		public bool DetailIsNotVisible => HasFunctionShowDetails && !ShowDetails;

		private IUserSetting _detailGridLayoutUserSettings;
		public IUserSetting DetailGridLayoutUserSettings
		{
			get => _detailGridLayoutUserSettings;
			set
			{
				if (Equals(_detailGridLayoutUserSettings, value))
					return;
				_detailGridLayoutUserSettings = value;
				OnPropertyChanged(nameof( DetailGridLayoutUserSettings));
			}
		}



		/// <summary>
		/// Created lazily on first read through ??=, so every caller shares one detail view model.
		/// </summary>
		private RecipeOverviewDetailViewModel _recipeDetailViewModel;
		public RecipeOverviewDetailViewModel RecipeDetailViewModel
		{
			get
			{
				return _recipeDetailViewModel ??= new();
			}
		}
		#endregion


		#region Init

		/// <summary>
		/// Passes the base class the message shown when no recipe templates exist and the label for
		/// the create-new action.
		/// </summary>
		public RecipeOverviewViewModel() : base(BestmixToken.MsgBox_NoExistingRecipeTemplates, BestmixToken.UiLabel_CreateNewRecipe)
		{
			_appSettings = new ApplicationSettings(ClientContext);
		}

		/// <summary>
		/// Makes sure something is selected, scrolls it into view, passes it to the detail view
		/// model and stores its id. If nothing is selected, it restores LastSelectedItemId when one
		/// is remembered, and otherwise selects the first item. forceRefresh is passed on to the
		/// detail view model unchanged.
		/// </summary>
		private async Task RefreshDetailPanel(bool forceRefresh = false)
		{
			var selectedRecipe = GetSelectedListObject();

			// At startup, nothing is selected. Select first item for detail panel, unless last seen item is present
			if (selectedRecipe == null && LastSelectedItemId.HasValue)
			{
                // Queued at DispatcherPriority.Loaded so the selection runs after pending layout
                // and render work; the selection is read again only after the awaited call
                // completes.
                await Dispatcher.CurrentDispatcher.InvokeAsync(
                    () => SelectItem(LastSelectedItemId!.Value), DispatcherPriority.Loaded);
				selectedRecipe = GetSelectedListObject();
			}
			else if (selectedRecipe == null)
			{
       			await Dispatcher.CurrentDispatcher.InvokeAsync(SelectFirstItem, DispatcherPriority.Loaded);
				selectedRecipe = GetSelectedListObject();
			}

            // Scrolling is queued at the same Loaded priority, after the selection call, so the
            // newly selected row is the one brought into view.
            await Dispatcher.CurrentDispatcher.InvokeAsync(OverviewContext.ScrollSelectedItemIntoView, DispatcherPriority.Loaded);

            await RecipeDetailViewModel.SelectedRecipeChanged(selectedRecipe!, forceRefresh);
            
            // Remember the selected item
            LastSelectedItemId = selectedRecipe?.Id;
		}

		/// <summary>
		/// Restores ShowDetails from user settings; a missing or null stored value gives false
		/// through GetValueOrDefault. Only users with the show-details permission get the restore
		/// and the selection subscription. The grid layout setting is loaded only when details are
		/// shown at this point.
		/// </summary>
		public override async Task OnInitialized()
		{
            await base.OnInitialized();

            if (HasFunctionShowDetails)
            {
                ShowDetails = UserSettingsService.Controls
                    .GetValueForKey(_userSettingsShowDetails)
                    .FromJson<bool?>()
                    .GetValueOrDefault();

                SelectedItemChanged += OnSelectedRecipeChanged;
            }

            if (ShowDetails)
            {
                DetailGridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.UserSettingsRecipe_OverviewDetail_GridLayout);
            }
		}

		#endregion

		#region Edit view models

		/// <summary>
		/// TemplateId is a nullable; .Value throws InvalidOperationException for a list recipe
		/// without a template.
		/// </summary>
		protected override Task<IEditViewModel> CreateEditViewModel(ListRecipe forListObject)
		{
			return CreateEditViewModel(forListObject.TemplateId.Value);
		}

		/// <summary>
		/// Fetches the template row model by id through the API, converts it to a domain object and
		/// has the factory build an edit tab attached to this overview's TabManager.
		/// </summary>
		protected override async Task<IEditViewModel> CreateEditViewModel(int templateId)
		{
			var response = await ApiClient.ExecuteFunction(ApiFunction.GetRecipeTemplateRowModelById, new RecipeTemplate(), new FunctionArgument { Int = templateId });
			var recipeTemplate = response.Result.Json.FromJson<RecipeTemplateRowModel>().ToDomainObject();

			var factory = new FormulaEditViewModelFactory();
			return factory.CreateRecipeEditViewModelOpenedFromOverview(recipeTemplate, TabManager);
		}

		protected override Task<IEditViewModel> CreateViewModeViewModel(ListRecipe forListObject)
		{
			return CreateViewModeViewModel(forListObject.TemplateId.Value);
		}

		/// <summary>
		/// Does the same as CreateEditViewModel but asks the factory for the view-mode variant of
		/// the recipe tab.
		/// </summary>
		protected override async Task<IEditViewModel> CreateViewModeViewModel(int templateId)
		{
			var response = await ApiClient.ExecuteFunction(ApiFunction.GetRecipeTemplateRowModelById, new RecipeTemplate(), new FunctionArgument { Int = templateId });
			var recipeTemplate = response.Result.Json.FromJson<RecipeTemplateRowModel>().ToDomainObject();

			var factory = new FormulaEditViewModelFactory();
			return factory.CreateRecipeViewModeViewModelOpenedFromOverview(recipeTemplate, TabManager);
		}

		/// <summary>
		/// The cast assumes the view model is a RecipeEditViewModel, which is the type the factory
		/// methods above wrap.
		/// </summary>
		protected override void OnBeforeOpeningNewlyCreatedEntity(IEditViewModel vm)
		{
			((RecipeEditViewModel)vm).FromNewIntermediate = true;
		}

		#endregion

		/// <summary>
		/// Reacts only to five dataset keys. DimensionId refreshes the data, and ForecastListId or
		/// ConsumptionWeightUnitId reapply forecast values and then refresh. With the detail
		/// permission, DimensionId also refreshes again and reloads the panel, while the other keys
		/// only update composition captions. For example, DimensionId with the permission calls
		/// RefreshData twice and then RefreshDetailPanel. The base handler runs for every key.
		/// </summary>
		public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
		{
			if (key == BestmixWorkingDatasetKey.CompositionDisplayTypeName ||
				key == BestmixWorkingDatasetKey.UnitSystemId ||
				key == BestmixWorkingDatasetKey.DimensionId ||
				key == BestmixWorkingDatasetKey.ForecastListId ||
				key == BestmixWorkingDatasetKey.ConsumptionWeightUnitId)
			{
				if (key == BestmixWorkingDatasetKey.DimensionId)
				{
					await RefreshData();
				}

				if (key == BestmixWorkingDatasetKey.ForecastListId ||
					key == BestmixWorkingDatasetKey.ConsumptionWeightUnitId)
				{
					await OverviewForecastValueHelper.ApplyForecastValues(WorkingDataSet, this, WorkingDataSet.Dimension);
					await RefreshData();
				}

				if (HasFunctionShowDetails)
				{
					if (key == BestmixWorkingDatasetKey.DimensionId)
					{
						await RefreshData();
						await RefreshDetailPanel();
					}
					else
					{
						await RecipeDetailViewModel.ChangeCompositionCaptions();
					}
				}
			}

			await base.HandleAsync(key, cancellationToken);
		}

        #region OnViewLoaded

        /// <summary>
        /// After the base load, a shown detail panel is filled, which also picks a default
        /// selection when none exists.
        /// </summary>
        public override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();

            if (ShowDetails)
                await RefreshDetailPanel();
        }

        #endregion

        #region FilterTemplatesOnCreatePermission

        /// <summary>
        /// Keeps only templates whose Recipe.TemplateId security property allows Create under the
        /// customer permission version when isCustomerSpecific is set, and under the general
        /// version otherwise.
        /// </summary>
        protected override List<ListRecipeTemplate> FilterTemplatesOnCreatePermission(List<ListRecipeTemplate> templates, bool isCustomerSpecific = false)
        {
            return Permissions.FilterForGivenDomainTypeSecurityProperty(
                templates,
                BestmixDomainType.Recipe,
                nameof(Recipe.TemplateId),
                EntityPermission.Create,
                new HashSet<string>
                {
                    (isCustomerSpecific ? PermissionVersions.HasCustomerPermissionVersion.Customer : PermissionVersions.HasCustomerPermissionVersion.General).Name
                },
                true);
        }
        #endregion

        #region Buttons



        /// <summary>
        /// Adds recipe-specific buttons on top of the base groups. The first AddToSpecificGroup
        /// argument picks the group, and the last button argument is an ordering value; visibility
        /// and execution are each guarded by their own lambda.
        /// </summary>
        protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
        {
            var groupedButtons = await base.CreateGroupedButtons();

            #region Custom buttons

            // Order values for group 20 start here. The counter goes up even when the find-recipes
            // button is skipped, so the used-in button always gets 82.
            var customPageOrder = 81;

            if (HasFunctionFindRecipes)
                groupedButtons.AddToSpecificGroup(20,
                    new NorrorelMenuButton(BestmixToken.Uilabel_FindRecipes, BestmixImage.FindRecipe,
                        CommandBuilder.CreateAsync(ShowFindRecipesWizard),
                        () => true, customPageOrder));
            customPageOrder++;

            if (HasFunctionUsedInRecipe)                
                groupedButtons.AddToSpecificGroup(20,
                new NorrorelMenuButton(BestmixToken.Uilabel_UsedInRecipe, BestmixImage.UsedInRecipe,
                    CommandBuilder.CreateAsync(ShowUsedInWizard),
                    () => true, customPageOrder));

            // Execution is gated by CanCopyToRation, while the visibility lambda is always true
            // because the permission was checked before adding.
            if (HasFunctionCopyToRation)
                groupedButtons.AddToSpecificGroup(10,
                    new NorrorelMenuButton(BestmixToken.Button_CopyToRation, BestmixImage.CopyToRation,
                        CommandBuilder.CreateAsync(CopyToRation, () => CanCopyToRation),
                        () => true, 31));

            // Delete-with-subrecipes is enabled under the same CanDelete rule as the normal delete
            // and shown only when HasAccessDelete is true.
            if (HasFunctionDeleteWithSubrecipes)
            {
                var sortOrderForCascadeDelete = 61;
                groupedButtons.AddToSpecificGroup(10,
                    new NorrorelMenuButton(NorrorelTranslateToken.Button_DeleteWithSubRecipes, BestmixImage.CascadeDelete, CommandBuilder.CreateAsync(DeleteWithSubRecipes, () => CanDelete),
                        () => HasAccessDelete, sortOrderForCascadeDelete));
            }

            if (HasAccessBatchProcessing)
                groupedButtons.AddToSpecificGroup(30,
                    new NorrorelMenuButton(BestmixToken.Ribbon_Page_BatchProcessing, BestmixImage.BatchProcessing, CommandBuilder.Create(BatchProcessing),
                        () => true, 100));

            // Ctrl+R opens the item report; the command is disabled while any report wizard is
            // open.
            if (HasFunctionItemReport)
                groupedButtons.AddToSpecificGroup(40,
                    new NorrorelMenuButton(BestmixToken.UILabel_ItemReport, BestmixImage.Report,
                        CommandBuilder.CreateAsync(() => ShowReportWizard(true), () => !HasReportWizardOpen, Key.R, ModifierKeys.Control),
                        () => true, 110));

            // Ctrl+Shift+R opens the flash report, under the same open-wizard guard as the item
            // report.
            if (HasFunctionFlashReport)
                groupedButtons.AddToSpecificGroup(40,
                    new NorrorelMenuButton(BestmixToken.UILabel_FlashReport, BestmixImage.Report, CommandBuilder.CreateAsync(ShowFlashReportWizard, () => !HasReportWizardOpen, Key.R, ModifierKeys.Control | ModifierKeys.Shift),
                        () => true, 110));

            #endregion

            return groupedButtons;
        }

        #endregion

        #region Button actions

        /// <summary>
        /// True only when the selection is a ListRecipe whose template is present and readable; any
        /// null along the chain gives false.
        /// </summary>
        public override bool HasAccessReadOnTemplate => ((ListRecipe)SelectedItem)?.RecipeTemplate?.HasReadPermission == true;

        /// <summary>
        /// Runs several checks in turn and stops at the first failure with a message box. Exactly
        /// one selected recipe is required, and it must be percentual and not blocked unless the
        /// ignore-blocked permission is held. The API must confirm it is single-level, and manual
        /// analysis must not be allowed. Only then is the copy-method dialog shown.
        /// </summary>
        private async Task CopyToRation()
        {
            var listRecipes = GetSelectedListObjects(true);
            if (listRecipes?.Count > 1)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_SelectOnlyOneItemForCopy, BestmixToken.UiLabel_Copy);
                return;
            }

            var recipe = listRecipes.First();
            if (recipe.DomainSubTypeName != BestmixRecipeSubType.PercentualRecipe.Name)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_YouCanOnlyCopyAPercentualRecipe, BestmixToken.UiLabel_Copy);
                return;
            }

            if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe) &&
                recipe.BlockedRecipe)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CopyToRationNotPossibleBlockedRecipes, BestmixToken.UiLabel_Copy);
                return;
            }

            // Only an explicit false result stops the copy here.
            var result = (await ExecuteFunction(ApiFunction.FormulaCheckMultilevel, new Recipe(), new FormulaCheckMultiLevelArg(false, true, recipe.Id))).Result.Bool;
            if (result == false)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCanOnlyCopyASingleLevelRecipe, BestmixToken.UiLabel_Copy);
                return;
            }

            if (recipe.AllowManualAnalysis)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCannotCopyIfAllowManualAnalysisInputIsChecked, BestmixToken.UiLabel_CopyToRation);
                return;
            }

            var vm = new SelectCopyToRationMethodDialogViewModel<ListRecipe>(this);
            await DialogProvider.ShowDialog(vm, this);
        }

        /// <summary>
        /// Resets the cascade flag before base.Delete so that an earlier delete-with-subrecipes
        /// does not carry over into a plain delete.
        /// </summary>
        public override async Task Delete()
        {
            _deleteWithSubRecipes = false;
            await base.Delete();
        }

        /// <summary>
        /// Sets the flag that makes GetEntitiesToDelete expand the selection and makes the
        /// confirmation dialog receive the unreadable ids.
        /// </summary>
        private async Task DeleteWithSubRecipes()
        {
            _deleteWithSubRecipes = true;
            await base.Delete();
        }

        /// <summary>
        /// A single blocked recipe in the selection fails the whole copy unless the ignore-blocked
        /// permission is held.
        /// </summary>
        protected override Task<bool> ExecuteEntitySpecificCopyRequirements(List<ListRecipe> selectedRecipes, bool isCopyMultiple = false)
        {
            if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe) && 
                selectedRecipes.Any( x=> x.BlockedRecipe))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_YouDoNotHavePermissionToCopyBlockedRecipe, BestmixToken.Field_BlockedRecipe);
                return Task.FromResult<bool>(false);
            }

            return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// Only selected items with read permission go to batch processing. The dialog call is not
        /// awaited, because the method is synchronous.
        /// </summary>
        private void BatchProcessing()
        {
            var vm = new SelectBatchProcessingViewModel<ListRecipe>(GetSelectedItemsWithReadPermission(false), this, null, null, CurrentFolderId);
            DialogProvider.ShowDialog(vm, this);
        }

        #endregion

        #region ShowReport -  ShowFlashReport -  ShowReportWizard

        protected override bool HasFunctionSetReferenceOverview => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_SetReferenceRecipes);

        /// <summary>
        /// Sets the open-wizard flag and collects the selected ids. Unless blocked recipes may be
        /// ignored, it limits the report to entities with BlockedRecipe equal to false, then clears
        /// the flag once the helper's wizard finishes.
        /// </summary>
        public async Task ShowReportWizard(bool isItemReport)
        {
            HasReportWizardOpen = true;
            var helper = new ReportWizardHelper<Recipe, ListRecipe>(this, isItemReport, this);
            var selectedIds = GetSelectedIds(isItemReport);

            var ignoreBlockedRecipe = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);
            var queryBlockedRecipe = new NorrorelFilter<ListRecipe>(x => x.BlockedRecipe, NorrorelFilterOperator.Equals, false);
            await helper.ShowReportWizard(
                selectedEntityItems: selectedIds,
                reportEntityFilter: ignoreBlockedRecipe ? null : queryBlockedRecipe,
                executeCustomValidation: ReportWizardHelper<Recipe, ListRecipe>.ExecuteCustomValidationForStatus
            );
            HasReportWizardOpen = false;
        }

        /// <summary>
        /// Combines its filters with And. Without the ignore-blocked permission that means not
        /// blocked and percentual subtype; with it, the array holds only the percentual filter.
        /// </summary>
        private async Task ShowFlashReportWizard()
        {
            HasReportWizardOpen = true;
            var selectedIds = GetSelectedIds(true);

            var ignoreBlockedRecipe = Permissions.HasFunctionPermission( BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);
            var flashReportFilters = new List<NorrorelFilter<ListRecipe>>();

            if (!ignoreBlockedRecipe)
            {
                flashReportFilters.Add(new NorrorelFilter<ListRecipe>(x => x.BlockedRecipe, NorrorelFilterOperator.Equals, false));
            }
            
            var onlyPercentualRecipes = new NorrorelFilter<ListRecipe>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equals, BestmixRecipeSubType.PercentualRecipe.Name);
            flashReportFilters.Add(onlyPercentualRecipes);
            
            var wizardDto = new FlashReportWizardDto<ListRecipe>(selectedIds, new NorrorelFilter<ListRecipe>(NorrorelBooleanOperator.And, flashReportFilters.ToArray()), null, null);
            var helper = new FlashReportWizardHelper<ListRecipe>(this);
            await helper.ShowFlashReportWizard(wizardDto);
            HasReportWizardOpen = false;
        }

        #endregion

        #region ShowFindWizard - UsedIn

        /// <summary>
        /// The three pages share one SharedQueryDefinition, so the query chosen on the first page
        /// and edited on the second is what the result page uses. After the wizard closes, the
        /// filter items are reloaded when a filter control exists.
        /// </summary>
        private async Task ShowFindRecipesWizard()
        {
            
            var queryType = BestmixQueryDefinitionType.RecipeQueryDefinition;
            var sharedQueryDefinition = new SharedQueryDefinition();
            var selectConfigurationUserSettingKeys = UserSettingKey.GetOrCreateSelectConfigurationUserSettingKeysForQueryDefinitionFind(BestmixQueryDefinitionType.RecipeQueryDefinition.Name);
            var selectQueryDefinitionViewModel = new SelectQueryDefinitionViewModel(sharedQueryDefinition, this, queryType, selectConfigurationUserSettingKeys);
            var findRecipeResultViewModel = new FindRecipeResultViewModel(sharedQueryDefinition);

            var pages = new List<IWizardPageViewModel>
            {
                selectQueryDefinitionViewModel,
                new EditQueryViewModel(sharedQueryDefinition, queryType),
                findRecipeResultViewModel,
            };

            var saveSelectionPlugin = new SaveSelectionPlugin(findRecipeResultViewModel, queryType, 1);
            var saveQueryDefinitionPlugin = new SaveQueryDefinitionPlugin(selectQueryDefinitionViewModel, queryType, 2);

            var plugins = new List<IWizardPlugin>()
            {
                saveSelectionPlugin,
                saveQueryDefinitionPlugin,
            };


            var settings = new WizardSettings(BestmixToken.Uilabel_FindRecipes, BestmixImage.FindRecipe,  UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.WizardFindEntity, FindWizardWidth, FindWizardHeight), UserSettingKey.WizardProgressBarIsCollapsed);
            var wizardContext = new WizardContext(pages, plugins, settings);

            await DialogProvider.ShowWizard(wizardContext, this, true);

            if (FilterControlViewModel != null)
            {
                await FilterControlViewModel.RefreshFilterItems();
            }
        }

        /// <summary>
        /// Every page and plugin shares one UsedInRecipeSharedState. The finish page is chosen by a
        /// manager that holds a side-by-side finisher and a spreadsheet finisher, keyed by string
        /// and starting from the SideBySide result type name.
        /// </summary>
        private async Task ShowUsedInWizard()
        {
            var queryType = BestmixQueryDefinitionType.UsedInRecipeQueryDefinition;
            var spreadsheetType = BestmixSpreadsheetDefinitionType.UsedInRecipe;

   
            var sharedQueryDefinition = new UsedInRecipeSharedState();
            var selectConfigurationUserSettingKeys = UserSettingKey.GetOrCreateSelectConfigurationUserSettingKeysForQueryDefinitionFind(BestmixQueryDefinitionType.UsedInRecipeQueryDefinition.Name);
            var editQueryViewModel = new EditQueryViewModel(sharedQueryDefinition, queryType);

            var spreadsheetControlViewModel = new SpreadsheetControlViewModel<ISpreadsheetState>(sharedQueryDefinition);

            // Finishers

            // 1. Side by side mode
            var pageFinisherSideBySide = new FindUsedInRecipeResultSideBySideViewModel(sharedQueryDefinition);

            // 2. Spreadsheet mode 
            var pageFinisherSpreadSheet = spreadsheetControlViewModel;
            var pageFinisherManager = new FindUsedInRecipeFinishPageManager(
                new Dictionary<string, IWizardDynamicFinisher>
                {
                    { "FindUsedInRecipeResultSideBySideViewModel", pageFinisherSideBySide },
                    { "SpreadsheetControlViewModel", pageFinisherSpreadSheet },
                },
                BestmixQueryDefinitionResultType.SideBySide.Name);

            // Select page
            var selectQueryDefinitionAndResultOption = new SelectQueryDefinitionAndResultOptionViewModel(
                pageFinisherManager,
                sharedQueryDefinition,
                this,
                queryType,
                spreadsheetType,
                selectConfigurationUserSettingKeys,
                UserSettingKey.UserSettingsQueryDefinition_SharedUsedInRecipeSpreadsheetDefinition.Name,
                UserSettingKey.UserSettingsQueryDefinition_UsedInRecipeResultOption.Name);

                // Pages
            var pages = new List<IWizardPageViewModel>
            {
                selectQueryDefinitionAndResultOption,
                editQueryViewModel,
                pageFinisherManager.ActiveFinisher, // We need a "container" controller which exposes the Active finisher page
            };

            // Plugins
            var saveQueryDefinitionPlugin = new SaveQueryDefinitionPlugin(selectQueryDefinitionAndResultOption, queryType, 2);
            // The spreadsheet plugin gets the same spreadsheet control view model used as a
            // finisher, plus the shared state and this overview's TabManager.
            var saveSpreadsheetPlugin = new SaveSpreadsheetDefinitionPlugin<ISpreadsheetState>(
                spreadsheetControlViewModel,
                BestmixSpreadsheetDefinitionType.UsedInRecipe,
                sharedQueryDefinition,
                TabManager,
                1);

            var plugins = new List<IWizardPlugin>()
            {
                saveQueryDefinitionPlugin,
                saveSpreadsheetPlugin
            };

            var settings = new WizardSettings(BestmixToken.Uilabel_UsedInRecipe, BestmixImage.UsedInRecipe, UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.WizardFindEntity, FindWizardWidth, FindWizardHeight), UserSettingKey.WizardProgressBarIsCollapsed);
            var wizardContext = new WizardContext(pages, plugins, settings);

            await DialogProvider.ShowWizard(wizardContext, this, true);
        }

        #endregion

        #region ConfigViewAction

        /// <summary>
        /// Collects typed ids for the entities to delete. When dimensions are in use, it adds the
        /// RecipeDimension ids the API reports for the recipe ids. If that call fails, the lock
        /// check goes ahead with the original ids only.
        /// </summary>
        protected override async Task<bool> CheckForLockConflictsOnDelete()
        {
            var entitiesToDelete = await GetEntitiesToDelete();
            var typedIdsToDelete = entitiesToDelete.Select(x => x.GetTypedId()).ToList();

            // check for dimension
            if (_appSettings.UseDimensions && typedIdsToDelete.Any())
            {
                var recipeIds = typedIdsToDelete
                    .Where(x => x.IsRecipe())
                    .Select(x => x.Id)
                    .ToList();

                var result = await ExecuteFunction(
                    ApiFunction.RecipeGetAllRecipeDimensionIdsByRecipeIds,
                    new Recipe(),
                    new RecipeGetAllRecipeDimensionIdsByRecipeIdsArg(recipeIds));

                if (result.Success)
                {
                    var recipeDimensionTypedIds = result.Result.Json
                        .FromJson<List<int>>()
                        .Select(id => NorrorelTypedId.Create(BestmixDomainType.RecipeDimension.Name, id));

                    typedIdsToDelete.AddRange(recipeDimensionTypedIds);
                }
            }

            return await EntityLockHelper.CheckForLockConflicts(Bestmix.Domain.NorrorelEnums.EntityLockActionType.DeletingItems, typedIdsToDelete, this);
        }

        /// <summary>
        /// In cascade mode, the API returns the ordered ids to delete and the ids lacking read
        /// permission as one JSON tuple. All list recipes are loaded, filtered to those ids and
        /// sorted by their position in the API list. For example, ids [7,3,5] yield recipes 7, 3, 5
        /// in that order, and ids missing from the list objects are dropped. On failure, the base
        /// selection is returned.
        /// </summary>
        public override async Task<IList<ListRecipe>> GetEntitiesToDelete()
        {
            var selectedRecipes = await base.GetEntitiesToDelete();

            if (_deleteWithSubRecipes)
            {
                var response = await ApiClient.ExecuteFunction(ApiFunction.RecipeGetOrderedRecipesToDelete, new Recipe(), new FunctionArgument().WithIntList(selectedRecipes.Select(x => x.Id)));

                if (response.Success)
                {
                    var listRecipes = await ApiClient.GetListObjects<ListRecipe>();
                     var result = response.Result.Json.FromJson<(List<int> ids, HashSet<int> recipeIdsWithoutReadPermission)>();

                    selectedRecipes = listRecipes
                        .Where(x => result.ids.Contains(x.Id))
                        .OrderBy(x => result.ids.IndexOf(x.Id)).ToList();

                    _recipeIdsWithoutReadPermission = result.recipeIdsWithoutReadPermission;
                }
            }

            return selectedRecipes;
        }

        /// <summary>
        /// Only in cascade mode does the dialog receive the set of recipe ids without read
        /// permission.
        /// </summary>
        protected override DeleteConfirmationViewModel CreateDeleteConfirmationDialogViewModel(IEnumerable<ListRecipe> selectedItems)
        {
            if (_deleteWithSubRecipes)
            {
                return new DeleteRecipesConfirmationViewModel(TabManager, selectedItems, _recipeIdsWithoutReadPermission);
            }

            return new DeleteRecipesConfirmationViewModel(TabManager, selectedItems);
        }

        /// <summary>
        /// Applies forecast values using a fresh WorkingDataSet built from ClientContext before the
        /// base refresh, then force-refreshes a shown detail panel.
        /// </summary>
        public override async Task RefreshData(bool forceRefetch = false, bool showPendingChangesMessage = true)
        {
            var applyForecastValuesVm = new WorkingDataSet(ClientContext);
            await OverviewForecastValueHelper.ApplyForecastValues(applyForecastValuesVm, this, applyForecastValuesVm.Dimension);

            await base.RefreshData(forceRefetch, showPendingChangesMessage);

            if (ShowDetails)
                await RefreshDetailPanel(true);
        }

        /// <summary>
        /// Returns early when the folder id has not changed, including when both folders are null.
        /// </summary>
        protected override async Task CurrentFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> subFolderIds)
        {
            if (CurrentFolder?.Id == folder?.Id)
                return;

            await base.CurrentFolderChanged(token, folder, subFolderIds);

            if (ShowDetails)
                await RefreshDetailPanel();
        }

        #endregion

        #region Show Details


        /// <summary>
        /// The last selected id is stored even while details are hidden, so RefreshDetailPanel can
        /// restore it later. The cast assumes the list holds ListRecipe objects.
        /// </summary>
        private async void OnSelectedRecipeChanged(IListObject listObject)
        {
            LastSelectedItemId = listObject?.Id;

            if (ShowDetails)
            {
                var recipe = (ListRecipe)listObject;
                await RecipeDetailViewModel.SelectedRecipeChanged(recipe);
            }
        }

        public async void ShowDetailsButton() => await ShowRecipeDetails(true);

        public async void HideDetailsButton() => await ShowRecipeDetails(false);
        

        /// <summary>
        /// Without the show-details permission this does nothing. Otherwise it sets ShowDetails,
        /// stores it as JSON, and reloads the panel only when showing it.
        /// </summary>
        private async Task ShowRecipeDetails(bool showDetails)
        {
            if (HasFunctionShowDetails)
            {
                ShowDetails = showDetails;
                UserSettingsService.Controls.SetValueForKey(_userSettingsShowDetails, ShowDetails.ToJson());

                if (ShowDetails)
                    await RefreshDetailPanel();
            }
        }

        #endregion
    }
}
