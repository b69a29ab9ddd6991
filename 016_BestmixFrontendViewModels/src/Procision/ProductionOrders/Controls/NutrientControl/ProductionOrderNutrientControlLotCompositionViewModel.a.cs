/*
 * Drives two linked grids for a production order's nutrient-control composition: a lot-composition
 * grid of lots and materials with restriction-decorated quantity columns, and an analysis grid of
 * per-nutrient values for the lot row that is selected. Selecting a lot row runs SelectMaterial,
 * which sets the analysis header, swaps the analysis row source (empty for non-lot rows) and
 * writes analysis and contribution values onto each analysis row from the nutrient-control values
 * list. The analysis context must exist before the lot context, because the lot context's
 * selection callback reads it. Invalidate replaces the values and either reloads at once or sets a
 * flag that OnActivated acts on. UpdateEntity rebuilds both contexts for a new order and carries
 * their filters over.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.Dtos.Calvaria.Rows;
using BestmixUserSettingKey = Bestmix.Domain.NorrorelEnums.UserSettingKey;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.NutrientControl
{
    public class ProductionOrderNutrientControlLotCompositionViewModel : ViewModelBase
    {
        // Private fields
        private bool _reloadData;
        /// <summary>
        /// Per-lot analysis results that SelectMaterial matches by lot id and linked material;
        /// Invalidate replaces the whole list, and null leaves analysis rows untouched on
        /// selection.
        /// </summary>
        private List<NutrientControlCompositionAnalysisValue> _nutrientControlValues;
        /// <summary>
        /// Fixed at construction, so every rebuild of the lot context (including one from
        /// UpdateEntity) preselects this lot, not whichever row was selected before the rebuild.
        /// </summary>
        private readonly NorrorelTypedId _selectedLotTypedId;
        /// <summary>
        /// Decimal places shared by the percentage, allocated-quantity and quantity-per-batch
        /// columns of the lot grid.
        /// </summary>
        private readonly int _compositionDecimals;
        /// <summary>
        /// Row source for the analysis grid; SelectMaterial assigns it back to the context for lot
        /// rows after swapping in an empty source for non-lot rows.
        /// </summary>
        private Expression<Func<IEnumerable<ProductionOrderAnalysisRow>>> _dynamicAnalysisRows;

        // Public properties
        #region ProductionOrder

        private ProductionOrder _productionOrder;

        /// <summary>
        /// Like the other properties here, the setter compares with Equals and raises change
        /// notification only when the value really changes, so assigning the same instance again
        /// does not refresh bindings.
        /// </summary>
        public ProductionOrder ProductionOrder
        {
            get
            {
                return _productionOrder;
            }

            private set
            {
                if (Equals(_productionOrder, value)) return;
                _productionOrder = value;
                OnPropertyChanged(nameof(ProductionOrder));
            }
        }

        #endregion ProductionOrder

        #region LotCompositionRows

        private ProductionOrderNutrientControlLotCompositionRowCollection _lotCompositionRows;

        public ProductionOrderNutrientControlLotCompositionRowCollection LotCompositionRows
        {
            get
            {
                return _lotCompositionRows;
            }

            private set
            {
                if (Equals(_lotCompositionRows, value)) return;
                _lotCompositionRows = value;
                OnPropertyChanged(nameof(LotCompositionRows));
            }
        }

        #endregion LotCompositionRows

        #region LotCompositionContext

        private NorrorelGridContext<ProductionOrderNutrientControlLotCompositionRow> _lotCompositionContext;

        public NorrorelGridContext<ProductionOrderNutrientControlLotCompositionRow> LotCompositionContext
        {
            get
            {
                return _lotCompositionContext;
            }

            private set
            {
                if (Equals(_lotCompositionContext, value)) return;
                _lotCompositionContext = value;
                OnPropertyChanged(nameof(LotCompositionContext));
            }
        }

        #endregion LotCompositionContext

        #region AnalysisContext

        private NorrorelGridContext<ProductionOrderAnalysisRow> _analysisContext;

        public NorrorelGridContext<ProductionOrderAnalysisRow> AnalysisContext
        {
            get
            {
                return _analysisContext;
            }

            private set
            {
                if (Equals(_analysisContext, value)) return;
                _analysisContext = value;
                OnPropertyChanged(nameof(AnalysisContext));
            }
        }

        #endregion AnalysisContext

        #region AnalysisHeader

        private NorrorelTranslateToken _analysisHeader;

        public NorrorelTranslateToken AnalysisHeader
        {
            get
            {
                return _analysisHeader;
            }

            private set
            {
                if (Equals(_analysisHeader, value)) return;
                _analysisHeader = value;
                OnPropertyChanged(nameof(AnalysisHeader));
            }
        }

        #endregion AnalysisHeader

        #region LayoutControlUserSetting

        private ControlUserSetting _layoutControlUserSetting;

        /// <summary>
        /// Unlike the other properties, this setter is public, so the view side can replace the
        /// layout setting that the constructor loads.
        /// </summary>
        public ControlUserSetting LayoutControlUserSetting
        {
            get
            {
                return _layoutControlUserSetting;
            }

            set
            {
                if (Equals(_layoutControlUserSetting, value)) return;
                _layoutControlUserSetting = value;
                OnPropertyChanged(nameof(LayoutControlUserSetting));
            }
        }

        #endregion LayoutControlUserSetting

        // Constructor
        public ProductionOrderNutrientControlLotCompositionViewModel(ProductionOrder productionOrder,
                                                                     ProductionOrderNutrientControlLotCompositionRowCollection lotCompositionRows,
                                                                     Expression<Func<INorrorelFilter>> dynamicLotCompositionFilter,
                                                                     Expression<Func<IEnumerable<ProductionOrderAnalysisRow>>> dynamicAnalysisRows,
                                                                     Expression<Func<INorrorelFilter>> dynamicAnalysisFilter,
                                                                     Expression<Func<INorrorelSequencer>> dynamicAnalysisSequencer,
                                                                     List<NutrientControlCompositionAnalysisValue> nutrientControlValues,
                                                                     NorrorelTypedId selectedLotTypedId,
                                                                     int compositionDecimals,
                                                                     bool selected)
        {
            this.ProductionOrder = productionOrder;
            this.LotCompositionRows = lotCompositionRows;

            // The key is derived from the order's mapped domain type category, so orders of
            // different domain types keep separate composition layouts; a null productionOrder
            // would fail here before any state is set.
            var userSettingKey = NorrorelUserSettingKey.GetOrCreateKey(productionOrder.GetMappedDomainType().UserSettingCategory, BestmixUserSettingKey.Formula_NutrientControlComposition_Layout.Name);
            // UserSettingsService is used here, after ProductionOrder is set, and both Create
            // methods below also read ProductionOrder.TemplateId, so ProductionOrder must be
            // assigned before either context is built.
            LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);

            _nutrientControlValues = nutrientControlValues;
            _selectedLotTypedId = selectedLotTypedId;
            _compositionDecimals = compositionDecimals;

            _dynamicAnalysisRows = dynamicAnalysisRows;
            // The analysis context is built first because SelectMaterial, the lot context's
            // selection callback, reads AnalysisContext.
            CreateAnalysisContext(dynamicAnalysisFilter, dynamicAnalysisSequencer);
            CreateLotCompositionContext(dynamicLotCompositionFilter);

            // A view model created as the selected tab loads its data on first activation;
            // otherwise loading waits for a later Invalidate or ReloadData.
            _reloadData = selected;
        }

        // Lifecycle methods
        public override async Task OnActivated()
        {
            await base.OnActivated();
            // The flag is set by the constructor or by Invalidate while inactive, so data
            // invalidated in the background is refreshed the next time the view becomes active.
            if (_reloadData)
                await ReloadData();
        }

        // Public method
        public void UpdateEntity(ProductionOrder productionOrder, ProductionOrderNutrientControlLotCompositionRowCollection lotCompositionRows)
        {
            // The old context's filter is read before CreateLotCompositionContext replaces the
            // context, so the new lot grid keeps the same filter expression.
            var dynamicLotCompositionFilter = LotCompositionContext?.DynamicFixedFilter;
            this.ProductionOrder = productionOrder;
            this.LotCompositionRows = lotCompositionRows;
            // Rebuilding the lot context reselects the lot from _selectedLotTypedId if it is in
            // the new rows, and otherwise starts with no selection.
            CreateLotCompositionContext(dynamicLotCompositionFilter);

            // The analysis grid's row source is kept from the field, and its filter and sequencer
            // are carried over from the old context, so constructor arguments stay in effect after
            // UpdateEntity; with no old context the filter and sequencer become null.
            var dynamicAnalysisRows = _dynamicAnalysisRows;
            var dynamicAnalysisFilter = AnalysisContext?.DynamicFixedFilter;
            var dynamicAnalysisSequencer = AnalysisContext?.DynamicSequencer;
            _dynamicAnalysisRows = dynamicAnalysisRows;
            CreateAnalysisContext(dynamicAnalysisFilter, dynamicAnalysisSequencer);
        }

        /// <summary>
        /// Replaces the analysis values and refreshes now when active; when inactive it only marks
        /// the data stale, so the values are read again on the next OnActivated.
        /// </summary>
        public async Task Invalidate(List<NutrientControlCompositionAnalysisValue> nutrientControlValues)
        {
            _nutrientControlValues = nutrientControlValues;
            if (IsActive)
                await ReloadData();
            else
                _reloadData = true;
        }

        public async Task ReloadData()
        {
            // The flag is cleared first so that a later OnActivated does not reload a second time
            // for the same invalidation.
            _reloadData = false;

            var row = LotCompositionContext?.SelectedItem;
            // With no selection the first lot row is chosen and made the grid's selection, so the
            // analysis grid always shows something when rows exist; with an empty collection row
            // stays null and SelectMaterial does nothing.
            if (row == null && LotCompositionContext != null && LotCompositionRows != null)
            {
                row = LotCompositionRows.FirstOrDefault();
                LotCompositionContext.SelectedItem = row;
            }
            // SelectMaterial is called directly so the analysis values are recomputed even when
            // the selected row itself did not change.
            await SelectMaterial(row);
        }

        // Utility methods
        private void CreateLotCompositionContext(Expression<Func<INorrorelFilter>> dynamicLotCompositionFilter)
        {
            // Fields for decoration
            var visualFloatFields = new Expression<Func<ProductionOrderNutrientControlLotCompositionRow, object>>[]
            {
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualAmountPercentage,
            };

            // Each array lists the row properties passed along with the decorator of one column;
            // the percentage array holds exactly the three values MaterialRestrictionsDecorator
            // reads.
            var floatFields = new Expression<Func<ProductionOrderNutrientControlLotCompositionRow, object>>[]
            {
                x => x.VisualMinimumQuantity,
                x => x.VisualMaximumQuantity,
                x => x.AllocatedQuantity,
            };

            var batchFields = new Expression<Func<ProductionOrderNutrientControlLotCompositionRow, object>>[]
            {
                x => x.VisualMinimumBatch,
                x => x.VisualMaximumBatch,
                x => x.QuantityPerBatch,
            };

            // Context
            var context = new NorrorelGridContext<ProductionOrderNutrientControlLotCompositionRow>();
            // The code column shows each row's own image as an icon through ValueDecoratingCode.
            context.AddFieldText(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Code, x => x.Code)
                .WithDecorator(ValueDecoratingCode);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Descr, x => x.DescriptionText);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.ExtDescr, x => x.ExtendedDescriptionText).WithIsVisible(false);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Site, x => x.SiteDescription);
            // The percentage column passes the literal field name "VisualAmountOnType" to the
            // restrictions decorator, while the quantity columns pass the nameof of their own
            // property.
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Percentage, x => x.VisualAmountPercentage, false, _compositionDecimals)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualAmountOnType"), visualFloatFields);
            // Both quantity columns share ProductionOrderRestrictionsDecorator; the field name
            // alone tells it which of the row's values is the one being decorated.
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.AllocatedQuantity, x => x.AllocatedQuantity, false, _compositionDecimals)
                .WithDecorator(x => ProductionOrderRestrictionsDecorator(x, nameof(ProductionOrderNutrientControlLotCompositionRow.AllocatedQuantity)), floatFields);
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.QuantityPerBatch, x => x.QuantityPerBatch, false, _compositionDecimals)
                .WithDecorator(x => ProductionOrderRestrictionsDecorator(x, nameof(ProductionOrderNutrientControlLotCompositionRow.QuantityPerBatch)), batchFields);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialCode, x => x.LinkedMaterialCode);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialDesc, x => x.LinkedMaterialDescription);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialExtDesc, x => x.LinkedMaterialExtendedDescription).WithIsVisible(false);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialSite, x => x.LinkedMaterialSite).WithIsVisible(false);
            context.AddFieldNumericInt(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialVersion, x => x.LinkedMaterialVersion).WithIsVisible(false);
            // The lambda reads the property each time it runs, so after UpdateEntity assigns a new
            // collection the grid sees the new rows.
            context.DynamicItems = () => LotCompositionRows;
            context.HideEntitiesBlockedBySecurity = true;
            context.EnableCustomRowColoring = true;
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(BestmixUserSettingKey.ProductionOrder_NutrientControlComposition_Lots_Grid, ProductionOrder.TemplateId));
            // The selection callback is SelectMaterial, which writes into AnalysisContext; that is
            // why the constructor builds the analysis context first.
            context.SelectedItemChanged = SelectMaterial;
            context.SelectedItems.Clear();
            // Preselection uses == on the typed id against each row's MaterialTypedId and takes
            // the first match; when no row matches, the grid starts with nothing selected.
            if (_selectedLotTypedId != null)
            {
                var lot = LotCompositionRows?.FirstOrDefault(row => row.MaterialTypedId == _selectedLotTypedId);
                if (lot != null)
                {
                    context.SelectedItems.Add(lot);
                    context.SelectedItem = lot;
                }
            }

            context.DynamicFixedFilter = dynamicLotCompositionFilter;
            // The lot grid is marked hierarchical and is published through the property only at
            // the end, so bindings see a fully configured context.
            context.IsHierarchical = true;
            LotCompositionContext = context;
        }

        /// <summary>
        /// Casts the current row to the lot row type, so it applies only to the lot grid; lower and
        /// upper limits are passed as null because lot rows have only a minimum, a maximum and the
        /// percentage.
        /// </summary>
        private static NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            var row = (ProductionOrderNutrientControlLotCompositionRow)x.CurrentRow;
            return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName,
                                                                                               row.VisualMinimum,
                                                                                               row.VisualMaximum,
                                                                                               null,
                                                                                               null,
                                                                                               row.VisualAmountPercentage,
                                                                                               row));
        }

        /// <summary>
        /// Passes all quantity and batch bounds of the row together with the percentage, so one
        /// decorator serves both the allocated-quantity and the quantity-per-batch columns.
        /// </summary>
        private static NorrorelGridCellDecoration ProductionOrderRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            var row = (ProductionOrderNutrientControlLotCompositionRow)x.CurrentRow;
            return CommonGridCellDecorators.ProductionOrderRestrictionsDecorator(fieldName,
                                                                                 row.VisualAmountPercentage,
                                                                                 row.AllocatedQuantity,
                                                                                 row.QuantityPerBatch,
                                                                                 row.VisualMinimumQuantity,
                                                                                 row.VisualMaximumQuantity,
                                                                                 row.VisualMinimumBatch,
                                                                                 row.VisualMaximumBatch,
                                                                                 row);
        }

        /// <summary>
        /// Builds a fresh decoration per cell holding one icon made from the row's Image.
        /// </summary>
        private static NorrorelGridCellDecoration ValueDecoratingCode(RowCellValue arg)
        {
            var decoration = new NorrorelGridCellDecoration();
            var row = (ProductionOrderNutrientControlLotCompositionRow)arg.CurrentRow;
            decoration.Icons.Add(new NorrorelGridIcon(row.Image));
            return decoration;
        }

        /// <summary>
        /// Returns a completed task in every branch; the Task signature matches the grid's
        /// selection callback. A null row leaves header and analysis grid as they were.
        /// </summary>
        private Task SelectMaterial(ProductionOrderNutrientControlLotCompositionRow arg)
        {
            if (arg != null)
            {
                // The header is set before the lot-type check, so non-lot rows still get a header
                // over their empty analysis grid.
                AnalysisHeader = NorrorelTranslateToken.FromText($"{arg.Code} - {arg.DescriptionTextOrNoDescription}");
                // Only rows whose material type name equals the Lot domain type show analysis; any
                // other type gets an empty row source.
                if (arg.MaterialTypeName != BestmixDomainType.Lot.Name)
                {
                    AnalysisContext.DynamicItems = () => Enumerable.Empty<ProductionOrderAnalysisRow>();
                    return Task.CompletedTask;
                }

                AnalysisContext.DynamicItems = _dynamicAnalysisRows;
                if (_nutrientControlValues != null)
                {
                    // Matching needs both the lot id and the linked material id; when several
                    // entries match, the first is used.
                    var value = _nutrientControlValues.FirstOrDefault(x => x.LotId == arg.Id && x.MaterialTypedId == arg.LinkedMaterialTypedId);
                    if (value == null)
                    {
                        // A missing entry is replaced by an empty one, so every analysis row below
                        // gets null values instead of keeping figures from the lot shown before.
                        value = new NutrientControlCompositionAnalysisValue();
                        value.Analysis = new List<NutrientControlNutrientValue>();
                    }
                    // ToDictionary throws if two nutrient values share a NutrientId, so the
                    // analysis list must hold each nutrient at most once.
                    var analysis = value.Analysis.ToDictionary(x => x.NutrientId);

                    // The row-source expression is compiled and run on each selection, and the
                    // values are written onto the row objects it returns, so the grid shows them
                    // only if it reads those same row instances.
                    foreach (var row in AnalysisContext.DynamicItems.Compile()())
                    {
                        // When the nutrient is not in the dictionary, nutrientValue is null, so
                        // the null-conditional reads below turn every derived value into null.
                        analysis.TryGetValue(row.NutrientId, out var nutrientValue);
                        // The value type picks which display value of the lot's nutrient is shown;
                        // any type not listed, OnVolume among them, falls to default, which is
                        // null here.
                        row.VisualAnalysis = row.NutrientValueType switch
                        {
                            var x when x == BestmixFormulaNutrientValueType.Absolute => nutrientValue?.DisplayValueAbsolute,
                            var x when x == BestmixFormulaNutrientValueType.OnProduct => nutrientValue?.DisplayValueOnProduct,
                            var x when x == BestmixFormulaNutrientValueType.OnDM => nutrientValue?.DisplayValueOnDryMatter,
                            var x when x == BestmixFormulaNutrientValueType.OnRef => nutrientValue?.DisplayValueOnReferenceNutrient,
                            _ => default,

                        };
                        // Stored values are fractions scaled to percent: a ContributionPercentage
                        // of 0.25 shows as 25; OnVolume rows show nothing.
                        row.VisualContributionPercentage = row.NutrientValueType == BestmixFormulaNutrientValueType.OnVolume
                           ? null
                           : nutrientValue?.ContributionPercentage * 100.0;
                        // The absolute contribution scales the row's own displayed value by the
                        // fraction: 0.25 times a DisplayValueOnType of 8 gives 2; a null on either
                        // side gives null.
                        row.VisualContributionAbsolute = row.NutrientValueType == BestmixFormulaNutrientValueType.OnVolume
                            ? null
                            : nutrientValue?.ContributionPercentage * row.DisplayValueOnType?.Value;
                        // Comparing with true maps a missing nutrient value to false, which drives
                        // the yellow background in IngredientAnalysisDecorator.
                        row.IsInfluencedByEnzyme = nutrientValue?.IsInfluencedByEnzyme == true;
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Built before the lot context in the constructor and rebuilt by UpdateEntity with the
        /// filter and sequencer carried over from the previous context.
        /// </summary>
        private void CreateAnalysisContext(Expression<Func<INorrorelFilter>> dynamicAnalysisFilter, Expression<Func<INorrorelSequencer>> dynamicAnalysisSequencer)
        {
            // Fields for decoration
            var decorationFields = new Expression<Func<ProductionOrderAnalysisRow, object>>[]
            {
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualLowerLimit,
                x => x.VisualUpperLimit,
                x => x.VisualTarget,
                x => x.DisplayValueOnType,
                x => x.CalculatedDisplayValueOnType,
                x => x.MinimumFromEquation,
                x => x.MaximumFromEquation,
                x => x.LowerLimitFromEquation,
                x => x.UpperLimitFromEquation,
                x => x.TargetFromEquation,
                x => x.SupplyFromEquation,
            };

            // Context
            var context = new NorrorelGridContext<ProductionOrderAnalysisRow>();
            // The analysis columns read through Nutrient and Unit, so each row must have both set
            // for these labels to resolve.
            context.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Code, x => x.Nutrient.Code);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Descr, x => x.Nutrient.DescriptionText);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.ExtDescr, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Unit, x => x.Unit.DescriptionOrNoDescription);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Type, x => x.NutrientValueType.DisplayValue);
            // The analysis column is decorated by IngredientAnalysisDecorator and tied to
            // IsInfluencedByEnzyme, the flag SelectMaterial writes per row.
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderNutrientControlGridFieldKey.Analysis, x => x.VisualAnalysis, false, x => x.NumberOfDecimals).WithDecorator<ProductionOrderAnalysisRow>(IngredientAnalysisDecorator, x => x.IsInfluencedByEnzyme);
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderNutrientControlGridFieldKey.ContributionAbsolute, x => x.VisualContributionAbsolute, false, x => x.NumberOfDecimals);
            // The contribution percentage uses a fixed two decimals, while the other numeric
            // columns take the row's NumberOfDecimals.
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderNutrientControlGridFieldKey.ContributionPercentage, x => x.VisualContributionPercentage, false, 2);
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.POValue, x => x.CalculatedDisplayValueOnType, false, x => x.NumberOfDecimals)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderAnalysisRow.CalculatedDisplayValueOnType)), decorationFields);
            // This column reads DisplayValueOnType.Value directly, unlike the absolute
            // contribution, which guards it with a null-conditional.
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.POValueStar, x => x.DisplayValueOnType.Value, false, x => x.NumberOfDecimals)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderAnalysisRow.DisplayValueOnType)), decorationFields);
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.ProductValue, x => x.ProductDisplayValueOnType, false, x => x.NumberOfDecimals)
                .WithDecorator(ProductCalculatedDisplayValueDecorator);
            context.HideEntitiesBlockedBySecurity = true;
            context.EnableCustomRowColoring = true;
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(BestmixUserSettingKey.ProductionOrder_NutrientControlComposition_Analysis_Grid, ProductionOrder.TemplateId));
            // Starts on the full row source; SelectMaterial later switches it to an empty source
            // for non-lot rows and back.
            context.DynamicItems = _dynamicAnalysisRows;
            context.DynamicFixedFilter = dynamicAnalysisFilter;
            context.DynamicSequencer = dynamicAnalysisSequencer;
            // The empty-state manager is set up with all default states and hands the choice of
            // state to DetermineCurrentEmptyStateCallback.
            AnalysisContext = context.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));
        }

        /// <summary>
        /// Chooses what an empty analysis grid shows: nothing changes while the manager holds its
        /// state, active filters give the no-results state, and otherwise the empty state gets a
        /// description about sub production orders.
        /// </summary>
        private static void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            if (ctx.EmptyStatesManager.HoldCurrentState)
                return;

            if (gridFiltersActive)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            }
            else
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
                ctx.EmptyStatesManager.CurrentState.Description = BestmixToken.UiLabel_ProductionOrderNutrientControl_AnalysisGridDescriptionForSubProductionOrders;
            }
        }

        /// <summary>
        /// Serves both order-value columns; the field name passed in is the only part that differs
        /// between them, while the row's bounds, limits, target and equation flags are passed in
        /// full.
        /// </summary>
        private static NorrorelGridCellDecoration AnalysisRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            var row = (ProductionOrderAnalysisRow)x.CurrentRow;
            return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName,
                                                                                               row.VisualMinimum,
                                                                                               row.VisualMaximum,
                                                                                               row.VisualLowerLimit,
                                                                                               row.VisualUpperLimit,
                                                                                               row.CalculatedDisplayValueOnType,
                                                                                               row,
                                                                                               row.MinimumFromEquation,
                                                                                               row.MaximumFromEquation,
                                                                                               row.LowerLimitFromEquation,
                                                                                               row.UpperLimitFromEquation,
                                                                                               row.TargetFromEquation,
                                                                                               row.SupplyFromEquation,
                                                                                               row.CalculatedDisplayValueOnType));
        }

        /// <summary>
        /// A null or false flag leaves the cell undecorated; only true adds the equation icon with
        /// its calculated-by-equation text.
        /// </summary>
        private static NorrorelGridCellDecoration ProductCalculatedDisplayValueDecorator(RowCellValue x)
        {
            var decoration = new NorrorelGridCellDecoration();
            if (((ProductionOrderAnalysisRow)x.CurrentRow).ProductCalculatedDisplayValueOnType == true)
                decoration.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));
            return decoration;
        }

        /// <summary>
        /// Colours the analysis cell yellow for rows whose nutrient value SelectMaterial marked as
        /// influenced by enzyme.
        /// </summary>
        private static NorrorelGridCellDecoration IngredientAnalysisDecorator(RowCellValue x)
        {
            var row = (ProductionOrderAnalysisRow)x.CurrentRow;
            var decoration = new NorrorelGridCellDecoration();
            if (row.IsInfluencedByEnzyme)
                decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
            return decoration;
        }
    }
}
