/*
 * Drives a dialog for adding or editing one dashboard tile. The constructor clones the caller's
 * tile, and every form field binds to that clone. After the base initialization, a form is built
 * whose fields depend on the tile's type. For a new tile, picking a different type resets the
 * clone and rebuilds the form. Confirm validates the clone by type and copies selected members
 * back to the caller's tile. Query list tiles also get a grid of column settings that can be
 * reordered by dragging or by move buttons, and each reorder renumbers the collection's sequences.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dashboard;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Startup
{
    public class DashboardTileEditDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// The caller's tile. It is written only in Confirm, after Validate has passed.
        /// </summary>
        private readonly NorrorelDashboardTile _originalTile;
        /// <summary>
        /// Working clone that every form field and the column grid bind to. Edits leave the
        /// caller's tile untouched until Confirm copies them over.
        /// </summary>
        private NorrorelDashboardTile _tile;
        private INorrorelFormContext _formContext;
        private bool _isNewTile;
        private ListTaskDefinition _currentTask;
        private ListQueryDefinition _currentQueryDefinition;
        private NorrorelDomainType _currentDomainType;
        /// <summary>
        /// Tile types offered in the type lookup. They are read once, when the dialog instance is
        /// created.
        /// </summary>
        private readonly List<NorrorelDashboardTileType> _tileTypes = BestmixDashboardTileType.GetUserAccessibleTileTypes();
        /// <summary>
        /// Sequencer built from the column settings after a move-button reorder. It is replaced on
        /// every such move.
        /// </summary>
        private INorrorelSequencer _contextSequencer;
        private NorrorelMenuItemCollection _columnOrderButtons;
        private bool _isTileQueryList;
        private NorrorelGridContext<NorrorelDashboardTileGridColumnSetting> _queryListColumnOrderGridContext;

        public NorrorelDashboardTile Tile
        {
            get => _tile;
            set
            {
                // Besides Tile, this also raises TileGridColumnSettings, because that property
                // reads through the current Tile. A new Tile therefore hands the grid a new
                // collection.
                if (Equals(_tile, value)) return;
                _tile = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TileGridColumnSettings)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Tile)));
            }
        }

        /// <summary>
        /// The title depends on IsNewTile, which is why the IsNewTile setter also raises
        /// DisplayToken.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken { get => IsNewTile ? BestmixToken.UiLabel_DashboardAddTile : BestmixToken.UiLabel_DashboardEditTile; }
        public override NorrorelImage Image => NorrorelImage.BestmixLogo;

        public INorrorelFormContext FormContext
        {
            get => _formContext;
            set
            {
                if (Equals(_formContext, value)) return;
                _formContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FormContext)));
            }
        }

        public bool IsNewTile
        {
            get => _isNewTile;
            set
            {
                if (_isNewTile == value) return;
                _isNewTile = value;
                // Raised before IsNewTile itself, so a bound title switches between the add and
                // edit tokens.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayToken)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNewTile)));
            }
        }

        public ListTaskDefinition CurrentTask
        {
            get => _currentTask;
            set
            {
                if (Equals(_currentTask, value)) return;
                _currentTask = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentTask)));
            }
        }

        public ListQueryDefinition CurrentQueryDefinition
        {
            get => _currentQueryDefinition;
            set
            {
                if (Equals(_currentQueryDefinition, value)) return;
                _currentQueryDefinition = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentQueryDefinition)));
            }
        }

        public NorrorelDomainType CurrentDomainType
        {
            get => _currentDomainType;
            set
            {
                if (Equals(_currentDomainType, value)) return;
                _currentDomainType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentDomainType)));
            }
        }

        /// <param name="tile">
        /// The tile configuration. A working copy of the passed tile is kept and only copied back
        /// to the given object when <see cref="Confirm"/> is called.
        /// </param>
        /// <param name="isNewTile">True when the tile is newly created, which makes it editable.</param>
        public DashboardTileEditDialogViewModel(NorrorelDashboardTile tile, bool isNewTile = false)
        {
            UseModernStyle = false;
            _originalTile = tile;
            // The clone is assigned through the property, so change notifications fire during
            // construction as well.
            Tile = tile.Clone();
            IsNewTile = isNewTile;
            ConfirmOverrideToken = NorrorelTranslateToken.Button_Save;
            // The dialog size is kept as a per-user window setting, with 800 by 600 as the
            // default.
            WindowUserSetting = UserSettingsService.Controls
                .GetOrCreateUserSettingForWindow(UserSettingKey.MainDashboard_EditTile_Dialog, 800, 600);
        }

        public override async Task OnInitialized()
        {
            // The task and query definition list requests are awaited one after the other before
            // base initialization. Their results are not used here.
            await ApiClient.GetListObjects<ListTaskDefinition>();
            await ApiClient.GetListObjects<ListQueryDefinition>();
            await base.OnInitialized();
            // The form is built last, after base initialization, and replaces FormContext as a
            // whole.
            FormContext = await CreateFormForTile();
        }

        private async Task<INorrorelFormContext> CreateFormForTile()
        {
            // A tile without a type gets the type-only form. A type name without its own branch
            // below falls back to that same form.
            if (Tile.TileType == null) return await CreateFormForNewTile();

            return Tile.TileType.Name switch
            {
                nameof(BestmixDashboardTileType.Shortcut) => await CreateFormForShortcutTile(),
                nameof(BestmixDashboardTileType.Task) => await CreateFormForTask(),
                nameof(BestmixDashboardTileType.QueryNumber) => await CreateFormForQueryResult(),
                nameof(BestmixDashboardTileType.QueryList) => await CreateFormForQueryList(),
                _ => await CreateFormForNewTile(),
            };
        }

        /// <summary>
        /// Callback of the type lookup; arg is the chosen type name. For a new tile, it clears the
        /// name, Id, color name, tag and column settings so nothing from the previous type carries
        /// over. For example, a task Id of 12 would otherwise be read as query definition 12.
        /// </summary>
        private async Task TileTypeChanged(string arg)
        {
            Tile.TileTypeName = arg;
            if (IsNewTile)
            {
                Tile.TileName = null;
                Tile.Id = 0;
                Tile.BackgroundColorName = null;
                Tile.Tag = null;
                Tile.GridColumnSettings = new NorrorelObservableCollection<NorrorelDashboardTileGridColumnSetting>();
                // Reset here only for new tiles. CreateFormForQueryList sets it back to true when
                // the new type is a query list.
                IsTileQueryList = false;
            }

            // The form is rebuilt from scratch, so the fields match the newly chosen type.
            FormContext = await CreateFormForTile();
        }

        public override async Task<bool> Confirm()
        {
            // If validation fails, nothing is copied and the dialog stays open. Validate has
            // already marked a field or filled the footer.
            if (!Validate()) return false;

            // Only the type name, tile name, background color, Id and column settings are copied
            // back. Other members of the clone stay behind.
            _originalTile.TileTypeName = Tile.TileTypeName;
            _originalTile.TileName = Tile.TileName;
            _originalTile.BackgroundColor = Tile.BackgroundColor;
            _originalTile.Id = Tile.Id;
            // The column settings collection is handed over as the same instance the clone holds,
            // not as a copy.
            _originalTile.GridColumnSettings = Tile.GridColumnSettings;
            // Set on every successful confirm, whether or not any value actually changed.
            _originalTile.RedrawNeeded = true;

            // The base result decides whether the dialog reports success.
            return await base.Confirm();
        }

        /// <summary>
        /// Shows the message in the footer with the cancel image and red color. It does not mark
        /// any form field.
        /// </summary>
        private void SetError(string error)
        {
            FooterText = error;
            FooterImage = NorrorelImage.Cancel;
            FooterColor = NorrorelColor.Red;
        }

        private bool Validate()
        {
            // The footer image and text are cleared first, so an error from an earlier attempt
            // does not linger. The footer color is left as it was.
            FooterImage = NorrorelImage.None;
            FooterText = (string)NorrorelTranslateToken.Empty;

            if (Tile.TileType == null)
            {
                // Every form built in this class adds a Field_Type field, so First finds a match
                // whichever form is shown.
                FormContext.FormFields.First(x => x.TranslateToken == NorrorelTranslateToken.Field_Type)
                    .SetFailureReason(NorrorelTranslateToken.RequiredValue);
                return false;
            }

            switch (Tile.TileType.Name)
            {
                case nameof(BestmixDashboardTileType.Shortcut):
                    return ValidateShortcutTile();
                case nameof(BestmixDashboardTileType.Task):
                    return ValidateTask();
                case nameof(BestmixDashboardTileType.QueryNumber):
                    return ValidateQueryNumber();
                case nameof(BestmixDashboardTileType.QueryList):
                    return ValidateQueryList();
                default:
                    // Types without a validation branch can never be confirmed. The footer names
                    // the offending type.
                    SetError($"No support yet for '{Tile.TileType.Name}' tiles. ");
                    return false;
            }
        }

        /// <summary>
        /// Form shown while no type is chosen: just the type lookup, read-only unless the tile is
        /// new.
        /// </summary>
        private async Task<INorrorelFormContext> CreateFormForNewTile()
        {
            // Completes at once; it only keeps the signature asynchronous like the other form
            // builders.
            await Task.CompletedTask;

            var builder = new NorrorelFormContext<DashboardTileEditDialogViewModel>();

            builder.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.Tile.TileTypeName, _tileTypes, TileTypeChanged, DisplayWidth.Auto)
                .WithIsOneWayBinding(false)
                .WithIsReadOnly(!IsNewTile)
                .WithIsRequired();

            // The field expressions such as x => x.Tile.TileTypeName are resolved against this
            // view model.
            builder.Entity = this;
            return builder;
        }

        // --- Shortcut tile ----------------------------------------------------

        private async Task<INorrorelFormContext> CreateFormForShortcutTile()
        {
            await Task.CompletedTask;

            // Only domain types the processor grants permission on are offered. They are sorted by
            // category name, then by display sequence.
            var processor = new BestmixDashboardTileProcessor(ClientContext, ApiClient);
            var items = NorrorelDomainType.GetAll()
                .Where(x => processor.HasPermissionOnDomainType(x))
                .OrderBy(x => x.CategoryName)
                .ThenBy(x => x.DisplaySequence);
            // Matches the stored tile name to a domain type. No match leaves the lookup empty, and
            // SingleOrDefault throws if two types share that name.
            CurrentDomainType = items.SingleOrDefault(x => x.Name == Tile.TileName);

            var builder = new NorrorelFormContext<DashboardTileEditDialogViewModel>();

            // New tiles get an editable type lookup. Existing tiles show the type as read-only
            // text, so the type cannot change after creation.
            if (IsNewTile)
            {
                builder.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.Tile.TileTypeName, _tileTypes, TileTypeChanged, DisplayWidth.Auto)
                    .WithIsOneWayBinding(false)
                    .WithAllowNullInput(false)
                    .WithIsRequired();
            }
            else
            {
                builder.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.Tile.TileTypeName)
                    .WithIsOneWayBinding(false)
                    .WithIsReadOnly();
            }

            // The combo lists the permitted domain types by their plural name.
            var cboContext = GridContextBuilder.CreateComboBoxContext(items, selectedItemChanged: null, displaymember: nameof(NorrorelDomainType.PluralName));

            // User edits go through OnDomainTypeChanged, which writes the tile name. The lookup
            // itself only updates CurrentDomainType.
            builder.AddFieldLookupedit(BestmixToken.Field_Item, x => x.CurrentDomainType, cboContext, DisplayWidth.Auto, onFieldUserEdited: OnDomainTypeChanged)
                .WithHideClear(true)
                .WithAllowNullInput(false)
                .WithIsRequired();

            // The color editor writes straight into the clone's background color.
            builder.AddFieldColorEdit(NorrorelTranslateToken.Field_Color, x => x.Tile.BackgroundColor);

            builder.Entity = this;
            return builder;
        }

        private Task OnDomainTypeChanged(NorrorelDomainType arg)
        {
            // A null selection clears the name but keeps the previous DisplayValue and Image.
            // ValidateShortcutTile then rejects the empty name.
            Tile.TileName = arg?.Name;
            if (arg != null)
            {
                Tile.DisplayValue = arg.PluralName;
                Tile.Image = arg.Image;
            }

            return Task.CompletedTask;
        }

        private bool ValidateShortcutTile()
        {
            // The tile name is the only requirement checked. No permission check is made at
            // confirm time, since the list was already filtered when it was built.
            if (string.IsNullOrEmpty(Tile.TileName))
            {
                FormContext.FormFields.First(x => x.TranslateToken == BestmixToken.Field_Item)
                    .SetFailureReason(NorrorelTranslateToken.RequiredValue);
                return false;
            }

            return true;
        }

        // --- Task tile --------------------------------------------------------

        private async Task<INorrorelFormContext> CreateFormForTask()
        {
            // The task list is requested again here, so the lookup reflects the list at the moment
            // the form is built.
            var taskList = await ApiClient.GetListObjects<ListTaskDefinition>();
            // A task tile stores the task's Id in Tile.Id. If no task has that Id, CurrentTask
            // stays null.
            CurrentTask = taskList.SingleOrDefault(x => x.Id == Tile.Id);

            var builder = new NorrorelFormContext<DashboardTileEditDialogViewModel>();

            if (IsNewTile)
            {
                builder.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.Tile.TileTypeName, _tileTypes, TileTypeChanged, DisplayWidth.Auto)
                    .WithIsOneWayBinding(false)
                    .WithAllowNullInput(false)
                    .WithIsRequired();
            }
            else
            {
                builder.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.Tile.TileTypeName)
                    .WithIsOneWayBinding(false)
                    .WithIsReadOnly();
            }

            var cboContext = GridContextBuilder.CreateLookupEditContext(taskList);
            // The select-from-list button uses the same handler as typed edits, so both ways of
            // picking keep Tile.Id in step.
            cboContext.WithSelectFromListButton(OnTaskSelected);

            builder.AddFieldLookupedit(BestmixDomainType.TaskDefinition.TranslateToken, x => x.CurrentTask, cboContext, DisplayWidth.Auto, onFieldUserEdited: OnTaskSelected)
                .WithHideClear(true)
                .WithAllowNullInput(false)
                .WithIsRequired();

            builder.AddFieldColorEdit(NorrorelTranslateToken.Field_Color, x => x.Tile.BackgroundColor);

            builder.Entity = this;
            return builder;
        }

        private Task OnTaskSelected(ListTaskDefinition arg)
        {
            CurrentTask = arg;
            // A cleared selection stores 0, which ValidateTask treats as "no task chosen".
            Tile.Id = arg?.Id ?? 0;

            return Task.CompletedTask;
        }

        private bool ValidateTask()
        {
            // Id 0 is the "nothing selected" value, as set by OnTaskSelected and by
            // TileTypeChanged.
            if (Tile.Id == 0)
            {
                FormContext.FormFields.First(x => x.TranslateToken == BestmixDomainType.TaskDefinition.TranslateToken)
                    .SetFailureReason(NorrorelTranslateToken.RequiredValue);
                return false;
            }

            var processor = new BestmixDashboardTileProcessor(ClientContext, ApiClient);
            // The required check runs first. The permission failure is then reported in the
            // footer, not on the field.
            if (!processor.HasPermissionOnTaskDefinition(Tile.Id))
            {
                SetError(BestmixToken.ErrMsg_DashboardEditTileTaskNoPermissionOnActions.TokenTranslatedValue);
                return false;
            }

            return true;
        }

        // --- Query tiles ------------------------------------------------------

        private async Task<INorrorelFormContext> CreateFormForQueryResult()
        {
            // Only query definitions whose DomainSubTypeName equals the recipe query definition
            // type are offered. Both query tile types use this list.
            var queryList = await ApiClient.GetListObjects<ListQueryDefinition>(
                ApiFilter.ForField(nameof(ListQueryDefinition.DomainSubTypeName), BestmixQueryDefinitionType.RecipeQueryDefinition.Name));
            // As for tasks, Tile.Id holds the chosen query definition's Id. No match leaves the
            // lookup empty.
            CurrentQueryDefinition = queryList.SingleOrDefault(x => x.Id == Tile.Id);

            var builder = new NorrorelFormContext<DashboardTileEditDialogViewModel>();

            if (IsNewTile)
            {
                builder.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.Tile.TileTypeName, _tileTypes, TileTypeChanged, DisplayWidth.Auto)
                    .WithIsOneWayBinding(false)
                    .WithAllowNullInput(false)
                    .WithIsRequired();
            }
            else
            {
                builder.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.Tile.TileTypeName)
                    .WithIsOneWayBinding(false)
                    .WithIsReadOnly();
            }

            var cboContext = GridContextBuilder.CreateLookupEditContext(queryList);
            // Both the list button and direct edits route through OnQueryDefinitionSelected, which
            // writes Tile.Id.
            cboContext.WithSelectFromListButton(OnQueryDefinitionSelected);

            builder.AddFieldLookupedit(BestmixDomainType.QueryDefinition.TranslateToken, x => x.CurrentQueryDefinition, cboContext, DisplayWidth.Auto, onFieldUserEdited: OnQueryDefinitionSelected)
                .WithHideClear(true)
                .WithAllowNullInput(false)
                .WithIsRequired();

            builder.AddFieldColorEdit(NorrorelTranslateToken.Field_Color, x => x.Tile.BackgroundColor);

            builder.Entity = this;
            return builder;
        }

        private Task OnQueryDefinitionSelected(ListQueryDefinition arg)
        {
            CurrentQueryDefinition = arg;
            // A cleared selection stores 0, the value the query validators treat as missing.
            Tile.Id = arg?.Id ?? 0;

            return Task.CompletedTask;
        }

        private bool ValidateQueryNumber()
        {
            // The same two steps as ValidateTask: a required definition, then a permission check
            // on that definition.
            if (Tile.Id == 0)
            {
                FormContext.FormFields.First(x => x.TranslateToken == BestmixDomainType.QueryDefinition.TranslateToken)
                    .SetFailureReason(NorrorelTranslateToken.RequiredValue);
                return false;
            }

            var processor = new BestmixDashboardTileProcessor(ClientContext, ApiClient);
            if (!processor.HasPermissionOnQueryDefinition(Tile.Id))
            {
                SetError(BestmixToken.ErrMsg_DashboardEditTileTaskNoPermissionOnActions.TokenTranslatedValue);
                return false;
            }

            return true;
        }

        private Task<INorrorelFormContext> CreateFormForQueryList()
        {
            // Default columns are seeded only when the tile has none yet, so an existing tile
            // keeps its own layout.
            if (Tile.GridColumnSettings.IsNullOrEmpty())
            {
                var appSettings = new ApplicationSettings(ClientContext.ApplicationSettings);

                Tile.GridColumnSettings.Add(new NorrorelDashboardTileGridColumnSetting
                {
                    BindingPath = nameof(Bestmix.Domain.ListObjects.Formulas.ListRecipe.Code), ColumnName = "Field_Code", ColumnWidth = 150, IsEnabled = true, Sequence = 0,
                });
                Tile.GridColumnSettings.Add(new NorrorelDashboardTileGridColumnSetting
                {
                    BindingPath = nameof(Bestmix.Domain.ListObjects.Formulas.ListRecipe.DescriptionText), ColumnName = "Field_Description", ColumnWidth = 200, IsEnabled = true, Sequence = 1,
                });
                Tile.GridColumnSettings.Add(new NorrorelDashboardTileGridColumnSetting
                {
                    BindingPath = "Folder.DescriptionText", ColumnName = "Field_Folder", ColumnWidth = 200, IsEnabled = false, Sequence = 2,
                });

                // The version and status columns are added only when the application settings
                // enable them, which leaves gaps in Sequence. With both off, the sequences are 0,
                // 1, 2, 4, 5, 6, and three of the six columns start enabled. With both on there
                // are eight columns, four of them enabled.
                if (appSettings.UseRecipeVersions)
                {
                    Tile.GridColumnSettings.Add(new NorrorelDashboardTileGridColumnSetting
                    {
                        BindingPath = nameof(Bestmix.Domain.ListObjects.Formulas.ListRecipe.Version), ColumnName = "Field_Version", ColumnWidth = 50, IsEnabled = true, Sequence = 3,
                    });
                }

                Tile.GridColumnSettings.Add(new NorrorelDashboardTileGridColumnSetting
                {
                    BindingPath = "Site.DescriptionText", ColumnName = "Field_Site", ColumnWidth = 200, IsEnabled = true, Sequence = 4,
                });
                Tile.GridColumnSettings.Add(new NorrorelDashboardTileGridColumnSetting
                {
                    BindingPath = "Customer.DescriptionText", ColumnName = "Field_Customer", ColumnWidth = 200, IsEnabled = false, Sequence = 5,
                });
                Tile.GridColumnSettings.Add(new NorrorelDashboardTileGridColumnSetting
                {
                    BindingPath = "AnimalType.DescriptionText", ColumnName = "Field_AnimalType", ColumnWidth = 200, IsEnabled = false, Sequence = 6,
                });

                if (appSettings.UseRecipeStatuses)
                {
                    Tile.GridColumnSettings.Add(new NorrorelDashboardTileGridColumnSetting
                    {
                        BindingPath = "Status.DescriptionOrNoDescription", ColumnName = "Field_Status", ColumnWidth = 100, IsEnabled = false, Sequence = 7,
                    });
                }
            }

            // The grid context is built first and then handed to the move buttons. The buttons
            // capture this exact instance.
            QueryListColumnOrderGridContext = BuildCompositionColumnOrderGridContext();
            CreateColumnOrderButtons(QueryListColumnOrderGridContext);

            // Set before delegating, because the form fields themselves are the same as those of a
            // query number tile.
            IsTileQueryList = true;
            // The returned form comes from CreateFormForQueryResult. The column grid is exposed
            // separately through QueryListColumnOrderGridContext.
            return CreateFormForQueryResult();
        }

        private bool ValidateQueryList()
        {
            if (Tile.Id == 0)
            {
                FormContext.FormFields.First(x => x.TranslateToken == BestmixDomainType.QueryDefinition.TranslateToken)
                    .SetFailureReason(NorrorelTranslateToken.RequiredValue);
                return false;
            }

            var processor = new BestmixDashboardTileProcessor(ClientContext, ApiClient);
            // The query definition is checked exactly as for a query number tile, before the
            // column check.
            if (!processor.HasPermissionOnQueryDefinition(Tile.Id))
            {
                SetError(BestmixToken.ErrMsg_DashboardEditTileTaskNoPermissionOnActions.TokenTranslatedValue);
                return false;
            }

            // At least one column must be shown. All returns true for an empty collection, so a
            // tile with no columns fails here as well.
            if (Tile.GridColumnSettings.All(x => !x.IsEnabled))
            {
                SetError(BestmixToken.ErrMsg_DashboardEditTileQueryListSelectOneColumn.TokenTranslatedValue);
                return false;
            }

            return true;
        }

        // --- Query list column ordering --------------------------------------

        public NorrorelObservableCollection<NorrorelDashboardTileGridColumnSetting> TileGridColumnSettings => Tile.GridColumnSettings;

        /// <summary>
        /// Only CreateColumnOrderButtons assigns this, once per query list form build.
        /// </summary>
        public NorrorelMenuItemCollection ColumnOrderButtons
        {
            get => _columnOrderButtons;
            private set
            {
                if (Equals(_columnOrderButtons, value)) return;
                _columnOrderButtons = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ColumnOrderButtons)));
            }
        }

        /// <summary>
        /// Set to true when a query list form is built. It is reset to false only when a new tile's
        /// type changes.
        /// </summary>
        public bool IsTileQueryList
        {
            get => _isTileQueryList;
            set
            {
                if (_isTileQueryList == value) return;
                _isTileQueryList = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsTileQueryList)));
            }
        }

        /// <summary>
        /// Replaced on each query list form build, which raises a change so a bound grid picks up
        /// the new context.
        /// </summary>
        public NorrorelGridContext<NorrorelDashboardTileGridColumnSetting> QueryListColumnOrderGridContext
        {
            get => _queryListColumnOrderGridContext;
            set
            {
                if (Equals(_queryListColumnOrderGridContext, value)) return;
                _queryListColumnOrderGridContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(QueryListColumnOrderGridContext)));
            }
        }

        /// <summary>
        /// Used after a button move. It renumbers Sequence to match the new order, then builds a
        /// sequencer from the collection and attaches it to the grid.
        /// </summary>
        private void ApplyNewColumnOrderSequencers(NorrorelGridContext<NorrorelDashboardTileGridColumnSetting> gridContext)
        {
            TileGridColumnSettings.ResequenceAllByOrder();
            _contextSequencer = TileGridColumnSettings.CreateSequencer();
            ApplyNewColumnOrderSequencerToContext(gridContext, _contextSequencer);
        }

        /// <summary>
        /// Sets the force flag, then assigns the sequencer on whatever grid context is passed in.
        /// </summary>
        private static void ApplyNewColumnOrderSequencerToContext(INorrorelGridContext<NorrorelDashboardTileGridColumnSetting> context, INorrorelSequencer sequencer)
        {
            context.ForceSequencerOnSortingCleared = true;
            context.Sequencer = sequencer;
        }

        /// <summary>
        /// With relocation handled by the grid control, the row has already moved. Only the
        /// sequence numbers are renumbered here, and no sequencer is reattached.
        /// </summary>
        private Task ColumnOrderAfterDropped(IList<object> items, NorrorelDashboardTileGridColumnSetting row, DragDropTargetMode mode, INorrorelGridContext ctx)
        {
            ctx.ForceSequencerOnSortingCleared = true;
            TileGridColumnSettings.ResequenceAllByOrder();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Drops the grid's sequencer while a drag is in progress. It stays null after the drop
        /// until a button move attaches a new one.
        /// </summary>
        private Task ColumnOrderStartDrag(INorrorelGridContext<NorrorelDashboardTileGridColumnSetting> context)
        {
            context.Sequencer = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Accepts every drop, whatever the source or target mode.
        /// </summary>
        private Task<bool> ColumnOrderDropping(IList<object> objects, NorrorelDashboardTileGridColumnSetting row, DragDropTargetMode mode, object sourceDataContext, bool isSelfOriginated)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Both buttons are always enabled, and their commands act on the grid context given here.
        /// </summary>
        private void CreateColumnOrderButtons(NorrorelGridContext<NorrorelDashboardTileGridColumnSetting> ctx)
        {
            var menuItems = new NorrorelMenuItemCollection();
            var btnUp = new NorrorelMenuButton(BestmixToken.Button_MoveUp, BestmixImage.Up,
                CommandBuilder.Create(() => ColumnOrderMoveUp(ctx)),
                () => true);
            var btnDown = new NorrorelMenuButton(BestmixToken.Button_MoveDown, BestmixImage.Down,
                CommandBuilder.Create(() => ColumnOrderMoveDown(ctx)),
                () => true);
            menuItems.Add(btnUp, btnDown);

            ColumnOrderButtons = menuItems;
        }

        private void ColumnOrderMoveUp(NorrorelGridContext<NorrorelDashboardTileGridColumnSetting> ctx)
        {
            // The helper reorders the column settings collection through the grid context. The
            // sequences and the sequencer are then renewed to match.
            MoveItemsHelper.MoveItemsUp(ctx, TileGridColumnSettings);
            ApplyNewColumnOrderSequencers(ctx);
        }

        private void ColumnOrderMoveDown(NorrorelGridContext<NorrorelDashboardTileGridColumnSetting> ctx)
        {
            // Mirrors the move up: reorder the collection, then renumber and reattach the
            // sequencer.
            MoveItemsHelper.MoveItemsDown(ctx, TileGridColumnSettings);
            ApplyNewColumnOrderSequencers(ctx);
        }

        private NorrorelGridContext<NorrorelDashboardTileGridColumnSetting> BuildCompositionColumnOrderGridContext()
        {
            // Three columns: name label, show checkbox and width. None can be sorted or moved, so
            // rows change order only by drag or by the buttons.
            var ctx = new NorrorelGridContext<NorrorelDashboardTileGridColumnSetting>();

            ctx.AddFieldLabel(BestmixToken.Field_Column, x => x.DisplayValue)
                .WithIsSortable(false)
                .WithAllowMoving(false);

            // The change callback sets every column's IsEnabled to the given value. It is not
            // limited to the row that was clicked.
            ctx.AddFieldCheckBox(NorrorelTranslateToken.Field_Show, x => x.IsEnabled, true, null, true, QueryListColumnOrderGridCheckBoxChanged)
                .WithIsSortable(false)
                .WithAllowMoving(false);

            ctx.AddFieldNumericInt(BestmixToken.Field_WidthInPixels, x => x.ColumnWidth)
                .WithIsSortable(false)
                .WithAllowMoving(false);

            ctx.DragDropMode = NorrorelGridDragDropMode.ManualReorder;
            ctx.DragDropRelocationHandledByGridControl = true;
            ctx.ImmediateUpdateRowPosition = true;
            // Reads the property at drag start, so the drag acts on the grid context currently
            // assigned rather than on a captured one.
            ctx.ItemsStartDrag = () => ColumnOrderStartDrag(QueryListColumnOrderGridContext);
            ctx.ItemsDropping = ColumnOrderDropping;
            ctx.ItemsAfterDropped = ColumnOrderAfterDropped;
            // Evaluated whenever the grid asks for items, so it always returns the current clone's
            // collection.
            ctx.DynamicItems = () => TileGridColumnSettings;
            ctx.ShowAutoFilterRow = false;
            ctx.ShowFooter = false;
            ctx.EnableColumnMenu = false;
            ctx.AllowColumnFiltering = false;
            // The grid's layout is stored under its own per-user setting key.
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Dashboard_EditTile_QueryResultColumnOrderGrid);

            return ctx;
        }

        private void QueryListColumnOrderGridCheckBoxChanged(bool show)
        {
            // Setting every column to false here makes ValidateQueryList reject the tile until at
            // least one column is shown again.
            Tile.GridColumnSettings.ForEach(x => x.IsEnabled = show);
        }
    }
}
