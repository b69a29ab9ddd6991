/*
 * Lets the user view and edit one recipe's forecast values across the general forecast lists they
 * may update. The constructor stores the recipe and the decimal count. OnInitialized loads the
 * user settings, then builds the button bar and the grid context. OnViewLoaded fetches and filters
 * the forecast lists, loads one row per forecast value through an API function, and then builds
 * the folder navigation, whose callback sets the grid's fixed filter. Edits only set a row's
 * HasChanges flag; HasPendingChanges gathers the flagged rows into _rowsWithChanges, which Save
 * and SaveChanges then read, so HasPendingChanges has to run before SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.RecipeForecast;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.RecipeForecast
{
    public class RecipeForecastViewModel : ViewModelBase, ICanSaveAndClose, ICanSave, ICanClose, IHasButtonBar, IHasButtonBarAutomationID, IHasWindowUserSetting
    {
        /// <summary>
        /// Decimal count handed to every RecipeForecastRow built in LoadDataRows.
        /// </summary>
        private readonly int _recipeForecastDecimals;
        /// <summary>
        /// Snapshot of flagged rows, taken by HasPendingChanges; it stays null until that method
        /// first runs, and SaveChanges reads it without refreshing it.
        /// </summary>
        private List<RecipeForecastRow> _rowsWithChanges;

        private WindowUserSetting _windowUserSetting;

        public WindowUserSetting WindowUserSetting
        {
            get => _windowUserSetting;
            set
            {
                if (Equals(_windowUserSetting, value))
                    return;

                _windowUserSetting = value;
                OnPropertyChanged(nameof(WindowUserSetting));
            }
        }

        private IControlUserSetting _gridLayoutUserSetting;

        public IControlUserSetting GridLayoutUserSetting
        {
            get => _gridLayoutUserSetting;
            set
            {
                if (Equals(_gridLayoutUserSetting, value))
                    return;
                _gridLayoutUserSetting = value;
                OnPropertyChanged(nameof(GridLayoutUserSetting));
            }
        }

        /// <summary>
        /// The setter raises a change only when the list is replaced; rows added to it in place
        /// afterwards raise nothing.
        /// </summary>
        private List<RecipeForecastRow> _rows = new();

        public List<RecipeForecastRow> Rows
        {
            get => _rows;
            set
            {
                if (Equals(_rows, value))
                    return;
                _rows = value;
                OnPropertyChanged(nameof(Rows));
            }
        }

        private NorrorelMenuItemCollection _buttons;

        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set
            {
                if (Equals(_buttons, value))
                    return;

                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

        private FolderNavigationViewModel<ListForecastList> _forecastListFolderNavigation;

        public FolderNavigationViewModel<ListForecastList> ForecastListFolderNavigation
        {
            get => _forecastListFolderNavigation;
            set
            {
                if (Equals(_forecastListFolderNavigation, value))
                    return;

                _forecastListFolderNavigation = value;
                OnPropertyChanged(nameof(ForecastListFolderNavigation));
            }
        }

        private HashSet<int> _forecastListIds;

        private HashSet<int> ForecastListIds
        {
            get => _forecastListIds;
            set
            {
                if (Equals(_forecastListIds, value))
                    return;

                _forecastListIds = value;
                OnPropertyChanged(nameof(ForecastListIds));
            }
        }

        /// <summary>
        /// Still null when CreateDataGridContext runs, because the folder navigation is built later
        /// in OnViewLoaded, so the grid starts without a fixed filter.
        /// </summary>
        private NorrorelFilter<RecipeForecastRow> _forecastListFolderFilter;

        private NorrorelFilter<RecipeForecastRow> ForecastListFolderFilter
        {
            get => _forecastListFolderFilter;
            set
            {
                if (Equals(_forecastListFolderFilter, value))
                    return;

                _forecastListFolderFilter = value;
                OnPropertyChanged(nameof(ForecastListFolderFilter));
            }
        }

        private NorrorelGridContext<RecipeForecastRow> _dataGridContext;

        public NorrorelGridContext<RecipeForecastRow> DataGridContext
        {
            get => _dataGridContext;
            set
            {
                if (Equals(_dataGridContext, value))
                    return;

                _dataGridContext = value;
                OnPropertyChanged(nameof(DataGridContext));
            }
        }

        public override NorrorelTranslateToken DisplayToken { get; }

        public override NorrorelImage Image => BestmixImage.ForecastList;

        public Recipe Entity { get; }

        public RecipeForecastViewModel(Recipe recipe, int recipeForecastDecimals)
        {
            Entity = recipe;

            DisplayToken = BestmixToken.UiLabel_RecipeForecastTitle.WithParams(recipe.DisplayValue);

            _recipeForecastDecimals = recipeForecastDecimals;
        }

        /// <summary>
        /// The grid context is created here, before OnViewLoaded, because LoadDataRows passes
        /// DataGridContext to its BusyIndicator and ForecastListFolderChanged writes its
        /// FixedFilter.
        /// </summary>
        public override async Task OnInitialized()
        {
            using var waitCursor = WaitCursor.CreateWaitCursor(false);
            using var busyIndicator = new BusyIndicator(this);
            await base.OnInitialized();

            GridLayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.RecipeForecast_LayoutGrid);

            var key = UserSettingKey.GetOrCreateKeyForEntityProcessingGrid(
                BestmixDomainType.Recipe.Name,
                BestmixDomainType.ForecastList.Name);

            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(key, 800d, 600d);

            CreateButtonBar();
            CreateDataGridContext();
        }

        public override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();

            var forecastLists = await ApiClient.GetListObjects<ListForecastList>();
            // Keeps general lists the user can update. On customers, a recipe CustomerId of -1
            // accepts any list, and a list CustomerId of -1 fits any recipe; otherwise the two ids
            // must match. For example, with recipe customer 5, a list of customer 7 is dropped,
            // while lists of customer 5 or -1 are kept.
            var allowedForecastLists = forecastLists
                .Where(x => x.DomainSubType == BestmixForecastListType.General)
                .Where(fl => (Entity.CustomerId == -1 || fl.CustomerId == -1 || fl.CustomerId == Entity.CustomerId) && fl.Permission.HasFlag(EntityPermission.Update))
                .ToList();
            // Lazy projection over the materialized list; it is enumerated when the function
            // argument is built in LoadDataRows.
            var allowedForecastListIds = allowedForecastLists
                .Select(fl => fl.Id);

            await LoadDataRows(allowedForecastListIds);

            // The navigation is built from the same filtered lists after the rows are loaded, so
            // each folder it offers belongs to a list whose values were requested.
            CreateForecastListFolderNavigation(allowedForecastLists);
            ForecastListFolderNavigation.SelectFolders();
        }

        private void CreateButtonBar()
        {
            // All three buttons are always enabled; the priorities 10, 20 and 50 set their
            // relative order.
            var saveAndClose = ButtonBuilder.CreateSaveCloseButton(this, () => true, priority: 10);
            var save = ButtonBuilder.CreateSaveButton(this, () => true, priority: 20);
            var close = ButtonBuilder.CreateCloseButton(this, () => true, priority: 50);

            var buttons = new NorrorelMenuItemCollection();
            buttons.Add(saveAndClose);
            buttons.Add(save);
            buttons.Add(close);

            Buttons = buttons;
        }

        private void CreateForecastListFolderNavigation(List<ListForecastList> forecastLists)
        {
            ForecastListFolderNavigation = new FolderNavigationViewModel<ListForecastList>(
                forecastLists,
                ForecastListFolderChanged);
        }

        private void ForecastListFolderChanged(
            NorrorelTranslateToken token,
            IFolder folder,
            IEnumerable<int> allFoldersIds)
        {
            // A real folder (not null and HierarchicalId other than -1) keeps only rows whose
            // FolderId equals that folder's Id. A null folder, or one with HierarchicalId -1,
            // falls back to a filter built over allFoldersIds.
            ForecastListFolderFilter = folder != null && folder.HierarchicalId != -1
                ? new NorrorelFilter<RecipeForecastRow>(x => x.FolderId, folder.Id)
                : new NorrorelFilter<RecipeForecastRow>(x => x.FolderId, allFoldersIds, false);

            // Replaces the grid's fixed filter on each folder change; rows are filtered, never
            // reloaded.
            DataGridContext.FixedFilter = ForecastListFolderFilter;
        }

        private async Task LoadDataRows(IEnumerable<int> forecastListIds)
        {
            using var busyIndicator = new BusyIndicator(this, DataGridContext);

            // Rows are reset first, so a failed call leaves an empty grid instead of stale rows.
            Rows = new List<RecipeForecastRow>();

            // The arguments go in this order: forecast list ids, recipe id, domain type name. On
            // success the JSON is read as a list of ForecastValue, one row each; on failure
            // nothing is added and no message is shown here.
            var response = await ExecuteFunction(
                ApiFunction.GetForecastValuesForForecastListAndFormula,
                new ForecastList(),
                new FunctionArgument()
                    .WithIntList(forecastListIds)
                    .WithInt(Entity.Id)
                    .WithString(BestmixDomainType.Recipe.Name));

            if (response.Success)
            {
                var forecastValues = response.Result.Json.FromJson<List<ForecastValue>>();

                foreach (var forecastValue in forecastValues)
                {
                    Rows.Add(new RecipeForecastRow(forecastValue, _recipeForecastDecimals));
                }
            }
        }

        private void CreateDataGridContext()
        {
            var dataGridContext = new NorrorelGridContext<RecipeForecastRow>();

            dataGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            dataGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            dataGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                .WithIsVisible(false);
            dataGridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
            dataGridContext.AddFieldLabel(BestmixToken.Field_ForecastListType, x => x.Type);
            dataGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder);
            dataGridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
            // Forecast is the only editable column; each row's NumberOfDecimals sets its
            // precision, and every user edit calls UpdateForecastValue.
            dataGridContext.AddFieldNumeric(BestmixToken.Field_Forecast, x => x.VisualForecast, isEditable: true, numberOfDecimalsBindingPath: x => x.NumberOfDecimals, onGridCellUserEdited: UpdateForecastValue);

            // A lambda rather than a captured list, so the grid always reads the current Rows,
            // even after LoadDataRows replaces it.
            dataGridContext.DynamicItems = () => Rows;

            dataGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
                UserSettingKey.RecipeForecast_ForecastListGrid);
            // Still null at this point, since no folder has been selected yet.
            dataGridContext.FixedFilter = ForecastListFolderFilter;

            DataGridContext = dataGridContext;
        }

        /// <summary>
        /// The binding has already written the new value to VisualForecast; this only flags the
        /// row. The cast relies on every grid row being a RecipeForecastRow.
        /// </summary>
        private Task UpdateForecastValue(RowCellValue value)
        {
            ((RecipeForecastRow)value.CurrentRow).HasChanges = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The given confirm and deny actions are ignored; Save is always passed as the confirm
        /// action.
        /// </summary>
        public override async Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null)
        {
            return await base.HandlePendingChanges(Save);

        }

        /// <summary>
        /// Not just a query: it also refreshes _rowsWithChanges, which Save and SaveChanges then
        /// use.
        /// </summary>
        public override Task<bool> HasPendingChanges()
        {
            _rowsWithChanges = Rows.Where(x => x.HasChanges).ToList();
            return Task.FromResult(_rowsWithChanges.Any());
        }

        /// <summary>
        /// Returns true when nothing changed. After a successful save the flags are cleared so the
        /// next check reports no changes; after a failure they stay set so a later save sends the
        /// same rows again.
        /// </summary>
        public async Task<bool> Save()
        {
            if (!await HasPendingChanges())
                return true;

            var isSaved = await SaveChanges();
            if (isSaved)
            {
                _rowsWithChanges.ForEach(r => r.HasChanges = false);
                _rowsWithChanges.Clear();
            }

            return isSaved;
        }

        private async Task<bool> SaveChanges()
        {
            // Stays false when there are no changed rows; through Save that cannot happen, because
            // Save returns before calling this.
            var isSaved = false;
            using var busyIndicator = new BusyIndicator(this, DataGridContext);
            if (_rowsWithChanges.Any())
            {
                // Maps each changed row's ForecastListId to its VisualForecast, e.g. edits on
                // lists 3 and 8 give {3: v3, 8: v8}. Two changed rows with the same ForecastListId
                // make ToDictionary throw.
                var changedForecastValues = _rowsWithChanges.ToDictionary(
                    r => r.ForecastListId,
                    r => r.VisualForecast);
                // The argument order differs from the load call: recipe id, type name, then the
                // JSON map of list id to value.
                isSaved = (await ExecuteFunction(
                    ApiFunction.SetForecastValuesForForecastListAndFormula,
                    new ForecastList(),
                    new FunctionArgument()
                        .WithInt(Entity.Id)
                        .WithString(BestmixDomainType.Recipe.Name)
                        .WithJsonObject(changedForecastValues))).Success;
            }

            return isSaved;
        }

        /// <summary>
        /// Closes only when Save returns true, which also covers the case where there was nothing
        /// to save.
        /// </summary>
        public async Task SaveAndClose()
        {
            if (await Save())
                await TryCloseAsync();
        }

        /// <summary>
        /// Saving is always allowed; Save itself returns early when nothing changed.
        /// </summary>
        public bool CanSave => true;
    }
}
