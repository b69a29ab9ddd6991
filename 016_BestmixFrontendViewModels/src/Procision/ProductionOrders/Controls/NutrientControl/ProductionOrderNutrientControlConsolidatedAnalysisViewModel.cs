/*
 * Backs a nutrient-control screen with two linked grids: analysis rows of a production order, one
 * per nutrient, and the lot composition rows of that order. The constructor stores the
 * consolidated per-lot nutrient values and builds both grid contexts. UpdateEntity rebuilds both
 * contexts for a new order and new lot rows, carrying over the current item, filter and sequencer
 * expressions. Selecting an analysis row runs SelectNutrient, which sets the composition header
 * and writes that nutrient's per-lot analysis, contributions and enzyme flag into every lot row.
 * Invalidate swaps in new values and reloads at once when the view is active; otherwise it sets a
 * flag so that OnActivated reloads later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.Dtos.Calvaria.Rows;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.NutrientControl
{
    /// <summary>
    /// Nutrient control analysis online
    /// </summary>
    public sealed class ProductionOrderNutrientControlConsolidatedAnalysisViewModel : ViewModelBase
    {
        /// <summary>
        /// Marks data as stale. The constructor sets it, Invalidate sets it while the view is
        /// inactive, ReloadData clears it, and OnActivated reloads only while it is set.
        /// </summary>
        private bool                                                                              _reloadData;
        /// <summary>
        /// Consolidated values per lot. SelectNutrient filters each entry's Analysis to the
        /// selected nutrient and matches the entries to lot rows by LotId. Invalidate replaces the
        /// whole list.
        /// </summary>
        private List<ProductionOrderNutrientControlConsolidatedCompositionAnalysisValue>          _nutrientControlValues;
        /// <summary>
        /// Row preselected in every newly built analysis context. It is readonly, so a rebuild
        /// through UpdateEntity starts again from this row, not from whatever the user selected in
        /// the previous grid.
        /// </summary>
        private readonly ProductionOrderAnalysisRow                                               _selectedItem;
        /// <summary>
        /// Decimal count for the percentage, quantity, analysis and absolute-contribution columns
        /// of the lot grid; the percentage-contribution column uses a fixed 2 instead.
        /// </summary>
        private readonly int                                                                      _compositionDecimals;
        private          Domain.DomainObjects.Procision.ProductionOrder                           _productionOrder;
        /// <summary>
        /// Replaced as a whole by each CreateAnalysisContext call; UpdateEntity reads its
        /// expressions before replacing it.
        /// </summary>
        private          NorrorelGridContext<ProductionOrderAnalysisRow>                             _analysisContext;
        private          NorrorelTranslateToken                                                      _compositionHeader;
        /// <summary>
        /// Source of the lot grid; its DynamicItems expression reads this property when evaluated,
        /// so UpdateEntity's new collection becomes the grid's source.
        /// </summary>
        private          ProductionOrderNutrientControlLotCompositionRowCollection                _lotCompositionRows;
        private          NorrorelGridContext<ProductionOrderNutrientControlLotCompositionRow>        _lotCompositionContext;
        private          ControlUserSetting                                                       _layoutControlUserSetting;

        /// <summary>
        /// The production order
        /// </summary>
        public Domain.DomainObjects.Procision.ProductionOrder ProductionOrder
        {
            get { return _productionOrder; }
            private set
            {
                // No PropertyChanged is raised when the new value equals the current one per
                // object.Equals, so assigning the same instance again does nothing.
                if (object.Equals((object)_productionOrder, (object)value))
                {
                    return;
                }

                _productionOrder = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ProductionOrder)));
            }
        }


        /// <summary>
        /// Context for analysis
        /// </summary>
        public NorrorelGridContext<ProductionOrderAnalysisRow> AnalysisContext
        {
            get { return _analysisContext; }
            private set
            {
                if (object.Equals((object)_analysisContext, (object)value))
                {
                    return;
                }

                _analysisContext = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(AnalysisContext)));
            }
        }

        /// <summary>
        /// Header for composition grid
        /// </summary>
        public NorrorelTranslateToken CompositionHeader
        {
            get { return _compositionHeader; }
            set
            {
                if (object.Equals((object)_compositionHeader, (object)value))
                {
                    return;
                }

                _compositionHeader = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(CompositionHeader)));
            }
        }


        /// <summary>
        /// Lot composition rows
        /// </summary>
        public ProductionOrderNutrientControlLotCompositionRowCollection LotCompositionRows
        {
            get { return _lotCompositionRows; }
            private set
            {
                if (object.Equals((object)_lotCompositionRows, (object)value))
                {
                    return;
                }

                _lotCompositionRows = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(LotCompositionRows)));
            }
        }


        /// <summary>
        /// Lot composition context
        /// </summary>
        public NorrorelGridContext<ProductionOrderNutrientControlLotCompositionRow> LotCompositionContext
        {
            get { return _lotCompositionContext; }
            private set
            {
                if (object.Equals((object)_lotCompositionContext, (object)value))
                {
                    return;
                }

                _lotCompositionContext = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(LotCompositionContext)));
            }
        }

        /// <summary>
        /// Control User setting
        /// </summary>
        public ControlUserSetting LayoutControlUserSetting
        {
            get { return _layoutControlUserSetting; }
            set
            {
                if (object.Equals((object)_layoutControlUserSetting, (object)value))
                {
                    return;
                }
                _layoutControlUserSetting = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(LayoutControlUserSetting)));
            }
        }


        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="productionOrder">Production order</param>
        /// <param name="dynamicAnalysisRows"> Analysis rows </param>
        /// <param name="dynamicAnalysisFilter"> Analysis filter </param>
        /// <param name="dynamicAnalysisSequencer"> Analysis sequencer </param>
        /// <param name="lotCompositionRows">Lot Composition rows </param>
        /// <param name="dynamicLotCompositionFilter"> Lot Composition filter </param>
        /// <param name="nutrientControlValues"> Nutrient values </param>
        /// <param name="compositionDecimals">N of decimals</param>
        /// <param name="selectedItem"> selected item</param>
        public ProductionOrderNutrientControlConsolidatedAnalysisViewModel(Domain.DomainObjects.Procision.ProductionOrder
                                                                               productionOrder,

                                                                           Expression<Func<IEnumerable<ProductionOrderAnalysisRow>>> dynamicAnalysisRows,
                                                                           Expression<Func<INorrorelFilter>>                            dynamicAnalysisFilter,
                                                                           Expression<Func<INorrorelSequencer>>                         dynamicAnalysisSequencer,

                                                                           ProductionOrderNutrientControlLotCompositionRowCollection lotCompositionRows,
                                                                           Expression<Func<INorrorelFilter>>                            dynamicLotCompositionFilter,
                                                                           List<ProductionOrderNutrientControlConsolidatedCompositionAnalysisValue>
                                                                                                    nutrientControlValues,
                                                                           ProductionOrderAnalysisRow selectedItem,
                                                                           int                       compositionDecimals)
        {
            // ProductionOrder must be set before the settings key and both context builders run,
            // since they read its mapped domain type and TemplateId; a null order fails at
            // ProductionOrder.TemplateId in CreateAnalysisContext.
            ProductionOrder      = productionOrder;
            LotCompositionRows   = lotCompositionRows;
            // The layout setting key combines the user setting category of the order's mapped
            // domain type with the name of the Formula_NutrientControlAnalysis_Layout key.
            NorrorelUserSettingKey settingCategory = NorrorelUserSettingKey.GetOrCreateKey(ProductionOrder.GetMappedDomainType().UserSettingCategory, Domain.NorrorelEnums.UserSettingKey.Formula_NutrientControlAnalysis_Layout.Name);
            LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(settingCategory);

            // These fields are assigned before the contexts are built because
            // CreateAnalysisContext preselects _selectedItem and the lot grid's numeric columns
            // take _compositionDecimals when they are added.
            _nutrientControlValues = nutrientControlValues;
            _selectedItem = selectedItem;
            _compositionDecimals = compositionDecimals;
            CreateAnalysisContext(dynamicAnalysisRows, dynamicAnalysisFilter, dynamicAnalysisSequencer);
            CreateConsolidatedLotCompositionContext(dynamicLotCompositionFilter);
            // Nothing is loaded here; the first OnActivated call performs the initial load through
            // ReloadData.
            _reloadData = true;
        }

        /// <summary>
        /// on activated
        /// </summary>
        /// <returns>task</returns>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            // Reloads only if the constructor or Invalidate marked the data stale since the last
            // load; other activations only run the base logic.
            if (_reloadData)
            {
                await ReloadData();
            }
        }

        /// <summary>
        /// Updates some entities
        /// </summary>
        /// <param name="productionOrder">production order</param>
        /// <param name="lotCompositionRows">lot composition</param>
        public void UpdateEntity(Domain.DomainObjects.Procision.ProductionOrder productionOrder,
            ProductionOrderNutrientControlLotCompositionRowCollection lotCompositionRows)
        {
            ProductionOrder    = productionOrder;
            LotCompositionRows = lotCompositionRows;

            // The old context's expressions are read before CreateAnalysisContext replaces
            // AnalysisContext, so the new grid keeps the same item source, filter and sequencer;
            // with no prior context all three are null.
            Expression<Func<IEnumerable<ProductionOrderAnalysisRow>>> dynamicAnalysisRows = AnalysisContext?.DynamicItems;
            Expression<Func<INorrorelFilter>>                            dynamicAnalysisFilter     = AnalysisContext?.DynamicFixedFilter;
            Expression<Func<INorrorelSequencer>>                         dynamicAnalysisSequencer  = AnalysisContext?.DynamicSequencer;
            CreateAnalysisContext(dynamicAnalysisRows, dynamicAnalysisFilter, dynamicAnalysisSequencer);

            Expression<Func<INorrorelFilter>> dynamicLotCompositionFilter = LotCompositionContext?.DynamicFixedFilter;
            // UpdateEntity does not call ReloadData or set _reloadData, so the new lot rows get
            // nutrient values only through a later selection change, Invalidate or reload.
            CreateConsolidatedLotCompositionContext(dynamicLotCompositionFilter);
        }

        /// <summary>
        /// Invalidates data
        /// </summary>
        /// <param name="nutrientControlValues"> Contribution values </param>
        /// <returns> Task</returns>
        public async Task Invalidate(List<ProductionOrderNutrientControlConsolidatedCompositionAnalysisValue>
                                         nutrientControlValues)
        {
            _nutrientControlValues = nutrientControlValues;
            
            // An active view reloads now; an inactive one only sets the flag, so the reload waits
            // until OnActivated.
            if (IsActive)
            {
                await ReloadData();
            }
            else
            {
                _reloadData = true;
            }
        }
        
        /// <summary>
        /// Reloads data
        /// </summary>
        /// <returns> Task</returns>
        public async Task ReloadData()
        {
            // The flag is cleared first so that a later activation does not repeat this load.
            _reloadData = false;
            ProductionOrderAnalysisRow selectedItem = AnalysisContext?.SelectedItem;

            // With no selection, the first row of the DynamicItems expression becomes the
            // selection; the expression is compiled and invoked on every such reload. A null
            // DynamicItems or an empty sequence leaves selectedItem null.
            if (selectedItem is null && AnalysisContext is not null)
            {
                selectedItem = AnalysisContext.DynamicItems?.Compile().Invoke().FirstOrDefault();
                AnalysisContext.SelectedItem = selectedItem;
            }
            
            // A null selectedItem, including when AnalysisContext is null, makes SelectNutrient
            // return without touching the header or the lot rows.
            await SelectNutrient(selectedItem);
        }

        private  void CreateAnalysisContext(Expression<Func<IEnumerable<ProductionOrderAnalysisRow>>> dynamicAnalysisRows,
                                                 Expression<Func<INorrorelFilter>>                       dynamicAnalysisFilter,
                                                 Expression<Func<INorrorelSequencer>>                    dynamicAnalysisSequencer)
        {
            // Properties passed with the two value-column decorators as the properties to watch,
            // since the restriction markers depend on limits, targets and equation-derived values
            // as well as on the shown value.
            Expression<Func<ProductionOrderAnalysisRow, object>>[] analysisPropertiesToWatch =
                {
                    (x => x.VisualMinimum),
                    (x => x.VisualMaximum),
                    (x => x.VisualLowerLimit),
                    (x => x.VisualUpperLimit),
                    (x => x.VisualTarget),
                    (x => x.DisplayValueOnType),
                    (x => x.CalculatedDisplayValueOnType),
                    (x => x.MinimumFromEquation),
                    (x => x.MaximumFromEquation),
                    (x => x.LowerLimitFromEquation),
                    (x => x.UpperLimitFromEquation),
                    (x => x.TargetFromEquation),
                    (x => x.SupplyFromEquation)
                };

            NorrorelGridContext<ProductionOrderAnalysisRow> productionOrderLotAnalysis = new NorrorelGridContext<ProductionOrderAnalysisRow>();

            // Label columns dereference Nutrient, Unit and NutrientValueType on each row; the
            // extended description column is added hidden.
            productionOrderLotAnalysis.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Code, x => x.Nutrient.Code);
            productionOrderLotAnalysis.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Descr, x => x.Nutrient.DescriptionText);
            productionOrderLotAnalysis.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.ExtDescr, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
            productionOrderLotAnalysis.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Unit, x =>x.Unit.DescriptionOrNoDescription);
            productionOrderLotAnalysis.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Type, x =>x.NutrientValueType.DisplayValue);

            // POValue shows CalculatedDisplayValueOnType and POValueStar shows
            // DisplayValueOnType.Value. Each gets restriction markers under its own field name,
            // and its decimals come per row from NumberOfDecimals.
            productionOrderLotAnalysis.AddFieldNumeric(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.POValue, x => x.CalculatedDisplayValueOnType, false, x => x.NumberOfDecimals)
                                      .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderAnalysisRow.CalculatedDisplayValueOnType)), analysisPropertiesToWatch);
            productionOrderLotAnalysis.AddFieldNumeric(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.POValueStar, x => x.DisplayValueOnType.Value, false, x => x.NumberOfDecimals)
                                      .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderAnalysisRow.DisplayValueOnType)), analysisPropertiesToWatch);

            // The product value column shows an equation icon when the product value came from an
            // equation; no watched properties are given for it.
            productionOrderLotAnalysis.AddFieldNumeric(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.ProductValue, x => x.ProductDisplayValueOnType, false, x => x.NumberOfDecimals)
                                      .WithDecorator(ProductCalculatedDisplayValueDecorator);

            // Selection changes in this grid run SelectNutrient, which refills the lot rows for
            // the newly chosen nutrient.
            productionOrderLotAnalysis.SelectedItemChanged = SelectNutrient;
            // The selection is cleared and then seeded with the constructor's row, if any, so each
            // rebuilt context starts from that same row.
            productionOrderLotAnalysis.SelectedItems.Clear();
            if (_selectedItem is not null)
            {
                productionOrderLotAnalysis.SelectedItems.Add(_selectedItem);
                productionOrderLotAnalysis.SelectedItem = _selectedItem;
            }

            productionOrderLotAnalysis.HideEntitiesBlockedBySecurity = true;
            productionOrderLotAnalysis.EnableCustomRowColoring = true;
            // Grid settings are fetched with a key built from the analysis grid setting key and
            // the order's TemplateId.
            productionOrderLotAnalysis.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.ProductionOrder_NutrientControlAnalysis_Analysis_Grid, ProductionOrder.TemplateId));
            // The expressions are stored as given; ReloadData later compiles DynamicItems to pick
            // a default row when nothing is selected.
            productionOrderLotAnalysis.DynamicItems      = dynamicAnalysisRows;
            productionOrderLotAnalysis.DynamicFixedFilter = dynamicAnalysisFilter;
            productionOrderLotAnalysis.DynamicSequencer   = dynamicAnalysisSequencer;

            AnalysisContext = productionOrderLotAnalysis;
        }

        /// <summary>
        /// Builds restriction markers for an analysis value cell from the row's visual minimum,
        /// maximum, limits and the equation-derived values; fieldName tells the shared decorator
        /// which column is being drawn.
        /// </summary>
        private static NorrorelGridCellDecoration AnalysisRestrictionsDecorator(RowCellValue x,
                                                                             string        fieldName)
        {
            // The cast throws InvalidCastException if the cell's row is not a
            // ProductionOrderAnalysisRow.
            ProductionOrderAnalysisRow row = (ProductionOrderAnalysisRow)x.CurrentRow;

            return
                CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName,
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
        /// Adds the equation icon only when ProductCalculatedDisplayValueOnType is true; null
        /// counts as false through GetValueOrDefault and gives an empty decoration.
        /// </summary>
        private static NorrorelGridCellDecoration ProductCalculatedDisplayValueDecorator(RowCellValue x)
        {
            NorrorelGridCellDecoration productCalculatedDisplayValueDecorator = new NorrorelGridCellDecoration();

            if (((ProductionOrderAnalysisRow)x.CurrentRow).ProductCalculatedDisplayValueOnType.GetValueOrDefault())
            {
                productCalculatedDisplayValueDecorator.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation,
                                                                                   BestmixToken
                                                                                       .ErrMsg_CalculatedByEquation));
            }

            return productCalculatedDisplayValueDecorator;
        }

        /// <summary>
        /// All work is synchronous and a completed task is returned, so the method fits the grid's
        /// SelectedItemChanged callback and ReloadData's await.
        /// </summary>
        private Task SelectNutrient(ProductionOrderAnalysisRow analysisRow)
        {
            if (analysisRow is not null)
            {
                double? displayValue = analysisRow.DisplayValueOnType?.Value;
                // The header value is DisplayValueOnType rounded by the Round extension to the
                // row's NumberOfDecimals; the lot contributions below use the unrounded
                // displayValue.
                double? formattedValue =
                    ((double?)displayValue).Round(analysisRow.NumberOfDecimals);
                string unit = analysisRow.Unit.DescriptionOrNoDescription;

                // Example: nutrient "Protein", rounded value 12.35, unit "%" gives "Protein (12.35
                // %)". With no display value the bracket is empty and the text is "Protein " with
                // a trailing space.
                CompositionHeader = NorrorelTranslateToken.FromText(
                    $"{analysisRow.Nutrient.DisplayValue} {(formattedValue.HasValue ? $"({formattedValue} {unit})" : "")}");

                // Lot values are written only when both the values list and the lot rows exist;
                // otherwise only the header changes and the lot rows keep the values of the
                // previous nutrient.
                if (_nutrientControlValues is not null && LotCompositionRows is not null)
                {
                    // Pairs each lot entry with its analysis items for the selected nutrient and
                    // keys them by LotId. ToDictionary throws ArgumentException if a LotId appears
                    // twice, for example when one entry lists the nutrient twice or two entries
                    // share a lot.
                    Dictionary<int, NutrientControlNutrientValue> lotNutrientControlValues =
                        _nutrientControlValues
                            .SelectMany(x => x.Analysis.Where(y => y.NutrientId == analysisRow.NutrientId),
                                        (x, y) => (x, y)).ToDictionary(x => x.x.LotId, x => x.y);

                    foreach (ProductionOrderNutrientControlLotCompositionRow row in LotCompositionRows)
                    {
                        // Lot rows are matched by row.Id against LotId; an unmatched row gets a
                        // null value, so its analysis and contributions become null and its enzyme
                        // flag false.
                        lotNutrientControlValues.TryGetValue(row.Id, out NutrientControlNutrientValue value);

                        // The analysis column takes the value variant that matches the selected
                        // row's value type: absolute, on product, on dry matter or on reference
                        // nutrient. Any other type, OnVolume included, yields null.
                        row.VisualAnalysis = analysisRow.NutrientValueType ==
                                             BestmixFormulaNutrientValueType.Absolute
                                                 ? value?.DisplayValueAbsolute
                                                 : analysisRow.NutrientValueType ==
                                                   BestmixFormulaNutrientValueType.OnProduct
                                                     ? value?.DisplayValueOnProduct
                                                     : analysisRow.NutrientValueType ==
                                                       BestmixFormulaNutrientValueType.OnDM
                                                         ? value?.DisplayValueOnDryMatter
                                                         : analysisRow.NutrientValueType ==
                                                           BestmixFormulaNutrientValueType.OnRef
                                                             ? value?.DisplayValueOnReferenceNutrient
                                                             : null;
                        // ContributionPercentage is a fraction. With 0.25 and a display value of
                        // 40, the percentage column shows 25 and the absolute column 0.25 × 40 =
                        // 10. Both are null for OnVolume or without a lot value, and the absolute
                        // one also when displayValue is null.
                        row.VisualContributionPercentage =
                            analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnVolume
                                ? null
                                : value?.ContributionPercentage * 100;
                        row.VisualContributionAbsolute =
                            analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnVolume
                                ? null
                                : value?.ContributionPercentage * displayValue;
                        // A missing lot value counts as not influenced, which clears the yellow
                        // marker of IngredientAnalysisDecorator.
                        row.IsInfluencedByEnzyme = value?.IsInfluencedByEnzyme ?? false;
                    }
                }
            }

            return Task.CompletedTask;
        }

        private void CreateConsolidatedLotCompositionContext(
            Expression<Func<INorrorelFilter>> dynamicLotCompositionFilter)
        {
            // Three watch lists, one per restricted column: ingredient percentage limits, material
            // quantity limits and per-batch quantity limits, each paired with the value it bounds.
            Expression<Func<ProductionOrderNutrientControlLotCompositionRow, object>>[]
                ingredientPropertiesToWatch =
                    {
                        (x => x.VisualMinimum),
                        (x => x.VisualMaximum),
                        (x => x.VisualAmountPercentage)
                    },

                materialPropertiesToWatch =
                    {
                        (x => x.VisualMinimumQuantity),
                        (x => x.VisualMaximumQuantity),
                        (x => x.AllocatedQuantity)
                    },

                batchPropertiesToWatch =
                    {
                        (x => x.VisualMinimumBatch),
                        (x => x.VisualMaximumBatch),
                        (x => x.QuantityPerBatch)
                    };

           
            // Code is a text field and the descriptions are labels; the extended descriptions of
            // the lot and of the linked material are added hidden.
            NorrorelGridContext<ProductionOrderNutrientControlLotCompositionRow> productionOrderLotComposition = new NorrorelGridContext<ProductionOrderNutrientControlLotCompositionRow>();            productionOrderLotComposition.AddFieldText(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Code, x => x.Code, false, null, null);
            productionOrderLotComposition.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Descr, x => x.DescriptionText);
            productionOrderLotComposition.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.ExtDescr, x => x.ExtendedDescriptionText).WithIsVisible(false);
            // The percentage column passes the literal field name VisualAmountOnType to
            // MaterialRestrictionsDecorator, which compares VisualAmountPercentage against the
            // ingredient minimum and maximum.
            productionOrderLotComposition.AddFieldNumeric(
                                             GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Percentage, x => x.VisualAmountPercentage, false, _compositionDecimals)
                                         .WithDecorator(x
                                                            => MaterialRestrictionsDecorator(x, "VisualAmountOnType"),
                                                        ingredientPropertiesToWatch);

            // Allocated quantity and quantity per batch share one decorator that gets every
            // quantity, batch and percentage value and is told which column it draws by the field
            // name.
            productionOrderLotComposition.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.AllocatedQuantity, x => x.AllocatedQuantity, false, _compositionDecimals).WithDecorator(x => ProductionOrderRestrictionsDecorator(x, nameof(ProductionOrderNutrientControlLotCompositionRow.AllocatedQuantity)), materialPropertiesToWatch);
            productionOrderLotComposition.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.QuantityPerBatch, x => x.QuantityPerBatch, false, _compositionDecimals).WithDecorator(x => ProductionOrderRestrictionsDecorator(x, nameof(ProductionOrderNutrientControlLotCompositionRow.QuantityPerBatch)), batchPropertiesToWatch);

            productionOrderLotComposition.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialCode, x => x.LinkedMaterialCode);
            productionOrderLotComposition.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialDesc, x => x.LinkedMaterialDescription);
            productionOrderLotComposition.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialExtDesc, x => x.LinkedMaterialExtendedDescription).WithIsVisible(false);

            // The analysis cell is colored by IngredientAnalysisDecorator, with
            // IsInfluencedByEnzyme given as the watched property that SelectNutrient updates.
            productionOrderLotComposition.AddFieldNumeric(GridFieldKeys.ProductionOrderNutrientControlGridFieldKey.Analysis, x => x.VisualAnalysis, false, _compositionDecimals)
                                         .WithDecorator<ProductionOrderNutrientControlLotCompositionRow>(IngredientAnalysisDecorator, x => x.IsInfluencedByEnzyme);
            productionOrderLotComposition.AddFieldNumeric(GridFieldKeys.ProductionOrderNutrientControlGridFieldKey.ContributionAbsolute, x => x.VisualContributionAbsolute, false, _compositionDecimals);
            // The percentage contribution always shows 2 decimals, whatever _compositionDecimals
            // is.
            productionOrderLotComposition.AddFieldNumeric(GridFieldKeys.ProductionOrderNutrientControlGridFieldKey.ContributionPercentage, x => x.VisualContributionPercentage, false, 2);

            // The lambda reads the LotCompositionRows property each time it is evaluated instead
            // of holding one fixed collection.
            productionOrderLotComposition.DynamicItems = () => LotCompositionRows;
            productionOrderLotComposition.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.ProductionOrder_NutrientControlAnalysis_Lots_Grid, ProductionOrder.TemplateId));
            // The filter is the one passed in, or the previous lot context's filter when called
            // from UpdateEntity; no sequencer is set for this grid.
            productionOrderLotComposition.DynamicFixedFilter = dynamicLotCompositionFilter;
            productionOrderLotComposition.HideEntitiesBlockedBySecurity = true;
            productionOrderLotComposition.EnableCustomRowColoring       = true;
            // The lot grid is shown as a hierarchy; the analysis grid does not set this.
            productionOrderLotComposition.IsHierarchical                = true;
            // Assigning the new context raises PropertyChanged, so a binding to
            // LotCompositionContext picks up the rebuilt grid.
            LotCompositionContext                                       = productionOrderLotComposition;
        }

        /// <summary>
        /// Ingredient restriction markers use only the visual minimum, maximum and amount
        /// percentage; limits and equation values are passed as null, and errorOnRow is set.
        /// </summary>
        private static NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            ProductionOrderNutrientControlLotCompositionRow row = (ProductionOrderNutrientControlLotCompositionRow)x.CurrentRow;
            return
                CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName,
                                                                                            row.VisualMinimum,
                                                                                            row.VisualMaximum,
                                                                                            null, null,
                                                                                            row.VisualAmountPercentage,
                                                                                            row,
                                                                                            null, null, null, null,
                                                                                            null,
                                                                                            null,
                                                                                            null,
                                                                                            errorOnRow:true));
        }

        /// <summary>
        /// Hands the row's percentage, allocated quantity, quantity per batch and the quantity and
        /// batch limits to the shared production order decorator, along with the row and a final
        /// true flag.
        /// </summary>
        private static NorrorelGridCellDecoration ProductionOrderRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            ProductionOrderNutrientControlLotCompositionRow row = (ProductionOrderNutrientControlLotCompositionRow)x.CurrentRow;
            return
                CommonGridCellDecorators.ProductionOrderRestrictionsDecorator(fieldName,
                                                                              row.VisualAmountPercentage,
                                                                              row.AllocatedQuantity,
                                                                              row.QuantityPerBatch,
                                                                              row.VisualMinimumQuantity,
                                                                              row.VisualMaximumQuantity,
                                                                              row.VisualMinimumBatch,
                                                                              row.VisualMaximumBatch,
                                                                              row,
                                                                              true);
        }

        /// <summary>
        /// Returns an empty decoration unless the lot is influenced by an enzyme; then only the
        /// background color is set.
        /// </summary>
        private static NorrorelGridCellDecoration IngredientAnalysisDecorator(RowCellValue x)
        {
            ProductionOrderNutrientControlLotCompositionRow nutrientControlRow =
                (ProductionOrderNutrientControlLotCompositionRow)x.CurrentRow;
            NorrorelGridCellDecoration decorator = new NorrorelGridCellDecoration();
            // The flag is the one SelectNutrient last wrote for the selected nutrient, so the
            // marker follows the nutrient selection.
            if (nutrientControlRow.IsInfluencedByEnzyme)
            {
                decorator.BackgroundColor = BestmixColor.GridCellColorYellow;
            }

            return decorator;
        }
    }
}
