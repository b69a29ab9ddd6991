/*
 * Backs a grid of multiblend material overview rows, and lets the user edit the Use, Min and Max
 * cells. The grid's columns depend on application settings and the constructor flags, and its rows
 * come from the controller. Each reload keeps the selected row when a row with the same key still
 * exists. Refresh requests run at once when the view model is initialized and active; otherwise
 * they are stored in a flag that OnActivated consumes. Cell edits are sent back to the controller
 * through a different argument type and callback for each global constraint type.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Builders;
using System.Collections.Generic;
using Norrorel.Framework.Frontend.Interfaces.Other;
using System;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials
{
    public class MultiblendMaterialsOverviewControlViewModel : ViewModelBase, IMultiblendMaterialsOverviewControlViewModel
    {
        #region Privates
        /// <summary>
        /// Decimal places used by the Consumption, Purchased, Min and Max columns. It is read once
        /// in the constructor, so a later change to the user setting only takes effect in a new
        /// instance.
        /// </summary>
        private readonly int _consumptionDecimals;

        private readonly IMultiblendMaterialsController _controller;

        /// <summary>
        /// Key under which the grid's layout user settings are fetched or created when the grid
        /// context is built.
        /// </summary>
        private readonly NorrorelUserSettingKey _materialsGridSettingKey;

        /// <summary>
        /// When true, the grid gets a Type column showing each row's constraint type text.
        /// </summary>
        private readonly bool _hasMultipleGlobalConstraintTypes;

        /// <summary>
        /// When true, the grid adds Dimension and Purchased columns, and
        /// MaterialOverviewRestrictionsDecorator decorates cells by constraint type.
        /// </summary>
        private readonly bool _isMultiDimension;

        /// <summary>
        /// True only while OnInitialized awaits InitializeMaterials, so the guard in
        /// RefreshMaterials lets the first load through even if IsInitialized is not yet set.
        /// </summary>
        private bool _isInitializing;

        /// <summary>
        /// Deferred-refresh flag. RefreshOnNextActivate sets it, and OnActivated clears it after a
        /// completed reload.
        /// </summary>
        private bool _refreshMaterials;
        #endregion

        #region Privates ViewModels

        private NorrorelMenuItemCollection _materialsButtons;

        private NorrorelMenuButton _actionsButton;

        /// <summary>
        /// Grid context that InitializeMaterials rebuilds. It reads its rows through a DynamicItems
        /// delegate that returns the current Materials.
        /// </summary>
        private NorrorelGridContext<RecipeMultiblendMaterialOverviewRow> _materialsContext;

        /// <summary>
        /// Current row collection; each refresh replaces the whole collection instead of updating
        /// rows in place.
        /// </summary>
        private RecipeMultiblendMaterialOverviewRowCollection _materials;
        #endregion

        #region Constructors
        public MultiblendMaterialsOverviewControlViewModel(IMultiblendMaterialsController materialsController, NorrorelUserSettingKey materialsGridSettingKey, bool hasMultipleGlobalConstraintTypes, bool isMultiDimension)
        {
            _controller = materialsController;
            _materialsGridSettingKey = materialsGridSettingKey;
            _hasMultipleGlobalConstraintTypes = hasMultipleGlobalConstraintTypes;
            _isMultiDimension = isMultiDimension;

            // The setting is stored as JSON; a missing key gives 4 decimals, and a stored "2"
            // gives 2.
            var consumptionDecimalsJson = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
            _consumptionDecimals = consumptionDecimalsJson is null ? 4 : consumptionDecimalsJson.FromJson<int>();
        }
        #endregion

        #region ViewModel Data

        public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_Overview;

        public NorrorelMenuItemCollection MaterialsButtons
        {
            get => _materialsButtons;
            set
            {
                // Assigning the same instance again raises no PropertyChanged.
                if (Equals(_materialsButtons, value)) { return; }
                _materialsButtons = value;
                OnPropertyChanged();
            }
        }

        protected NorrorelMenuButton ActionsButton
        {
            get => _actionsButton;
            set
            {
                if (Equals(_actionsButton, value)) { return; }
                _actionsButton = value;
                OnPropertyChanged();
            }
        }

        public NorrorelGridContext<RecipeMultiblendMaterialOverviewRow> MaterialsContext
        {
            get => _materialsContext;
            set
            {
                if (Equals(_materialsContext, value)) { return; }
                _materialsContext = value;
                OnPropertyChanged();
            }
        }

        public RecipeMultiblendMaterialOverviewRowCollection Materials
        {
            get => _materials;
            set
            {
                if (Equals(_materials, value)) { return; }
                _materials = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Overrides
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The flag is reset after the await, so it covers the whole first build and load; if
            // InitializeMaterials throws, it stays true.
            _isInitializing = true;
            await InitializeMaterials();
            _isInitializing = false;
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();

            // A refresh requested while inactive runs here. The flag is cleared only after
            // RefreshMaterials returns, so a failed reload is tried again on the next activation.
            if (_refreshMaterials)
            {
                await RefreshMaterials();
                _refreshMaterials = false;
            }
        }
        #endregion

        #region Refreshes
        /// <summary>
        /// Rebuilds the grid context as well as the rows, so columns that depend on application
        /// settings are re-evaluated. Before initialization it does nothing, because OnInitialized
        /// does the first build.
        /// </summary>
        public async Task OnAfterEntityRefresh()
        {
            if (IsInitialized)
            {
                await InitializeMaterials();
            }
        }

        /// <summary>
        /// The context must exist before RefreshMaterials runs, because that method reads and
        /// writes MaterialsContext.SelectedItem.
        /// </summary>
        private async Task InitializeMaterials()
        {
            MaterialsContext = CreateMaterialsContext();
            await RefreshMaterials();
        }

        private async Task RefreshMaterials()
        {
            // Skips loading until the first initialization has started, either during
            // OnInitialized or after it.
            if (!_isInitializing && !IsInitialized)
            {
                return;
            }

            // The selected row is remembered and then cleared, so the grid holds no selection
            // while Materials is replaced by a new collection.
            RecipeMultiblendMaterialOverviewRow selectedItem = null;
            if (MaterialsContext.SelectedItem is not null)
            {
                selectedItem = MaterialsContext.SelectedItem;
                MaterialsContext.SelectedItem = null;
            }

            // The busy indicator is disposed when the using block ends, even if
            // CreateMaterialOverviewRows throws.
            using (new BusyIndicator(this, MaterialsContext))
            {
                Materials = await _controller.CreateMaterialOverviewRows();
            }

            // The new rows are separate instances, so the old selection is found again by its
            // MaterialTypedId, SiteId and ConstraintType key. With no earlier selection, the first
            // row is selected, or null if Materials is empty.
            MaterialsContext.SelectedItem = selectedItem is not null
                ? Materials.Find(selectedItem.MaterialTypedId, selectedItem.SiteId, selectedItem.ConstraintType)
                : Materials.FirstOrDefault();
        }

        /// <summary>
        /// An edited global constraint value never reloads at once; it only marks the grid for a
        /// reload on the next activation.
        /// </summary>
        public void OnGlobalMaterialConstraintValueChanged()
        {
            RefreshOnNextActivate();
        }

        public async Task OnAfterSolutionChanged()
        {
            await RefreshInstantlyOrDelayed();
        }

        /// <summary>
        /// Before initialization nothing is recorded, because the initial load in OnInitialized
        /// fetches current data anyway.
        /// </summary>
        public void RefreshOnNextActivate()
        {
            if (IsInitialized)
            {
                _refreshMaterials = true;
            }
        }

        /// <summary>
        /// Reloads at once when the view is initialized and active; otherwise it defers the reload
        /// through RefreshOnNextActivate.
        /// </summary>
        protected async Task RefreshInstantlyOrDelayed()
        {
            if (IsInitialized && IsActive)
            {
                await RefreshMaterials(); ;
            }
            else
            {
                RefreshOnNextActivate();
            }
        }
        #endregion

        #region Materials
        /// <summary>
        /// Builds the column set. The Use checkbox and the Min and Max numerics get true and an
        /// edit callback that forwards the field name to SetGlobalMaterialConstraintValue. Code,
        /// Version, Consumption and Purchased get false and no callback. Use is also read-only per
        /// row whenever the row's IsReadOnly is set.
        /// </summary>
        private NorrorelGridContext<RecipeMultiblendMaterialOverviewRow> CreateMaterialsContext()
        {
            var appSettings = new ApplicationSettings(ClientContext);

            var materialsCtx = new NorrorelGridContext<RecipeMultiblendMaterialOverviewRow>();
            materialsCtx
                .AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use, true, arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialOverviewRow.Use), arg))
                .WithDynamicIsReadonly<RecipeMultiblendMaterialOverviewRow>(x => x.IsReadOnly);

            materialsCtx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            materialsCtx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            materialsCtx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

            materialsCtx.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
            materialsCtx.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);

            materialsCtx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion, false);

            // The Status column appears when either status setting is enabled.
            if (appSettings.UseRecipeStatuses || appSettings.UseStatuses)
            {
                materialsCtx.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatusDescription);
            }

            // The same four value expressions are passed to every WithDecorator call, together
            // with that column's decorator function.
            var columnsWithRestrictions = new Expression<Func<RecipeMultiblendMaterialOverviewRow, object>>[]
            {
                x => x.VisualConsumption,
                x => x.VisualPurchased,
                x => x.VisualMinimum,
                x => x.VisualMaximum
            };

            #region Filter columns
            materialsCtx.AddFieldLabel(BestmixToken.Field_SiteFilter, x => x.Site);
            if (_isMultiDimension)
            {
                materialsCtx.AddFieldLabel(BestmixToken.Field_DimensionFilter, x => x.Dimension);
            }

            if (_hasMultipleGlobalConstraintTypes)
            {
                materialsCtx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintTypeText);
            }

            // Consumption, Purchased, Min and Max all share MaterialOverviewRestrictionsDecorator;
            // only the field name passed in differs.
            materialsCtx.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, false, _consumptionDecimals)
                .WithDecorator(x => MaterialOverviewRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialOverviewRow.VisualConsumption), _isMultiDimension), columnsWithRestrictions);

            if (_isMultiDimension)
            {
                materialsCtx.AddFieldNumeric(BestmixToken.Field_Purchased, x => x.VisualPurchased, false, _consumptionDecimals)
                    .WithDecorator(x => MaterialOverviewRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialOverviewRow.VisualPurchased), _isMultiDimension), columnsWithRestrictions);
            }

            materialsCtx.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, true, _consumptionDecimals, arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialOverviewRow.VisualMinimum), arg))
                .WithDecorator(x => MaterialOverviewRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialOverviewRow.VisualMinimum), _isMultiDimension), columnsWithRestrictions);

            materialsCtx.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, true, _consumptionDecimals, arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialOverviewRow.VisualMaximum), arg))
                .WithDecorator(x => MaterialOverviewRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialOverviewRow.VisualMaximum), _isMultiDimension), columnsWithRestrictions);
            #endregion

            materialsCtx.IsMultiSelect = false;
            // A delegate rather than a fixed list, so the grid always sees whichever collection
            // RefreshMaterials assigned last.
            materialsCtx.DynamicItems = () => Materials;

            materialsCtx.EnableCustomRowColoring = true;
            // The grid's layout settings are stored per key, which the caller supplies through the
            // constructor.
            materialsCtx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_materialsGridSettingKey);

            materialsCtx.ShowAutoFilterRow = true;
            return materialsCtx;
        }

        /// <summary>
        /// Chooses the amount that the min and max restrictions are checked against. In the
        /// single-dimension case, the amount is always VisualConsumption. In the multi-dimension
        /// case, Market rows use VisualPurchased and leave the Consumption cell undecorated; all
        /// other rows use VisualConsumption and leave the Purchased cell undecorated. Min and Max
        /// cells keep their own field name. The amount column's field name is renamed to
        /// VisualAmountOnType before RestrictionsDecorator is called.
        /// </summary>
        private static NorrorelGridCellDecoration MaterialOverviewRestrictionsDecorator(RowCellValue arg, string fieldName, bool isMultiDimension)
        {
            NorrorelGridCellDecoration retval;
            var currentRow = (RecipeMultiblendMaterialOverviewRow)arg.CurrentRow;

            var rowRestrictionMinValue = currentRow.VisualMinimum;
            var rowRestrictionMaxValue = currentRow.VisualMaximum;

            if (!isMultiDimension)
            {
                var rowRestrictionAmountValue = currentRow.VisualConsumption;

                if (fieldName == nameof(RecipeMultiblendMaterialOverviewRow.VisualConsumption))
                {
                    // Example: a single-dimension Consumption cell is passed as
                    // VisualAmountOnType, with amount VisualConsumption and the row's
                    // VisualMinimum and VisualMaximum as bounds.
                    fieldName = nameof(IMaterialsDetailPerRecipeRow<>.VisualAmountOnType);
                }

                retval = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, rowRestrictionMinValue, rowRestrictionMaxValue, null, null, rowRestrictionAmountValue, currentRow));
            }
            else if (currentRow.ConstraintTypeName == MultiblendGlobalConstraintType.Market.Name)
            {
                if (fieldName == nameof(RecipeMultiblendMaterialOverviewRow.VisualConsumption))
                {
                    // For Market rows, consumption is not checked against the restrictions, so an
                    // empty decoration is returned.
                    retval = new NorrorelGridCellDecoration();
                }
                else
                {
                    var rowRestrictionAmountValue = currentRow.VisualPurchased;

                    if (fieldName == nameof(RecipeMultiblendMaterialOverviewRow.VisualPurchased))
                    {
                        fieldName = nameof(IMaterialsDetailPerRecipeRow<>.VisualAmountOnType);
                    }

                    retval = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, rowRestrictionMinValue, rowRestrictionMaxValue, null, null, rowRestrictionAmountValue, currentRow));
                }
            }
            else
            {
                if (fieldName == nameof(RecipeMultiblendMaterialOverviewRow.VisualPurchased))
                {
                    // For non-Market rows, the purchased amount is not checked against the
                    // restrictions, so an empty decoration is returned.
                    retval = new NorrorelGridCellDecoration();
                }
                else
                {
                    var rowRestrictionAmountValue = currentRow.VisualConsumption;
                    if (fieldName == nameof(RecipeMultiblendMaterialOverviewRow.VisualConsumption))
                    {
                        fieldName = nameof(IMaterialsDetailPerRecipeRow<>.VisualAmountOnType);
                    }

                    retval = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, rowRestrictionMinValue, rowRestrictionMaxValue, null, null, rowRestrictionAmountValue, currentRow));
                }
            }

            return retval;
        }
        #endregion

        #region Material Updates
        /// <summary>
        /// Sends an edited Use, Min or Max cell to the controller, choosing the argument type and
        /// callback from the row's constraint type name. Rows that are not
        /// RecipeMultiblendMaterialOverviewRow are ignored. A null DimensionId is passed as its
        /// type's default value. Conditional formatting stays off until the controller call has
        /// finished or thrown.
        /// </summary>
        private async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
        {
            using (new ConditionalFormattingDisabler(MaterialsContext))
            {
                if (arg.CurrentRow is RecipeMultiblendMaterialOverviewRow currentRow)
                {
                    if (currentRow.ConstraintType.Name == MultiblendGlobalConstraintType.Consumption.Name)
                    {
                        var argCallback = new RecipeMultiblendSetGlobalMaterialConsumptionConstraintValueArg(currentRow.MaterialTypedId, false, currentRow.SiteId, currentRow.DimensionId.GetValueOrDefault(), fieldName, arg.CellValue);

                        await _controller.OnGlobalMaterialConsumptionConstraintValueEdited(argCallback, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.Overview);
                    }
                    else if (currentRow.ConstraintType.Name == MultiblendGlobalConstraintType.Market.Name)
                    {
                        var argCallback = new RecipeMultiblendSetGlobalMaterialMarketConstraintValueArg(currentRow.MaterialTypedId, false, currentRow.SiteId, currentRow.DimensionId.GetValueOrDefault(), fieldName, arg.CellValue);

                        await _controller.OnGlobalMaterialMarketConstraintValueEdited(argCallback, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.Overview);
                    }
                    else if (currentRow.ConstraintType.Name == MultiblendGlobalConstraintType.Stock.Name)
                    {
                        var argCallback = new RecipeMultiblendSetGlobalMaterialStockConstraintValueArg(currentRow.MaterialTypedId, false, currentRow.SiteId, currentRow.DimensionId.GetValueOrDefault(), fieldName, arg.CellValue);

                        await _controller.OnGlobalMaterialStockConstraintValueEdited(argCallback, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.Overview);
                    }
                    else if (currentRow.ConstraintType.Name == MultiblendGlobalConstraintType.ContractStock.Name)
                    {
                        var argCallback = new RecipeMultiblendSetGlobalMaterialContractStockConstraintValueArg(currentRow.MaterialTypedId, false, currentRow.SiteId, currentRow.DimensionId.GetValueOrDefault(), fieldName, arg.CellValue);

                        await _controller.OnGlobalMaterialContractStockConstraintValueEdited(argCallback, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.Overview);
                    }
                    else if (currentRow.ConstraintType.Name == MultiblendGlobalConstraintType.ContractAgreement.Name || currentRow.ConstraintType.Name == MultiblendGlobalConstraintType.ContractOption.Name)
                    {
                        // ContractAgreement and ContractOption share one argument type, so the
                        // constraint type name is passed in that argument.
                        var argCallback = new RecipeMultiblendSetGlobalMaterialContractConstraintValueArg(currentRow.MaterialTypedId, currentRow.SiteId, currentRow.DimensionId.GetValueOrDefault(), currentRow.ConstraintType.Name, fieldName, arg.CellValue);

                        await _controller.OnGlobalMaterialContractConstraintValueEdited(argCallback, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.Overview);
                    }
                    else if (currentRow.ConstraintType.Name == MultiblendGlobalConstraintType.BinAllocation.Name)
                    {
                        // BinAllocation values are sent as whole numbers. A fractional double is
                        // truncated by the int cast, so 2.7 becomes 2 and -2.7 becomes -2, and a
                        // Min or Max row is updated to the truncated value. A whole double such as
                        // 3.0 passes unchanged. A null or non-double cell value, such as the Use
                        // checkbox's, is sent as null.
                        double? value = null;
                        if (arg.CellValue is not null && arg.CellValue is double doubleValue)
                        {
                            if (doubleValue % 1 != 0)
                            {
                                var convertedValue = (int)doubleValue;

                                switch (fieldName)
                                {
                                    case nameof(RecipeMultiblendMaterialOverviewRow.VisualMinimum):
                                        currentRow.VisualMinimum = convertedValue; //Note: Shows dotted value
                                        break;

                                    case nameof(RecipeMultiblendMaterialOverviewRow.VisualMaximum):
                                        currentRow.VisualMaximum = convertedValue; //Note: Shows dotted value
                                        break;
                                }

                                value = convertedValue; //Note: Ensure value being send is absolutely an absolute integer
                            }
                            else
                            {
                                value = doubleValue;
                            }
                        }

                        // Only Min and Max map to a constraint field; any other field name,
                        // including Use, keeps the enum's default value.
                        var constraintField = default(CombConstraintFieldType);
                        switch (fieldName)
                        {
                            case nameof(RecipeMultiblendMaterialOverviewRow.VisualMinimum):
                                constraintField = CombConstraintFieldType.Minimum;
                                break;

                            case nameof(RecipeMultiblendMaterialOverviewRow.VisualMaximum):
                                constraintField = CombConstraintFieldType.Maximum;
                                break;
                        }

                        // Unlike the other branches, this one identifies the row by its Id rather
                        // than MaterialTypedId, uses the MainComb internal constraint type, and
                        // reports BinAllocation as the event source.
                        var argCallback = new RecipeMultiblendSetGlobalInternalMaterialConstraintSummaryArg(currentRow.Id, constraintField, BestmixInternalMaterialConstraintType.MainComb.Name, currentRow.SiteId, currentRow.DimensionId.GetValueOrDefault(), value);

                        await _controller.OnGlobalInternalMaterialConstraintSummaryEdited(argCallback, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.BinAllocation);
                    }
                    else
                    {
                        // Any other constraint type throws; because this happens inside the using
                        // block, conditional formatting is still turned back on.
                        throw new NotImplementedException($"MultiblendGlobalConstraintType {currentRow.ConstraintType.Name}");
                    }
                }
            }
        }
        #endregion
    }
}
