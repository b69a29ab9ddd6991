/*
 * Drives a grid of lot rows for one production order's composition: it builds the columns, a view
 * filter dropdown, and the handlers that pass constraint edits, flag toggles, lot edits and
 * drag-drop moves to the controller. InitializeLotsComposition is the entry point. It stores the
 * main and parent orders, restores the saved view name and swaps in the rows. On its first call
 * only, it builds the grid context, then the shell controls, then the filter. Afterwards the grid
 * reads rows through a lambda over Composition, so later calls only replace data. The selected
 * view name and LotsFilter are combined into the grid's fixed filter, and the view name also
 * decides which empty state is shown.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Procision;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
    public sealed class ProductionOrderCompositionLotsControlViewModel : ViewModelBase
    {
        #region fields

        /// <summary>
        /// Provides the Shell that EditLot uses to read, reload and restore selected rows; it is
        /// also handed to the toggle view control.
        /// </summary>
        private readonly IProductionOrderCompositionControl _compositionControl;
        /// <summary>
        /// The only collaborator that is null-checked. Every constraint edit, flag toggle and lot
        /// move is forwarded here.
        /// </summary>
        private readonly IProductionOrderCompositionController _controller;
        /// <summary>
        /// Built from ClientContext; here only its UnitSystem is used, for the nutrient columns.
        /// </summary>
        private readonly WorkingDataSet _workingDataSet;
        /// <summary>
        /// Key under which the grid's user layout settings are fetched or created.
        /// </summary>
        private readonly NorrorelUserSettingKey _lotCompositionGridSettingKey;
        /// <summary>
        /// Key under which the selected view filter name is persisted between sessions.
        /// </summary>
        private readonly NorrorelUserSettingKey _lotCompositionViewFilterSettingKey;
        /// <summary>
        /// May be null; applied to the grid after its user settings are assigned.
        /// </summary>
        private readonly List<NorrorelGridTemplateSetting>? _lotGridTemplateSettings;
        /// <summary>
        /// Passed to the nutrient helper, which adds the nutrient selection columns.
        /// </summary>
        private readonly ITemplateWithNutrientSelections _template;
        /// <summary>
        /// When true, the grid gets no double-click edit and no context menu.
        /// </summary>
        private readonly bool _usedFromProjects;

        #endregion
        #region constructor

        /// <summary>
        /// Only controller is rejected when null, with ArgumentNullException. Every other argument
        /// is stored as given, and nothing is built until InitializeLotsComposition runs.
        /// </summary>
        public ProductionOrderCompositionLotsControlViewModel(
            IProductionOrderCompositionControl compositionControl,
            IProductionOrderCompositionController controller,
            NorrorelUserSettingKey lotCompositionGridSettingKey,
            NorrorelUserSettingKey lotCompositionViewFilterSettingKey,
            List<NorrorelGridTemplateSetting>? lotGridTemplateSettings,
            ITemplateWithNutrientSelections template,
            bool isViewMode,
            bool usedFromProjects)
        {
            _compositionControl = compositionControl;
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
            _workingDataSet = new(ClientContext);
            _lotCompositionGridSettingKey = lotCompositionGridSettingKey;
            _lotCompositionViewFilterSettingKey = lotCompositionViewFilterSettingKey;
            _lotGridTemplateSettings = lotGridTemplateSettings;
            _template = template;
            _usedFromProjects = usedFromProjects;

            IsViewMode = isViewMode;
            LotHeader = BestmixToken.Navigation_Lots;
            // Decimal places for every constraint and quantity column, read as a JSON integer from
            // user settings. A missing setting yields null and falls back to 4, so a stored 6
            // gives six decimals and no setting gives four.
            CompositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProductionOrder_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
        }

        #endregion
        #region properties

        #region public properties
        #region observable

        /// <summary>
        /// Becomes true after the first InitializeLotsComposition has built the grid and shell
        /// controls; it keeps them from being rebuilt on later calls.
        /// </summary>
        public bool Initialized
        {
            get;
            private set => Set(ref field, value);
        }

        public NorrorelTranslateToken LotHeader
        {
            get;
            set => Set(ref field, value);
        }


        public NorrorelMenuItemCollection? CompositionButtons
        {
            get;
            private set => Set(ref field, value);
        }

        public NorrorelFilterDropdownContext? CompositionFilterDropdownContext
        {
            get;
            private set => Set(ref field, value);
        }

        /// <summary>
        /// Name of the chosen view filter value. The ordinal comparison means a change notification
        /// is raised only when the text actually differs. It drives SetCompositionView and the
        /// empty-state choice.
        /// </summary>
        public string? LotViewName
        {
            get;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Key under which the current view name sits in the dropdown's SelectedFilterValues; it is
        /// assigned when the filter context is created.
        /// </summary>
        public NorrorelEnum? LotViewToken
        {
            get;
            private set => Set(ref field, value);
        }

        public NorrorelFilter<ProductionOrderLotCompositionRow>? MaterialsFilter
        {
            get;
            private set => Set(ref field, value);
        }

        /// <summary>
        /// Extra row filter ANDed with MaterialsFilter. A new value reaches the grid's FixedFilter
        /// only the next time SetCompositionView runs, that is, on first initialization or on a
        /// view filter change.
        /// </summary>
        public NorrorelFilter<ProductionOrderLotCompositionRow>? LotsFilter
        {
            get;
            set => Set(ref field, value);
        }

        public ProductionOrderCompositionToggleViewControlViewModel? ToggleViewControl
        {
            get;
            private set => Set(ref field, value);
        }

        /// <summary>
        /// IsNotArchived is derived from this order, so a real change also raises the notification
        /// for IsNotArchived.
        /// </summary>
        public ProductionOrder? MainProductionOrder
        {
            get;
            private set
            {
                if (Set(ref field, value))
                {
                    OnPropertyChanged(nameof(IsNotArchived));
                }
            }
        }

        public ProductionOrder? ParentProductionOrder
        {
            get;
            private set => Set(ref field, value);
        }

        /// <summary>
        /// False both when no main order is set and when it is archived. It gates EditLot and the
        /// context menu command.
        /// </summary>
        public bool IsNotArchived => MainProductionOrder is { IsArchived: false };

        /// <summary>
        /// Fixed at construction. When true, the constraint and checkbox columns are not editable
        /// and drag-drop is switched off.
        /// </summary>
        public bool IsViewMode
        {
            get;
        }

        /// <summary>
        /// When true, an empty grid shows the Blocked state, prompting a click on an ingredient,
        /// instead of the Empty or NoResults state.
        /// </summary>
        public bool IsIncludeSelected
        {
            get;
            set => Set(ref field, value);
        } = false;

        public ProductionOrderLotCompositionRow? SelectedLotRow
        {
            get;
            set => Set(ref field, value);
        }

        /// <summary>
        /// The grid reads this through its DynamicItems lambda, so assigning a new collection needs
        /// no new grid context.
        /// </summary>
        public ProductionOrderLotCompositionRowCollection? Composition
        {
            get;
            private set => Set(ref field, value);
        }

        public NorrorelGridContext<ProductionOrderLotCompositionRow>? CompositionContext
        {
            get;
            private set => Set(ref field, value);
        }

        public int CompositionDecimals
        {
            get;
            private set => Set(ref field, value);
        }

        #endregion
        #endregion
        #endregion
        #region methods

        /// <summary>
        /// The argument is ignored; the method only reports to the controller that the composition
        /// section has focus.
        /// </summary>
        public void OnGridControlGotFocus(object a)
        {
            _controller.OnCompositionGridSet(EFocusedScreenSection.FormulaComposition);
        }

        #region public methods
        #region composition

        /// <summary>
        /// On the first call, the context is created before SetCompositionView because that method
        /// writes CompositionContext.FixedFilter, and the shell controls need MainProductionOrder
        /// to be non-null. Later calls replace only the orders, the view name and the rows. Columns
        /// that depend on ParentProductionOrder.IsMain therefore keep the layout from the first
        /// call.
        /// </summary>
        public void InitializeLotsComposition(ProductionOrder? mainProductionOrder, ProductionOrder? parentProductionOrder, ProductionOrderLotCompositionRowCollection? composition)
        {
            MainProductionOrder = mainProductionOrder;
            ParentProductionOrder = parentProductionOrder;

            // A missing saved value (null) falls back to the All view.
            var filter = UserSettingsService.Data.GetValueForKey(_lotCompositionViewFilterSettingKey.Name);
            LotViewName = filter ?? BestmixProductionOrderFilterMaterials.All.Name;
            Composition = composition;

            if (Initialized == false)
            {
                CompositionContext = CreateCompositionContext();
                InitializeCompositionShellControls();
                SetCompositionView();
                Initialized = true;
            }
        }

        /// <summary>
        /// Empties the current collection in place, so the grid keeps reading the same instance,
        /// and drops the selection; Initialized is left as it is.
        /// </summary>
        public void Clear()
        {
            Composition?.Clear();
            SelectedLotRow = null;
        }

        #endregion
        #endregion
        #endregion
        #region private methods
        #region composition

        private void InitializeCompositionShellControls()
        {
            CompositionFilterDropdownContext = CreateCompositionFilterContext();

            // The single filter button wraps the dropdown context. FilterEdited is called once
            // here, as OnMaterialViewFilterFieldEdited does after every change.
            var buttonFilterGrid = new NorrorelMenuFilterButton(CompositionFilterDropdownContext, null, true);
            buttonFilterGrid.Filtercontext.FilterEdited();
            CompositionButtons = [buttonFilterGrid];

            // MainProductionOrder must be non-null at this point, and its AllowMultilevel flag is
            // passed to the toggle control.
            ToggleViewControl = new(_compositionControl, MainProductionOrder!.AllowMultilevel);
        }

        /// <summary>
        /// Offers every BestmixProductionOrderFilterMaterials value as OR-combined check fields,
        /// preselects the one matching LotViewName, sets All as the default and routes edits to
        /// OnMaterialViewFilterFieldEdited. The method also assigns LotViewToken as a side effect.
        /// </summary>
        private NorrorelFilterDropdownContext CreateCompositionFilterContext()
        {
            var filterContext = new NorrorelFilterDropdownContext();

            filterContext.AddEnumFilterCheckFieldsOr(BestmixProductionOrderFilterMaterials.GetAll(), BestmixProductionOrderFilterMaterials.GetByName(LotViewName), BestmixToken.UiLabel_LotView, OnMaterialViewFilterFieldEdited);
            filterContext.DefaultFilterValues.Add(BestmixProductionOrderFilterMaterials.All);

            LotViewToken = BestmixToken.UiLabel_LotView;
            // The selection list under LotViewToken starts with exactly the current view name; the
            // edit handler keeps it at one entry.
            filterContext.SelectedFilterValues.Add(LotViewToken, []);
            filterContext.SelectedFilterValues[LotViewToken].Add(LotViewName);

            return filterContext;
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. It stores and persists the new name,
        /// replaces the selection list with that single name, refreshes the filter button and
        /// rebuilds the grid's fixed filter.
        /// </summary>
        private Task OnMaterialViewFilterFieldEdited(FilterArgs arg)
        {
            LotViewName = arg.FilterFieldName;
            UserSettingsService.Data.SetValueForKey(_lotCompositionViewFilterSettingKey.Name, LotViewName, false);

            CompositionFilterDropdownContext!.SelectedFilterValues[LotViewToken!].Clear();
            CompositionFilterDropdownContext.SelectedFilterValues[LotViewToken!].Add(LotViewName);

            // First takes the one filter button that InitializeCompositionShellControls put into
            // CompositionButtons.
            CompositionButtons!.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            SetCompositionView();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Maps the view name to at most one boolean row condition. Available, InComposition and
        /// Rejected each require their flag to be true, while All or any other name adds no
        /// condition, so every row passes. For example, "Rejected" keeps only rows with Rejected ==
        /// true, and the result is then ANDed with LotsFilter.
        /// </summary>
        private void SetCompositionView()
        {
            var materialsFilter = new NorrorelFilter<ProductionOrderLotCompositionRow>();
            
            if (LotViewName == BestmixProductionOrderFilterMaterials.Available.Name)
            {
                materialsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Available, NorrorelFilterOperator.EqualTo, true, NorrorelFilterFieldParenthesisMode.InExcess);
            }
            else if (LotViewName == BestmixProductionOrderFilterMaterials.InComposition.Name)
            {
                materialsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.InComposition, NorrorelFilterOperator.EqualTo, true, NorrorelFilterFieldParenthesisMode.InExcess);
            }
            else if (LotViewName == BestmixProductionOrderFilterMaterials.Rejected.Name)
            {
                materialsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Rejected, NorrorelFilterOperator.EqualTo, true, NorrorelFilterFieldParenthesisMode.InExcess);
            }

            MaterialsFilter = materialsFilter;

            var fixedFilter = new NorrorelFilter<ProductionOrderLotCompositionRow>(NorrorelBooleanOperator.And, MaterialsFilter, LotsFilter);
            // CompositionContext must already exist; this is why initialization creates it before
            // calling this method.
            CompositionContext!.FixedFilter = fixedFilter;

        }

        /// <summary>
        /// Builds the columns in display order. The three batch columns (packagings per batch,
        /// minimum and maximum batch, quantity per batch) are added only when the parent order is
        /// the main one, and this is decided once because the context is created only on first
        /// initialization.
        /// </summary>
        private NorrorelGridContext<ProductionOrderLotCompositionRow> CreateCompositionContext()
        {
            var ctx = new NorrorelGridContext<ProductionOrderLotCompositionRow>()
            {
                ShowAutoFilterRow = false,
            };

            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Code, x => x.Code);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Descr, x => x.DescriptionText);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.ExtDescr, x => x.ExtendedDescriptionText)
                .WithIsVisible(false);

            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.InternalReference, x => x.InternalReference);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Site, x => x.SiteDescription);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.StorageBin, x => x.StorageBin);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.StorageLocation, x => x.StorageLocation);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Packaging, x => x.LotPackaging);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.AveragePackagingSize, x => x.AveragePackagingSizeWithUnit);
            // Packaging counts always use two decimals, independent of CompositionDecimals.
            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.NumberPackagings, x => x.NumberOfPackagings, numberOfDecimals: 2);

            // ParentProductionOrder must be set before the context is built; it is dereferenced
            // without a check.
            if (ParentProductionOrder!.IsMain)
            {
                ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.NumberPackagingsPerBatch, x => x.NumberOfPackagingsPerBatch, numberOfDecimals: 2);
            }

            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Status, x => x.Status);

            // The row properties that the material decorator reads, passed alongside it for the
            // Minimum, Maximum and Percentage columns.
            var restrictionsDecoratorArgs = new Expression<Func<ProductionOrderLotCompositionRow, object?>>[] { x => x.VisualMinimum, x => x.VisualMaximum, x => x.VisualAmountPercentage };

            // Editable unless in view mode, and read-only per row through IsReadonly. The edit
            // callback passes the property name so the controller knows which constraint changed.
            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Minimum, x => x.VisualMinimum, isEditable: !IsViewMode, numberOfDecimals: CompositionDecimals, onGridCellUserEdited: arg => SetProductionOrderLotConstraintValue(nameof(ProductionOrderLotCompositionRow.VisualMinimum), arg))
                .WithDynamicIsReadonly<ProductionOrderLotCompositionRow>(x => x.IsReadonly)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderLotCompositionRow.VisualMinimum)), restrictionsDecoratorArgs);

            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Maximum, x => x.VisualMaximum, isEditable: !IsViewMode, numberOfDecimals: CompositionDecimals, onGridCellUserEdited: arg => SetProductionOrderLotConstraintValue(nameof(ProductionOrderLotCompositionRow.VisualMaximum), arg))
                .WithDynamicIsReadonly<ProductionOrderLotCompositionRow>(x => x.IsReadonly)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderLotCompositionRow.VisualMaximum)), restrictionsDecoratorArgs);

            // Properties read by the quantity-based decorator: minimum and maximum quantity plus
            // the allocated quantity.
            var productionOrderRestrictionsDecoratorArgs = new Expression<Func<ProductionOrderLotCompositionRow, object?>>[] { x => x.VisualMinimumQuantity, x => x.VisualMaximumQuantity, x => x.AllocatedQuantity };

            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MinimumQuantity, x => x.VisualMinimumQuantity, isEditable: !IsViewMode, numberOfDecimals: CompositionDecimals, onGridCellUserEdited: arg => SetProductionOrderLotConstraintValue(nameof(ProductionOrderLotCompositionRow.VisualMinimumQuantity), arg))
                .WithDynamicIsReadonly<ProductionOrderLotCompositionRow>(x => x.IsReadonly)
                .WithDecorator(x => ProductionOrderRestrictionsDecorator(x, nameof(ProductionOrderLotCompositionRow.VisualMinimumQuantity)), productionOrderRestrictionsDecoratorArgs);

            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaximumQuantity, x => x.VisualMaximumQuantity, isEditable: !IsViewMode, numberOfDecimals: CompositionDecimals, onGridCellUserEdited: arg => SetProductionOrderLotConstraintValue(nameof(ProductionOrderLotCompositionRow.VisualMaximumQuantity), arg))
                .WithDynamicIsReadonly<ProductionOrderLotCompositionRow>(x => x.IsReadonly)
                .WithDecorator(x => ProductionOrderRestrictionsDecorator(x, nameof(ProductionOrderLotCompositionRow.VisualMaximumQuantity)), productionOrderRestrictionsDecoratorArgs);

            // Built whether or not the parent is main, but used only inside the IsMain blocks.
            var restrictionsDecoratorArgsBatch = new Expression<Func<ProductionOrderLotCompositionRow, object?>>[] { x => x.VisualMinimumBatch, x => x.VisualMaximumBatch, x => x.QuantityPerBatch };
            if (ParentProductionOrder.IsMain)
            {
                ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MinimumBatch, x => x.VisualMinimumBatch, isEditable: !IsViewMode, numberOfDecimals: CompositionDecimals, onGridCellUserEdited: arg => SetProductionOrderLotConstraintValue(nameof(ProductionOrderLotCompositionRow.VisualMinimumBatch), arg))
                    .WithDynamicIsReadonly<ProductionOrderLotCompositionRow>(x => x.IsReadonly)
                    .WithDecorator(x => ProductionOrderRestrictionsDecorator(x, nameof(ProductionOrderLotCompositionRow.VisualMinimumBatch)), restrictionsDecoratorArgsBatch);

                ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaximumBatch, x => x.VisualMaximumBatch, isEditable: !IsViewMode, numberOfDecimals: CompositionDecimals, onGridCellUserEdited: arg => SetProductionOrderLotConstraintValue(nameof(ProductionOrderLotCompositionRow.VisualMaximumBatch), arg))
                    .WithDynamicIsReadonly<ProductionOrderLotCompositionRow>(x => x.IsReadonly)
                    .WithDecorator(x => ProductionOrderRestrictionsDecorator(x, nameof(ProductionOrderLotCompositionRow.VisualMaximumBatch)),
                        restrictionsDecoratorArgsBatch);
            }

            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.AvailableQuantity, x => x.AvailableQuantity, numberOfDecimals: CompositionDecimals);
            // The percentage column is display-only; it is decorated against the row's visual
            // minimum and maximum.
            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Percentage, x => x.VisualAmountPercentage, numberOfDecimals: CompositionDecimals)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualAmountOnType"), restrictionsDecoratorArgs);

            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.AllocatedQuantity, x => x.AllocatedQuantity, numberOfDecimals: CompositionDecimals)
                .WithDecorator(x => ProductionOrderRestrictionsDecorator(x, nameof(ProductionOrderLotCompositionRow.AllocatedQuantity)), productionOrderRestrictionsDecoratorArgs);

            if (ParentProductionOrder.IsMain)
            {
                ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.QuantityPerBatch, x => x.QuantityPerBatch, numberOfDecimals: CompositionDecimals)
                    .WithDecorator(x => ProductionOrderRestrictionsDecorator(x, nameof(ProductionOrderLotCompositionRow.QuantityPerBatch)), restrictionsDecoratorArgsBatch);
            }
            ctx.AddFieldCheckBox(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Allocated, x => x.Allocated, isEditable: false);
            ctx.AddFieldDate(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.IntakeDate, x => x.IntakeDateLocal, isEditable: false, showFullDateTime: true);
            ctx.AddFieldDate(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.AvailableDate, x => x.AvailableDateLocal, isEditable: false, showFullDateTime: true);
            ctx.AddFieldDate(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.ShelfLifeDate, x => x.ShelflifeDateLocal, isEditable: false, showFullDateTime: true);
            // Price precision comes from its own user setting and falls back to 2 decimals when
            // that setting is absent.
            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Price, x => x.VisualPrice, isEditable: false, numberOfDecimals: UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2);
            // The handler sends the row's IgnoreCompletePackaging value as it stands when the edit
            // callback runs.
            ctx.AddFieldCheckBox(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.IgnoreCompletePackaging, x => x.IgnoreCompletePackaging, isEditable: !IsViewMode, onGridCellUserEdited: SetIgnoreCompletePackaging)
                .WithDynamicIsReadonly<ProductionOrderLotCompositionRow>(x => x.IsReadonly);
            ctx.AddFieldCheckBox(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.IgnoreLotAnalysis, x => x.IgnoreLotAnalysis, isEditable: !IsViewMode, onGridCellUserEdited: SetIgnoreLotAnalysis)
                .WithDynamicIsReadonly<ProductionOrderLotCompositionRow>(x => x.IsReadonly);

            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialCode, x => x.LinkedMaterialCode);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialDesc, x => x.LinkedMaterialDescription);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialExtDesc, x => x.LinkedMaterialExtendedDescription)
                .WithIsVisible(false);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialSite, x => x.LinkedMaterialSite);
            ctx.AddFieldNumericInt(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialVersion, x => x.LinkedMaterialVersion);
            // The Use checkbox goes through the same constraint path as the numeric limits,
            // identified by the field name "Use".
            ctx.AddFieldCheckBox(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Use, x => x.Use, isEditable: !IsViewMode, onGridCellUserEdited: arg => SetProductionOrderLotConstraintValue(nameof(ProductionOrderLotCompositionRow.Use), arg));

            // Nutrient selection columns from the template are appended after all fixed columns.
            NutrientSelectionValuesHelper.AddNutrientSelectionFields(ctx, _template, Permissions, _workingDataSet.UnitSystem);

            // A lambda rather than a value, so the grid always reads whatever collection
            // Composition holds now.
            ctx.DynamicItems = () => Composition;

            // The grid's selection is mirrored into SelectedLotRow.
            ctx.SelectedItemChanged += SelectedLotChanged;

            // Lot editing is offered by double-click and context menu only outside the projects
            // usage.
            if (!_usedFromProjects)
            {
                ctx.RowDoubleClicked += EditLot;
                ctx.ContextMenuItems = new NorrorelMenuItemCollection
                {
                    new NorrorelMenuButton(BestmixToken.Button_Edit_WithParams.WithParams(BestmixDomainType.Lot.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                        NorrorelImage.Edit, CommandBuilder.CreateAsync(async () => { if (ctx.SelectedItem != null) { await EditLot(ctx.SelectedItem); } },
                            () => IsNotArchived), () => true)
                    {
                        AutomationTokenParams = [BestmixDomainType.Lot.TranslateToken]
                    }
                };
            }

            // Single selection only. Drag-drop is off in view mode; otherwise CompositionDropping
            // accepts only drags started in this grid, and CompositionDropped performs the move.
            ctx.IsMultiSelect = false;
            ctx.DragDropMode = IsViewMode ? NorrorelGridDragDropMode.None : NorrorelGridDragDropMode.ShowAndEdit;
            ctx.DragDropRelocationHandledByGridControl = true;
            ctx.ItemsDropped = CompositionDropped;
            ctx.ItemsDropping = CompositionDropping;
            ctx.HideEntitiesBlockedBySecurity = true;
            ctx.EnableCustomRowColoring = true;
            // The grid layout comes from the user settings key first; template settings are
            // applied after it.
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_lotCompositionGridSettingKey);
            ctx.ApplyTemplateSettings(_lotGridTemplateSettings);
            ctx.WithEmptyStatesManager(CreateCustomLotViewEmptyStatesManager());
            ctx.AutomationId = AutomationIdHelper.GetCustomAutomationIdForNorrorelGridControl(BestmixDomainType.Lot.Name);
            return ctx;
        }

        #region setters

        /// <summary>
        /// Rows that are not lot composition rows are ignored. The controller receives the main
        /// order, the parent order's Id, the row and the name of the edited property, so both
        /// orders must already be set.
        /// </summary>
        private async Task SetProductionOrderLotConstraintValue(string gridFieldName, RowCellValue arg)
        {
            if (arg.CurrentRow is ProductionOrderLotCompositionRow row)
            {
                await _controller.OnLotConstraintValueEdited(MainProductionOrder!, ParentProductionOrder!.Id, row, gridFieldName);
            }
        }

        /// <summary>
        /// Sends the parent order, the row Id and the row's current flag value to the controller.
        /// </summary>
        private async Task SetIgnoreCompletePackaging(RowCellValue arg)
        {
            if (arg.CurrentRow is ProductionOrderLotCompositionRow row)
            {
                await _controller.SetIgnoreCompletePackaging(ParentProductionOrder!, row.Id, row.IgnoreCompletePackaging);
            }
        }
        /// <summary>
        /// Same pattern as SetIgnoreCompletePackaging, for the lot analysis flag.
        /// </summary>
        private async Task SetIgnoreLotAnalysis(RowCellValue arg)
        {
            if (arg.CurrentRow is ProductionOrderLotCompositionRow row)
            {
                await _controller.SetIgnoreLotAnalysis(ParentProductionOrder!, row.Id, row.IgnoreLotAnalysis);
            }
        }
        #endregion setters
        #region decorators

        /// <summary>
        /// Casts the current row directly, so the grid must supply only lot composition rows. The
        /// decoration is computed from the row's visual minimum, visual maximum and percentage for
        /// the named field.
        /// </summary>
        private static NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            var row = (ProductionOrderLotCompositionRow)x.CurrentRow;

            // Only the minimum and maximum are given as limits.
            var result = CommonGridCellDecorators.RestrictionsDecorator(new(fieldName, row.VisualMinimum, row.VisualMaximum, null, null, row.VisualAmountPercentage, row));

            return result;
        }

        /// <summary>
        /// Passes every quantity and batch value of the row; the shared helper decides from
        /// fieldName which of them applies.
        /// </summary>
        private static NorrorelGridCellDecoration ProductionOrderRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            var row = (ProductionOrderLotCompositionRow)x.CurrentRow;

            var result = CommonGridCellDecorators.ProductionOrderRestrictionsDecorator(fieldName, row.VisualAmountPercentage, row.AllocatedQuantity, row.QuantityPerBatch, row.VisualMinimumQuantity, row.VisualMaximumQuantity, row.VisualMinimumBatch, row.VisualMaximumBatch, row);
            return result;
        }

        #endregion
        #region events

        /// <summary>
        /// Only records the selection; nothing else reacts to it here.
        /// </summary>
        private Task SelectedLotChanged(ProductionOrderLotCompositionRow arg)
        {
            SelectedLotRow = arg;
            return Task.CompletedTask;
        }

        /// <summary>
        /// An id of 0 means no lot and returns at once. If Composition is null or holds no row with
        /// that id, nothing changes. CompositionContext must exist, so this is meant for use after
        /// InitializeLotsComposition.
        /// </summary>
        public void SelectLotRow(int lotId)
        {
            if (lotId == 0)
            {
                return;
            }

            ProductionOrderLotCompositionRow? row = Composition?.FirstOrDefault(row => row.Id == lotId);
            if (row != null)
            {
                CompositionContext!.SelectedItem = row;
            }
        }

        /// <summary>
        /// Does nothing for a missing or archived main order. The selection is captured before the
        /// dialog because ReinitializeLots reloads the rows; it is restored afterwards, and the
        /// optimization status is set to Loaded. The reload happens only when the dialog returns
        /// true and the control is not in view mode.
        /// </summary>
        private async Task EditLot(ProductionOrderLotCompositionRow arg)
        {
            if (IsNotArchived == false)
            {
                return;
            }

            var selectedRows = _compositionControl.Shell.GetSelectedRows();
            var model = new EditLotDialogViewModel(arg.Id) { TabManager = TabManager, IsViewMode = IsViewMode };
            if (await DialogProvider.ShowWindow(model, isModal: true, this) && !IsViewMode)
            {
                await _compositionControl.Shell.ReinitializeLots();
                _compositionControl.Shell.SetSelectedRows(selectedRows);
                _compositionControl.Shell.UpdateOptimizationStatus(BestmixFormulaOptimizationStatus.Loaded);
            }
        }

        #endregion events
        #region empty states

        /// <summary>
        /// Defines three states: Empty, Blocked and NoResults. Blocked reuses the Empty image,
        /// shows its own prompt text and, like Empty, uses an empty second token.
        /// </summary>
        public NorrorelGridControlEmptyStatesManager CreateCustomLotViewEmptyStatesManager()
        {
            var emptyStatesManager = new NorrorelGridControlEmptyStatesManager()
            {
                ViewSize = EEmptyStatesViewSize.GridSize,
                DetermineCurrentState = DetermineCurrentEmptyStateCallback,
                PossibleStates =
                {
                    { NorrorelViewEmptyState.Empty.Name, new EmptyStateViewDto{ EmptyState = NorrorelViewEmptyState.Empty, Image = NorrorelViewEmptyState.Empty.Image} },
                    { NorrorelViewEmptyState.Blocked.Name, new EmptyStateViewDto{ EmptyState = NorrorelViewEmptyState.Blocked, Image = NorrorelViewEmptyState.Empty.Image} },
                    { NorrorelViewEmptyState.NoResults.Name, new EmptyStateViewDto{ EmptyState = NorrorelViewEmptyState.NoResults, Image = NorrorelViewEmptyState.NoResults.Image} }
                }
            }.WithPropertiesForState(NorrorelViewEmptyState.Empty.Name, NorrorelTranslateToken.NoGridItems, NorrorelTranslateToken.Empty)
             .WithPropertiesForState(NorrorelViewEmptyState.Blocked.Name, BestmixToken.UILabel_ClickOnIngredientToSeeAllocatedLots, NorrorelTranslateToken.Empty)
             .WithPropertiesForState(NorrorelViewEmptyState.NoResults.Name, NorrorelTranslateToken.NoResults, NorrorelTranslateToken.AdaptYourFilter);
            return emptyStatesManager;
        }

        /// <summary>
        /// The precedence is as follows. A held state is left alone; IsIncludeSelected gives
        /// Blocked; active grid filters or any view other than All give NoResults; otherwise the
        /// state is Empty. For example, with the Available view and no rows, the grid shows
        /// NoResults with the adapt-your-filter hint.
        /// </summary>
        public void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            if (IsIncludeSelected)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
            }
            else if (gridFiltersActive || LotViewName != BestmixProductionOrderFilterMaterials.All.Name)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            }
            else
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
            }
        }
        #endregion empty states
        #region drag n drop

        /// <summary>
        /// Accepts a drop only when the drag started in this grid, so items from other controls are
        /// refused.
        /// </summary>
        private static async Task<bool> CompositionDropping(IList<object> items, ProductionOrderLotCompositionRow value, DragDropTargetMode mode, object sourceDataContext, bool isSelfOriginated)
        {
            return await Task.FromResult(isSelfOriginated);
        }

        /// <summary>
        /// A drop at the end of the grid with no target row is retargeted to the last row that has
        /// a DisplaySequence, and is treated as DropInside so the items land after it. A missing
        /// target in any other mode is rejected and returns false without moving anything.
        /// </summary>
        private async Task<bool> CompositionDropped(IList<object> list, ProductionOrderLotCompositionRow compositionRow, DragDropTargetMode mode, INorrorelGridContext dropCompositionContext)
        {
            var canContinue = true;
            if (compositionRow == null! && mode == DragDropTargetMode.DropAtEndOfGrid)
            {
                //workaround because there is a bug for intermediate positions in the grid control
                compositionRow = Composition!.LastOrDefault(x => x.DisplaySequence.HasValue)!;
                mode = DragDropTargetMode.DropInside;
            }
            else if (compositionRow == null!)
            {
                canContinue = false;
            }

            if (canContinue)
            {
                await ProductionOrderMoveLots(list, compositionRow, mode);
            }

            return canContinue;
        }

        /// <summary>
        /// An empty or null list does nothing, and a target without a DisplaySequence throws. With
        /// a target at sequence 3, DropAfter or DropInside inserts at 4, and any other mode inserts
        /// at 3. The controller is updated first, then the local collection, and finally the moved
        /// rows become the grid selection.
        /// </summary>
        private async Task ProductionOrderMoveLots(IList<object> list, ProductionOrderLotCompositionRow compositionRow, DragDropTargetMode mode)
        {
            if (!list.IsNullOrEmpty())
            {
                var insertionSequence = (int)(compositionRow.DisplaySequence ?? throw new NullReferenceException(nameof(compositionRow.DisplaySequence)));
                if (mode == DragDropTargetMode.DropAfter || mode == DragDropTargetMode.DropInside)
                {
                    insertionSequence++;
                }

                // Non-lot items in the dragged list are dropped by OfType before Ids are taken.
                var movedRows = list.OfType<ProductionOrderLotCompositionRow>().ToList();

                var movedLots = movedRows.Select(x => x.Id).ToList();

                await _controller.MoveLotsInComposition(ParentProductionOrder!, insertionSequence, movedLots);

                Composition!.InsertItemsAtDisplaySequence(insertionSequence, movedRows);

                CompositionContext!.SelectedItems = new NorrorelObservableCollection<ProductionOrderLotCompositionRow>(movedRows);
            }
        }

        #endregion
        #endregion
        #endregion
        #region document shell

        /// <summary>
        /// Supplies no view object of its own.
        /// </summary>
        public override object? GetView(object? context = null)
        {
            return null;
        }
        #endregion
    }
}
