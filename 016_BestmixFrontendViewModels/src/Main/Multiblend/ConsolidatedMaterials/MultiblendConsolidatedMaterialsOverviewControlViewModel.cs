/*
 * Shows consolidated material consumption rows in a grid and keeps them in step with a multiblend
 * controller that fills the rows and receives minimum and maximum edits. OnInitialized builds an
 * empty row collection and a grid context, then asks the controller to fill the rows. A solution
 * change refreshes at once while the view is active, and otherwise sets a flag that OnActivated
 * consumes; an entity refresh rebuilds the collection and the grid. Each refresh keeps the
 * selected row by its material, site and constraint type, and edited Min or Max cells are passed
 * on to the controller.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials
{
    public class MultiblendConsolidatedMaterialsOverviewControlViewModel : ViewModelBase, IMultiblendConsolidatedMaterialsConsumptionOverviewControlViewModel
    {
        #region Injections
        /// <summary>
        /// Fixed at construction; decides whether the grid gets a Dimension column.
        /// </summary>
        private readonly bool _isMultiDimension;
        /// <summary>
        /// Decimal places shared by the consumption, minimum and maximum columns.
        /// </summary>
        private readonly int _consumptionDecimals;
        /// <summary>
        /// Key under which the grid's layout user setting is fetched or created when the grid
        /// context is built.
        /// </summary>
        private readonly NorrorelUserSettingKey _consolidatedMaterialsOverviewGridSettingKey;
        #endregion

        #region Bools
        /// <summary>
        /// True only while OnInitialized runs, so the guard in RefreshOverviewConsolidatedMaterials
        /// lets the first load through even if IsInitialized is not yet true.
        /// </summary>
        private bool _isInitializing;
        /// <summary>
        /// Pending-refresh flag, set by RefreshOnNextActivate and cleared by OnActivated once the
        /// refresh has finished.
        /// </summary>
        private bool _refreshConsolidatedMaterialsOverview;
        #endregion

        #region Viewmodels
        private IMultiblendConsolidatedMaterialsController consolidatedMaterialsController;
        #endregion

        #region Datarows
        private RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection consolidatedMaterialConsumptionOverviewRows;
        #endregion

        #region DataGrids
        private NorrorelGridContext<RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow> consolidatedMaterialsOverviewContext;
        #endregion

        #region Constructor
        public MultiblendConsolidatedMaterialsOverviewControlViewModel(IMultiblendConsolidatedMaterialsController consolidatedMaterialsController, NorrorelUserSettingKey consolidatedMaterialsOverviewGridSettingKey, bool isMultiDimension)
        {
            _isMultiDimension = isMultiDimension;
            _consolidatedMaterialsOverviewGridSettingKey = consolidatedMaterialsOverviewGridSettingKey;
            // A missing setting makes the null-conditional chain yield null, so the decimals fall
            // back to 4; a stored value is JSON text parsed as an int.
            _consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 4;

            // Assigned through the property so that PropertyChanged is raised for bindings.
            ConsolidatedMaterialsController = consolidatedMaterialsController;
        }
        #endregion



        #region Control properties
        public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_Overview;

        #endregion

        #region Viewmodel properties
        public IMultiblendConsolidatedMaterialsController ConsolidatedMaterialsController
        {
            get { return consolidatedMaterialsController; }
            private set
            {
                // The Equals guard keeps a reassignment of the same controller from raising a
                // change notification; the two setters below work the same way.
                if (Equals(consolidatedMaterialsController, value)) return;
                consolidatedMaterialsController = value;
                OnPropertyChanged(nameof(ConsolidatedMaterialsController));
            }
        }
        #endregion

        #region Data properties
        public RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection ConsolidatedMaterialConsumptionOverviewRows
        {
            get { return consolidatedMaterialConsumptionOverviewRows; }
            set
            {
                if (Equals(consolidatedMaterialConsumptionOverviewRows, value)) return;
                consolidatedMaterialConsumptionOverviewRows = value;
                OnPropertyChanged(nameof(ConsolidatedMaterialConsumptionOverviewRows));
            }
        }
        #endregion

        #region DataGrids
        public NorrorelGridContext<RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow> ConsolidatedMaterialsOverviewContext
        {
            get { return consolidatedMaterialsOverviewContext; }
            set
            {
                if (Equals(consolidatedMaterialsOverviewContext, value)) return;
                consolidatedMaterialsOverviewContext = value;
                OnPropertyChanged(nameof(ConsolidatedMaterialsOverviewContext));
            }
        }
        #endregion

        #region Event emitters
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The flag must be set before the load and reset after it; without it the refresh
            // guard could skip the first load.
            _isInitializing = true;

            await InitializeOverviewConsolidatedMaterials();

            _isInitializing = false;
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();

            // The flag is cleared only after the refresh completes, so a refresh that throws
            // leaves it set and the next activation tries again.
            if (_refreshConsolidatedMaterialsOverview)
            {
                await RefreshOverviewConsolidatedMaterials();
                _refreshConsolidatedMaterialsOverview = false;
            }
        }

        /// <summary>
        /// Unlike a solution change, this rebuilds the collection and the grid context, so the old
        /// selection is dropped and the first row gets selected.
        /// </summary>
        public async Task OnAfterEntityRefresh()
        {
            if (IsInitialized)
            {
                await InitializeOverviewConsolidatedMaterials();
            }
        }

        public async Task OnAfterSolutionChanged()
        {
            if (IsInitialized)
            {
                await RefreshInstantlyOrDelayed();
            }
        }
        #endregion

        #region Data initializing & refreshing
        private async Task RefreshInstantlyOrDelayed()
        {
            // Refreshes only while the view is visible; otherwise the work is deferred until the
            // next activation.
            if (IsInitialized && IsActive)
            {
                //Je bent nu aan het kijken, het heeft zin om te refreshen
                await RefreshOverviewConsolidatedMaterials();
            }
            else
            {
                //De controller heeft nog geen mening, als je gaat activaten mag er gerefreshed worden
                RefreshOnNextActivate();
            }
        }

        private async Task InitializeOverviewConsolidatedMaterials()
        {
            // A new collection and a new context replace the old ones; the grid's DynamicItems
            // reads the property on each call, so it always sees the current collection.
            ConsolidatedMaterialConsumptionOverviewRows = new RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection();

            ConsolidatedMaterialsOverviewContext = CreateConsolidatedMaterialsOverviewContext();

            await RefreshOverviewConsolidatedMaterials();
        }


        public void RefreshOnNextActivate()
        {
            // Before initialization the flag is not set, because initialization loads the rows
            // anyway.
            if (IsInitialized)
            {
                _refreshConsolidatedMaterialsOverview = true;
            }
        }

        private async Task RefreshOverviewConsolidatedMaterials()
        {
            // Skips the refresh before initialization has started, since the grid context does not
            // exist yet.
            if (!_isInitializing && !IsInitialized) return;

            RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow selectedRow = null;
            // The selection is remembered and cleared while the controller updates the rows, then
            // restored afterwards.
            if (ConsolidatedMaterialsOverviewContext.SelectedItem != null)
            {
                selectedRow = ConsolidatedMaterialsOverviewContext.SelectedItem;
                ConsolidatedMaterialsOverviewContext.SelectedItem = null;
            }

            // The busy indicator is disposed even if the controller call throws, but then the
            // selection below is not restored.
            using (new BusyIndicator(this, ConsolidatedMaterialsOverviewContext))
            {
                await ConsolidatedMaterialsController.UpdateConsolidatedMaterialConsumptionOverviewRows(ConsolidatedMaterialConsumptionOverviewRows);
            }

            // For example, a selected row with material 12, site 3 and constraint type Minimum is
            // looked up again by those three keys in the updated collection; with no earlier
            // selection the first row is chosen, or null when the collection is empty.
            ConsolidatedMaterialsOverviewContext.SelectedItem = selectedRow != null ? ConsolidatedMaterialConsumptionOverviewRows.Find(selectedRow.MaterialTypedId, selectedRow.SiteId, selectedRow.ConstraintType) : ConsolidatedMaterialConsumptionOverviewRows.FirstOrDefault();
        }
        #endregion

        #region Datagrid creation
        private NorrorelGridContext<RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow> CreateConsolidatedMaterialsOverviewContext()
        {
            // Settings are read each time the grid is built, so a change to UseStatuses shows up
            // only after the next rebuild.
            var applicationSettings = new ApplicationSettings(ClientContext);
            var result = new NorrorelGridContext<RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow>();

            result.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            result.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            result.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            result.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);

            if (applicationSettings.UseStatuses)
            {
                result.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatusDescription);
            }

            // The same three fields go with every decorator below, because each cell's decoration
            // is computed from consumption, minimum and maximum together.
            var decoratorFieldsToCheck = new Expression<Func<RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow, object>>[] { x => x.VisualConsumption, x => x.VisualMinimum, x => x.VisualMaximum };
            result.AddFieldLabel(BestmixToken.Field_SiteFilter, x => x.Site);

            if (_isMultiDimension)
            {
                result.AddFieldLabel(BestmixToken.Field_DimensionFilter, x => x.Dimension);
            }

            result.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintTypeText);
            // Consumption is read-only; its decorator is keyed by the VisualAmountOnType name
            // instead of its own property name.
            result.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, numberOfDecimals: _consumptionDecimals)
                  .WithDecorator<RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow>(x => ConsolidatedMaterialOverviewRestrictionsDecorator(x, nameof(IMaterialsDetailPerRecipeRow<>.VisualAmountOnType)), decoratorFieldsToCheck);
            // Min and Max are editable, and the edit handler passes the edited property's name so
            // the controller knows which bound changed.
            result.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, isEditable: true, numberOfDecimals: _consumptionDecimals, onGridCellUserEdited: arg => SetConsolidatedMaterialConstraintValue(nameof(RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow.VisualMinimum), arg))
                  .WithDecorator<RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow>(x => ConsolidatedMaterialOverviewRestrictionsDecorator(x, nameof(RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow.VisualMinimum)), decoratorFieldsToCheck);
            result.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, isEditable: true, numberOfDecimals: _consumptionDecimals, onGridCellUserEdited: arg => SetConsolidatedMaterialConstraintValue(nameof(RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow.VisualMaximum), arg))
                  .WithDecorator<RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow>(x => ConsolidatedMaterialOverviewRestrictionsDecorator(x, nameof(RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow.VisualMaximum)), decoratorFieldsToCheck);

            // Single selection matches the refresh logic, which saves and restores just one
            // selected row.
            result.IsMultiSelect = false;

            result.DynamicItems = () => ConsolidatedMaterialConsumptionOverviewRows;
            result.EnableCustomRowColoring = true;
            // The grid layout persists per setting key, so different keys passed to the
            // constructor keep separate layouts.
            result.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_consolidatedMaterialsOverviewGridSettingKey);
            result.ShowAutoFilterRow = true;

            return result;
        }

        /// <summary>
        /// Static and stateless: the decoration depends only on the row's minimum, maximum and
        /// consumption and on the field being drawn.
        /// </summary>
        private static NorrorelGridCellDecoration ConsolidatedMaterialOverviewRestrictionsDecorator(RowCellValue arg, string fieldName)
        {
            var currentRow = (RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow)arg.CurrentRow;
            var minimum = currentRow.VisualMinimum;
            var maximum = currentRow.VisualMaximum;
            var consumption = currentRow.VisualConsumption;

            return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, minimum, maximum, null, null, consumption, currentRow, null, null, null, null, null, null, null, true, null, null, null, null, false, null, false, null, false, true));
        }

        private async Task SetConsolidatedMaterialConstraintValue(string fieldName, RowCellValue arg)
        {
            // Conditional formatting is switched off while the controller processes the edit and
            // switched back on when the using block ends, even on failure.
            using (new ConditionalFormattingDisabler(ConsolidatedMaterialsOverviewContext))
            {
                // Cells whose row is not an overview row are ignored.
                if (arg.CurrentRow is RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow consolidatedRow)
                {
                    // A null DimensionId is sent as the type's default value.
                    var arga = new RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValueArg(consolidatedRow.MaterialTypedId, false, consolidatedRow.SiteId, consolidatedRow.DimensionId ?? default, fieldName, arg.CellValue);
                    await ConsolidatedMaterialsController.OnConsolidatedMaterialConstraintValueEdited(arga);
                }
            }
        }

        #endregion

        /// <summary>
        /// Called after a constraint edit; the refresh is deferred to the next activation and
        /// happens only if the view model is already initialized.
        /// </summary>
        public void OnConsolidatedMaterialConstraintValueEdited()
        {
            RefreshOnNextActivate();
        }
    }
}
