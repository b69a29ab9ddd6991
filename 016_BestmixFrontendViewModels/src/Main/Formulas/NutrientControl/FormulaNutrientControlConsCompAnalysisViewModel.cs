/*
 * Drives a nutrient analysis screen with two grids: one lists the formula's nutrient analysis
 * rows, the other lists the consolidated ingredient composition. Picking an analysis row, either
 * through the grid's selection callback or through ReloadData, runs SelectNutrient. SelectNutrient
 * sets a header with the nutrient name, its rounded value and its unit. It then fills each
 * composition row's analysis and contribution values from the nutrient control values, matched by
 * material id and concentrate flag. Loading is deferred: the constructor, and Invalidate while the
 * view is inactive, set a reload flag that OnViewLoaded acts on. UpdateEntity rebuilds both grids
 * for a new formula and keeps their item, filter and sequencer expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.NutrientControl
{
    public class FormulaNutrientControlConsCompAnalysisViewModel : ViewModelBase
    {
        /// <summary>
        /// Set at construction, and by Invalidate while the view is inactive. ReloadData clears it
        /// first, so one pending reload runs once on the next view load.
        /// </summary>
        private           bool                                                 _reloadData;
        /// <summary>
        /// Per-material analysis lists, replaced by Invalidate. When null, SelectNutrient still
        /// sets the header but leaves the composition rows' nutrient values untouched.
        /// </summary>
        private           List<NutrientControlConsCompAnalysisValue>           _nutrientControlValues;
        /// <summary>
        /// Analysis row chosen in the tab data at construction. Because it is readonly, each
        /// rebuild of the analysis grid seeds its selection with this row, and ReloadData falls
        /// back to it.
        /// </summary>
        private readonly  AnalysisRow                                          _selectedItem;
        /// <summary>
        /// Decimals for the composition amount and percentage columns only; the analysis and
        /// contribution columns take their decimals per row.
        /// </summary>
        private readonly  int                                                  _compositionDecimals;
        private           Formula                                              _entity;
        private           NorrorelGridContext<AnalysisRow>                        _analysisContext;
        private           NorrorelTranslateToken                                  _consolidatedCompositionHeader;
        private           NorrorelGridContext<ConsolidatedCompositionRow>         _consolidatedCompositionContext;
        private           ControlUserSetting                                   _layoutControlUserSetting;

        public Formula Entity
        {
            get => _entity;
            private set => SetField(ref _entity, value);
        }

        public NorrorelGridContext<AnalysisRow> AnalysisContext
        {
            get => _analysisContext;
            private set => SetField(ref _analysisContext, value);
        }

        public NorrorelTranslateToken ConsolidatedCompositionHeader
        {
            get => _consolidatedCompositionHeader;
            set => SetField(ref _consolidatedCompositionHeader, value);
        }

        public NorrorelGridContext<ConsolidatedCompositionRow> ConsolidatedCompositionContext
        {
            get => _consolidatedCompositionContext;
            private set => SetField(ref _consolidatedCompositionContext, value);
        }

        public ControlUserSetting LayoutControlUserSetting
        {
            get => _layoutControlUserSetting;
            set => SetField(ref _layoutControlUserSetting, value);
        }

        public FormulaNutrientControlConsCompAnalysisViewModel(Formula entity, FormulaNutrientControlConsolidatedCompositionTabData consolidatedCompositionTabData, List<NutrientControlConsCompAnalysisValue> nutrientControlValues, int compositionDecimals)
        {
            Entity        = entity;

            // The key joins the user setting category of the entity's mapped domain type with the
            // layout key name, so each category stores its own layout.
            var settingKey = NorrorelUserSettingKey.GetOrCreateKey(Entity.GetMappedDomainType().UserSettingCategory, UserSettingKey.Formula_NutrientControlConsolidatedComposition_AnalysisView_Layout.Name);
                                 LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(settingKey);
            _nutrientControlValues = nutrientControlValues;
            _selectedItem          = consolidatedCompositionTabData.SelectedAnalysisRow;
            _compositionDecimals   = compositionDecimals;

            // The analysis grid is built while ConsolidatedCompositionContext is still null, so
            // any selection callback fired during its creation finds no composition items and does
            // nothing. Values are filled later, in OnViewLoaded.
            CreateAnalysisContext(consolidatedCompositionTabData.DynamicAnalysisRows, consolidatedCompositionTabData.DynamicAnalysisFilter, consolidatedCompositionTabData.DynamicAnalysisSequencer);
            CreateConsolidatedCompositionContext(consolidatedCompositionTabData.DynamicConsolidatedCompositionRows, consolidatedCompositionTabData.DynamicConsolidatedCompositionFilter);

            _reloadData = true;
        }

        /// <inheritdoc />
        public override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();

            // Without a pending flag, a view that is shown again keeps the values from the last
            // reload.
            if (_reloadData)
            {
                await ReloadData();
            }
        }

        public void UpdateEntity(Formula entity)
        {
            // Entity must be set before the grids are rebuilt, because
            // CreateConsolidatedCompositionContext reads its concentrate, reference nutrient and
            // composition flags to choose columns.
            Entity = entity;

            // The old grids' expressions are read before they are replaced; a missing grid passes
            // nulls. Neither ReloadData nor SelectNutrient runs here, so the new composition
            // grid's nutrient values wait for the next selection or reload.
            var analysisDynamicItems      = AnalysisContext?.DynamicItems;
            var analysisDynamicFixedFilter = AnalysisContext?.DynamicFixedFilter;
            var analysisDynamicSequencer  = AnalysisContext?.DynamicSequencer;

            CreateAnalysisContext(analysisDynamicItems, analysisDynamicFixedFilter, analysisDynamicSequencer);

            var consDynamicItems         = ConsolidatedCompositionContext?.DynamicItems;
            var consDynamicFixedFilter   = ConsolidatedCompositionContext?.DynamicFixedFilter;

            CreateConsolidatedCompositionContext(consDynamicItems, consDynamicFixedFilter);
        }

        public async Task Invalidate(List<NutrientControlConsCompAnalysisValue> nutrientControlValues)
        {
            _nutrientControlValues = nutrientControlValues;

            // An active view reloads at once; otherwise the new values wait for OnViewLoaded.
            if (IsActive)
            {
                await ReloadData();
            }
            else
            {
                _reloadData = true;
            }
        }

        public async Task ReloadData()
        {
            _reloadData = false;

            // The user's current selection wins. With none, the row from the tab data is used,
            // then the first visible row. With no analysis grid the row stays null and
            // SelectNutrient does nothing.
            var analysisRow = AnalysisContext?.SelectedItem;
            if (analysisRow == null && AnalysisContext != null)
            {
                // A null VisibleItems delegate or an empty list yields null. The chosen row is
                // also written back to the grid so the selection matches what the composition grid
                // shows.
                analysisRow = _selectedItem ?? AnalysisContext.VisibleItems?.Invoke().Cast<AnalysisRow>().FirstOrDefault();
                AnalysisContext.SelectedItem = analysisRow;
            }

            await SelectNutrient(analysisRow);
        }

        private void CreateAnalysisContext(Expression<Func<IEnumerable<AnalysisRow>>> dynamicAnalysisRows, Expression<Func<INorrorelFilter>> dynamicAnalysisFilter, Expression<Func<INorrorelSequencer>> dynamicAnalysisSequencer)
        {
            var grid = new NorrorelGridContext<AnalysisRow>();

            grid.AddFieldLabel(NorrorelTranslateToken.Field_Code                   , x => x.Nutrient.Code);
            grid.AddFieldLabel(NorrorelTranslateToken.Field_Description            , x => x.Nutrient.DescriptionText);
            grid.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription    , x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
            grid.AddFieldLabel(BestmixToken.Field_Unit                          , x => x.Unit.DescriptionOrNoDescription);

            grid.AddFieldLabel(BestmixToken.Field_ConstraintType            , x => x.NutrientValueType.DisplayValue);
            // The field name passed to the decorator is what lets FormulaAnalysisDecorator
            // restrict its equation icon to this Value column.
            grid.AddFieldNumeric(NorrorelTranslateToken.Field_Value            , x => x.CalculatedDisplayValueOnType, false, x => x.NumberOfDecimals).WithDecorator<AnalysisRow>(x => FormulaAnalysisDecorator(x, nameof(AnalysisRow.CalculatedDisplayValueOnType)), x => x.CalculatedDisplayValueOnType, x => x.AnalysisValue.SupplyFromEquation);
            grid.AddFieldNumeric(BestmixToken.Field_ValueCalculated         , x => x.DisplayValueOnType.Value          , false, x => x.NumberOfDecimals);

            // Every selection change in this grid refills the composition grid through
            // SelectNutrient.
            grid.SelectedItemChanged = SelectNutrient;

            // A rebuilt grid starts on the construction-time row, or on nothing, and not on the
            // row the user had selected before.
            grid.SelectedItems.Clear();
            if (_selectedItem != null)
            {
                grid.SelectedItems.Add(_selectedItem);
                grid.SelectedItem = _selectedItem;
            }

            grid.UserSettings      = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_NutrientControlConsolidatedComposition_AnalysisView_AnalysisGrid);
            grid.DynamicItems      = dynamicAnalysisRows;
            grid.DynamicFixedFilter = dynamicAnalysisFilter;
            grid.DynamicSequencer  = dynamicAnalysisSequencer;

            AnalysisContext = grid;
        }

        private NorrorelGridCellDecoration FormulaAnalysisDecorator(RowCellValue x, string fieldName)
        {
            var analysisRow = (AnalysisRow)x.CurrentRow;
            var decorator   = new NorrorelGridCellDecoration();

            // The comparison with true treats a null supply flag as no. The icon appears only when
            // the value comes from an equation, manual analysis is not allowed and the cell is in
            // the Value column.
            if (analysisRow.AnalysisValue.SupplyFromEquation == true && fieldName == nameof(AnalysisRow.CalculatedDisplayValueOnType) && analysisRow.AllowManualAnalysis == false)
            {
                decorator.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));
            }

            return decorator;
        }

        /// <summary>
        /// Select the new analysis row, filter the ingredient rows.
        /// </summary>
        private async Task SelectNutrient(AnalysisRow analysisRow)
        {
            // With no row, or a composition grid without an item source, nothing changes, so the
            // header keeps its previous text.
            if (analysisRow != null && ConsolidatedCompositionContext?.DynamicItems != null)
            {
                var displayValue    = analysisRow.DisplayValueOnType?.Value;
                // The decimals follow the constraint type name: Absolute uses the absolute
                // decimals, OnVolume the volume base decimals, and any other type the weight base
                // decimals.
                var rounded         = displayValue.Round(analysisRow.NutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name ? analysisRow.AnalysisValue.NutrientDisplayFormatter.AbsoluteNumberOfDecimals : analysisRow.NutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name ? analysisRow.AnalysisValue.NutrientDisplayFormatter.VolumeBaseNumberOfDecimals : analysisRow.AnalysisValue.NutrientDisplayFormatter.WeightBaseNumberOfDecimals);
                var unitDescription = analysisRow.Unit.DescriptionOrNoDescription;

                ConsolidatedCompositionHeader = NorrorelTranslateToken.FromText($"{analysisRow.Nutrient.DisplayValue} ({rounded} {unitDescription})");

                if (_nutrientControlValues != null)
                {
                    // Each material's analysis list is narrowed to the selected nutrient and keyed
                    // by material id and concentrate flag. Anonymous-type keys compare by value,
                    // so the lookup below matches rows built separately. Two entries with the same
                    // key make ToDictionary throw.
                    var dictionary = _nutrientControlValues
                                     .SelectMany(x =>
                                        {
                                            return x.Analysis.Where(y => y.NutrientId == analysisRow.NutrientId);
                                        }, (recipeNutrientControlAnalysisValue, recipeNutrientControlNutrientValue) => new { recipeNutrientControlAnalysisValue, recipeNutrientControlNutrientValue })
                                     .ToDictionary(x => new { x.recipeNutrientControlAnalysisValue.MaterialId, x.recipeNutrientControlAnalysisValue.IsConcentrate }, x => x.recipeNutrientControlNutrientValue);

                    // The expression is compiled on each call, and the values are written onto the
                    // rows it returns. A row with no matching entry gets null values and no enzyme
                    // flag.
                    foreach (var item in ConsolidatedCompositionContext.DynamicItems.Compile().Invoke())
                    {
                        dictionary.TryGetValue(new { item.MaterialId, item.IsConcentrate }, out var nutrientControlNutrientValue);

                        item.NumberOfDecimals               = analysisRow.NumberOfDecimals;
                        // The shown analysis depends on the selected row's value type. OnVolume,
                        // and any type not listed, leaves the cell empty.
                        item.VisualAnalysis                 =   analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.Absolute   ? nutrientControlNutrientValue?.DisplayValueAbsolute       : 
                                                                analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnProduct  ? nutrientControlNutrientValue?.DisplayValueOnProduct      :
                                                                analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnDM       ? nutrientControlNutrientValue?.DisplayValueOnDryMatter      :
                                                                analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnRef      ? nutrientControlNutrientValue?.DisplayValueOnReferenceNutrient : (double?)null;
                        // ContributionPercentage holds a fraction. For example, a fraction of 0.25
                        // with a selected display value of 40 gives 25 in this column and 10 in
                        // the absolute contribution column. OnVolume rows show neither, and a null
                        // display value leaves the absolute contribution null.
                        item.VisualContributionPercentage   = analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnVolume ? (double?)null : nutrientControlNutrientValue?.ContributionPercentage * 100;
                        item.VisualContributionAbsolute     = analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnVolume ? (double?)null : nutrientControlNutrientValue?.ContributionPercentage * displayValue;
                        item.IsInfluencedByEnzyme           = nutrientControlNutrientValue?.IsInfluencedByEnzyme ?? false;
                    }
                }

                await Task.FromResult(true);

                // The grid has to be refreshed to show the values written onto its rows above.
                ConsolidatedCompositionContext.RefreshData();
            }
        }

        private void CreateConsolidatedCompositionContext(Expression<Func<IEnumerable<ConsolidatedCompositionRow>>> dynamicRows, Expression<Func<INorrorelFilter>> dynamicFilter)
        {
            // The columns depend on application settings and on the current Entity, which is why
            // UpdateEntity rebuilds this grid.
            var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
            var grid = new NorrorelGridContext<ConsolidatedCompositionRow>();

            grid.AddFieldText(NorrorelTranslateToken.Field_Code                    , x => x.Ingredient.Code);
            grid.AddFieldLabel(NorrorelTranslateToken.Field_Description            , x => x.MaterialDescription);
            grid.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription    , x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
            grid.AddFieldLabel(BestmixToken.Field_Customer                      , x => x.Ingredient.Customer.DescriptionOrNoDescription);
            if (applicationSettings.UseStatuses)
                grid.AddFieldLabel(BestmixToken.Field_Status                    , x => x.Ingredient.Status.DescriptionOrNoDescription).WithIsVisible(false);

            // The concentrate flag column appears only for formulas formulated as concentrate; it
            // is part of the lookup key in SelectNutrient.
            if (Entity.FormulateAsConcentrate)
                grid.AddFieldCheckBox(BestmixToken.Field_Concentrate            , x => x.IsConcentrate).WithIsSortable(false);

            var settings                = new WorkingDataSet(ClientContext);
            // The composition unit name goes into the weight column headers. It is empty when the
            // unit system or its composition unit is missing.
            var compositionDescription  = settings.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

            grid.AddFieldNumeric(BestmixToken.Field_Weight_Unit.WithParams(compositionDescription) , x => x.VisualAmountAbsolute      , numberOfDecimals: _compositionDecimals);
            grid.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(compositionDescription)      , x => x.VisualAmountAbsoluteDM    , numberOfDecimals: _compositionDecimals);

            if (Entity.HasValidReferenceNutrientAndValue)
            {
                var nutrientAnalysisValue = Entity.ReferenceNutrientAnalysisValue;
                // Absolute compositions use the reference nutrient's absolute decimals, others its
                // weight base decimals. The result is null when the analysis value or its
                // formatter is missing.
                var numberOfDecimals      = Entity.HasAbsoluteComposition ? nutrientAnalysisValue?.NutrientDisplayFormatter?.AbsoluteNumberOfDecimals : nutrientAnalysisValue?.NutrientDisplayFormatter?.WeightBaseNumberOfDecimals;
                grid.AddFieldNumeric(BestmixToken.Field_AbsoluteRef, x => x.VisualAmountAbsoluteRef, numberOfDecimals: numberOfDecimals);
            }

            // An OnBatchWeight override switches the three percentage columns to batch labels. The
            // bound values and decimals stay the same either way.
            var isPercentage = Entity.CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name;
            grid.AddFieldNumeric(isPercentage ? BestmixToken.Field_Batch        : BestmixToken.Field_Percentage   , x => x.VisualAmountPercentage   , numberOfDecimals: _compositionDecimals);
            grid.AddFieldNumeric(isPercentage ? BestmixToken.Field_BatchDM      : BestmixToken.Field_PercentageDM , x => x.VisualAmountPercentageDM , numberOfDecimals: _compositionDecimals);
            grid.AddFieldNumeric(isPercentage ? BestmixToken.Field_BatchRef     : BestmixToken.Field_PercentageRef, x => x.VisualAmountPercentageRef, numberOfDecimals: _compositionDecimals);

            // The per-row decimals come from the selected analysis row, copied in SelectNutrient.
            // Enzyme-influenced cells get the highlight from IngredientAnalysisDecorator.
            grid.AddFieldNumeric(BestmixToken.Field_Analysis                    , x => x.VisualAnalysis                     , false, x => x.NumberOfDecimals).WithDecorator<ConsolidatedCompositionRow>(IngredientAnalysisDecorator, x => x.IsInfluencedByEnzyme);
            grid.AddFieldNumeric(BestmixToken.Field_ContributionAbsolute        , x => x.VisualContributionAbsolute         , false, x => x.NumberOfDecimals);
            // The contribution percentage always shows two decimals, unlike the other nutrient
            // columns.
            grid.AddFieldNumeric(BestmixToken.Field_ContributionPercentage      , x => x.VisualContributionPercentage       , false, 2);

            // Absolute and percentage compositions keep separate stored grid settings, since their
            // column sets differ.
            var key = Entity.HasAbsoluteComposition ? UserSettingKey.Formula_NutrientControlConsolidatedComposition_AnalysisView_AbsoluteCompositionGrid : UserSettingKey.Formula_NutrientControlConsolidatedComposition_AnalysisView_PercentageCompositionGrid;
            grid.UserSettings                = UserSettingsService.Controls.GetOrCreateUserSetting(key);
            grid.DynamicItems                = dynamicRows;
            grid.DynamicFixedFilter       = dynamicFilter;

            ConsolidatedCompositionContext = grid;
        }

        private NorrorelGridCellDecoration IngredientAnalysisDecorator(RowCellValue x)
        {
            var row = (ConsolidatedCompositionRow)x.CurrentRow;
            var decorator = new NorrorelGridCellDecoration();

            // The yellow background marks analysis values flagged as influenced by an enzyme;
            // other cells keep the default look.
            if (row.IsInfluencedByEnzyme)
            {
                decorator.BackgroundColor = BestmixColor.GridCellColorYellow;
            }

            return decorator;
        }
    }
}
