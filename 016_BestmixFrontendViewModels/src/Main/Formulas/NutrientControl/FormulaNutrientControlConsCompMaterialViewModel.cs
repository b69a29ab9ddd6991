/*
 * Shows a formula's consolidated composition as two linked grids: one row per material, and an
 * analysis grid with nutrient values and contributions for the selected material. The constructor
 * builds both grid contexts from the tab data's row, filter and sequencer expressions. It also
 * records whether loading must wait until the view is activated. Choosing a material row runs
 * SelectMaterial, which finds that material's nutrient control values, writes them into the
 * analysis rows and refreshes that grid. Invalidate swaps in new values and either reloads at once
 * or defers to OnActivated through the _reloadData flag.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.NutrientControl
{
    public class FormulaNutrientControlConsCompMaterialViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Pending-reload flag: set by the constructor's selected argument or by Invalidate while
        /// inactive, read by OnActivated, and cleared as the first step of ReloadData.
        /// </summary>
        private bool _reloadData;
        /// <summary>
        /// Per-material analysis values, matched in SelectMaterial on both MaterialId and
        /// IsConcentrate; when null, SelectMaterial leaves the analysis rows untouched but still
        /// refreshes the grid.
        /// </summary>
        private List<NutrientControlConsCompAnalysisValue> _nutrientControlValues;
        /// <summary>
        /// Row preselected whenever a material grid context is built; because it is readonly, every
        /// rebuild through UpdateEntity reselects this same row rather than the user's latest
        /// choice.
        /// </summary>
        private readonly ConsolidatedCompositionRow _selectedItem;
        /// <summary>
        /// Decimal places for the weight and percentage columns of the material grid.
        /// </summary>
        private readonly int _compositionDecimals;

        #endregion

        #region Properties

        public Formula Entity { get; private set; }

        public NorrorelTranslateToken AnalysisHeader { get; private set; }

        public NorrorelGridContext<ConsolidatedCompositionRow> ConsolidatedCompositionContext { get; private set; }

        public NorrorelGridContext<AnalysisRow> AnalysisContext { get; private set; }

        public ControlUserSetting LayoutControlUserSetting { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Order matters here: Entity must be set before the user setting and the material grid are
        /// created, because both read its flags. _selectedItem and _compositionDecimals must also
        /// be set before CreateConsolidatedCompositionContext uses them. No data is loaded in the
        /// constructor; a true selected only marks it for the first activation.
        /// </summary>
        public FormulaNutrientControlConsCompMaterialViewModel(Formula entity, FormulaNutrientControlConsolidatedCompositionTabData consolidatedCompositionTabData, List<NutrientControlConsCompAnalysisValue> nutrientControlValues, int compositionDecimals, bool selected)
        {
            Entity = entity;
            LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(Entity.GetMappedDomainType().UserSettingCategory, UserSettingKey.Formula_NutrientControlConsolidatedComposition_MaterialView_Layout.Name));
            _nutrientControlValues = nutrientControlValues;
            _selectedItem = consolidatedCompositionTabData.SelectedConsolidatedCompositionRow;
            _compositionDecimals = compositionDecimals;
            CreateConsolidatedCompositionContext(consolidatedCompositionTabData.DynamicConsolidatedCompositionRows, consolidatedCompositionTabData.DynamicConsolidatedCompositionFilter);
            // The analysis context is created second, so any call to SelectMaterial made earlier
            // returns without effect, since AnalysisContext is still null.
            CreateAnalysisContext(consolidatedCompositionTabData.DynamicAnalysisRows, consolidatedCompositionTabData.DynamicAnalysisFilter, consolidatedCompositionTabData.DynamicAnalysisSequencer);
            _reloadData = selected;
        }

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// The base activation runs first, so IsActive is settled before a deferred reload fills
        /// the analysis grid.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();
            if (_reloadData)
            {
                await ReloadData();
            }
        }

        /// <summary>
        /// The columns depend on Entity flags such as FormulateAsConcentrate,
        /// HasAbsoluteComposition, the reference nutrient and the display type. Both contexts are
        /// therefore rebuilt rather than patched, and the old row, filter and sequencer expressions
        /// are carried over. A null context passes null expressions on. The analysis rows are not
        /// refilled here.
        /// </summary>
        public void UpdateEntity(Formula entity)
        {
            Entity = entity;
            var dynamicItems = ConsolidatedCompositionContext?.DynamicItems;
            var dynamicFilter = ConsolidatedCompositionContext?.DynamicFixedFilter;
            CreateConsolidatedCompositionContext(dynamicItems, dynamicFilter);
            var analysisDynamicItems = AnalysisContext?.DynamicItems;
            var analysisDynamicFilter = AnalysisContext?.DynamicFixedFilter;
            var analysisDynamicSequencer = AnalysisContext?.DynamicSequencer;
            CreateAnalysisContext(analysisDynamicItems, analysisDynamicFilter, analysisDynamicSequencer);
        }

        /// <summary>
        /// When the view is active the new values are shown at once; otherwise only the flag is
        /// set, and the next OnActivated reloads them.
        /// </summary>
        public async Task Invalidate(List<NutrientControlConsCompAnalysisValue> nutrientControlValues)
        {
            _nutrientControlValues = nutrientControlValues;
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
        /// If no material is selected, the first row produced by compiling and invoking the
        /// DynamicItems expression becomes the selection. For example, with rows A and B and
        /// nothing selected, A is selected and its analysis is shown. With no rows or no context,
        /// selectedItem stays null and SelectMaterial does nothing.
        /// </summary>
        public async Task ReloadData()
        {
            _reloadData = false;
            var selectedItem = ConsolidatedCompositionContext?.SelectedItem;
            if (selectedItem == null && ConsolidatedCompositionContext != null)
            {
                selectedItem = ConsolidatedCompositionContext.DynamicItems?.Compile().Invoke().FirstOrDefault();
                ConsolidatedCompositionContext.SelectedItem = selectedItem;
            }

            await SelectMaterial(selectedItem);
        }

        #endregion

        #region Private

        /// <summary>
        /// Builds the material grid's columns in a fixed order. Status appears only when statuses
        /// are enabled, and the concentrate check box only for concentrate formulas. The
        /// reference-weight column appears only when the entity has a valid reference nutrient and
        /// value. The preselection and the selection hook are then wired before the context is
        /// published.
        /// </summary>
        private void CreateConsolidatedCompositionContext(Expression<Func<IEnumerable<ConsolidatedCompositionRow>>> dynamicRows, Expression<Func<INorrorelFilter>> dynamicFilter)
        {
            NorrorelGridContext<ConsolidatedCompositionRow> context = new NorrorelGridContext<ConsolidatedCompositionRow>();
            ApplicationSettings appSettings = new ApplicationSettings(ClientContext);
            context.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code, false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText)
                .WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);
            if (appSettings.UseStatuses)
            {
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription)
                    .WithIsVisible(false);
            }
            if (Entity.FormulateAsConcentrate)
            {
                context.AddFieldCheckBox(BestmixToken.Field_Concentrate, x => x.IsConcentrate, false).WithWidthInPixels(30)
                    .WithIsSortable(false);
            }
            WorkingDataSet workingDataSet = new WorkingDataSet(ClientContext);
            // If the unit system or its composition unit is missing, the weight headers are built
            // with an empty unit name instead of failing.
            var weightUnitName = workingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
            context.AddFieldNumeric(BestmixToken.Field_Weight_Unit.WithParams(weightUnitName), x => x.VisualAmountAbsolute, false, _compositionDecimals);
            context.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(weightUnitName), x => x.VisualAmountAbsoluteDM, false, _compositionDecimals);
            if (Entity.HasValidReferenceNutrientAndValue)
            {
                var value = Entity.ReferenceNutrientAnalysisValue;
                // The reference column's decimals come from the nutrient's formatter, absolute or
                // weight-based to match the composition type; a missing formatter yields null
                // decimals.
                var refDecimals = Entity.HasAbsoluteComposition ? value?.NutrientDisplayFormatter?.AbsoluteNumberOfDecimals : value?.NutrientDisplayFormatter?.WeightBaseNumberOfDecimals;
                context.AddFieldNumeric(BestmixToken.Field_AbsoluteRef, x => x.VisualAmountAbsoluteRef, false, refDecimals);
            }
            // Batch-weight display only swaps the headers of the three percentage columns; the
            // bound values stay the same.
            var onBatchWeight = Entity.CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name;
            context.AddFieldNumeric(onBatchWeight ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage, x => x.VisualAmountPercentage, false, _compositionDecimals);
            context.AddFieldNumeric(onBatchWeight ? BestmixToken.Field_BatchDM : BestmixToken.Field_PercentageDM, x => x.VisualAmountPercentageDM, false, _compositionDecimals);
            context.AddFieldNumeric(onBatchWeight ? BestmixToken.Field_BatchRef : BestmixToken.Field_PercentageRef, x => x.VisualAmountPercentageRef, false, _compositionDecimals);
            // Absolute and percentage compositions keep separate grid layouts because their column
            // sets differ.
            var gridUserSettingKey = Entity.HasAbsoluteComposition ? UserSettingKey.Formula_NutrientControlConsolidatedComposition_MaterialView_AbsoluteCompositionGrid : UserSettingKey.Formula_NutrientControlConsolidatedComposition_MaterialView_PercentageCompositionGrid;
            context.UserSettings = (Norrorel.Framework.UserSettings.Controls.IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(gridUserSettingKey);
            context.DynamicItems = dynamicRows;
            context.DynamicFixedFilter = dynamicFilter;
            // Every selection change in this grid refills the analysis grid through
            // SelectMaterial.
            context.SelectedItemChanged = SelectMaterial;
            // The selection list is cleared first, so a rebuilt context holds at most the one
            // preselected row.
            context.SelectedItems.Clear();
            if (_selectedItem != null)
            {
                context.SelectedItems.Add(_selectedItem);
                context.SelectedItem = _selectedItem;
            }
            ConsolidatedCompositionContext = context;
        }

        /// <summary>
        /// Does nothing without a material or without analysis rows. The header reads as the
        /// ingredient code, a dash and its description. A material with no stored values gets an
        /// empty analysis, so every analysis row receives null values rather than keeping the
        /// previous material's.
        /// </summary>
        private async Task SelectMaterial(ConsolidatedCompositionRow arg)
        {
            if (arg != null && AnalysisContext?.DynamicItems != null)
            {
                AnalysisHeader = NorrorelTranslateToken.FromText(new string[] { $"{arg.Ingredient.Code} - {arg.Ingredient.DescriptionOrNoDescription}" });
                if (_nutrientControlValues != null)
                {
                    // The concentrate flag is part of the key, so the same material can carry
                    // separate values as a concentrate and as a regular ingredient.
                    var nutrientControlValue = _nutrientControlValues.FirstOrDefault(x => x.MaterialId == arg.MaterialId && x.IsConcentrate == arg.IsConcentrate);
                    if (nutrientControlValue == null)
                    {
                        nutrientControlValue = new NutrientControlConsCompAnalysisValue
                        {
                            Analysis = new List<NutrientControlNutrientValue>()
                        };
                    }
                    // ToDictionary throws if the analysis holds the same NutrientId twice.
                    var dictionary = nutrientControlValue.Analysis.ToDictionary(x => x.NutrientId);
                    foreach (var analysisRow in AnalysisContext.DynamicItems.Compile().Invoke())
                    {
                        // A nutrient missing from the material's analysis leaves coRow null, which
                        // blanks every visual value of that row below.
                        dictionary.TryGetValue(analysisRow.NutrientId, out var coRow);
                        // The displayed value follows the row's constraint type; any type other
                        // than the four listed gets null.
                        analysisRow.VisualAnalysis = analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.Absolute ? coRow?.DisplayValueAbsolute
                            : analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnProduct ? coRow?.DisplayValueOnProduct
                            : analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnDM ? coRow?.DisplayValueOnDryMatter
                            : analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnRef ? coRow?.DisplayValueOnReferenceNutrient
                            : null;
                        // ContributionPercentage holds a fraction: 0.25 is shown as 25. The
                        // absolute contribution scales the row's own value, so 0.25 of 8 gives 2.
                        // OnVolume rows get null in both columns.
                        analysisRow.VisualContributionPercentage = analysisRow.NutrientValueType != BestmixFormulaNutrientValueType.OnVolume ? coRow?.ContributionPercentage * 100 : null;
                        analysisRow.VisualContributionAbsolute = analysisRow.NutrientValueType != BestmixFormulaNutrientValueType.OnVolume ? coRow?.ContributionPercentage * analysisRow.DisplayValueOnType?.Value : null;
                        analysisRow.IsInfluencedByEnzyme = coRow?.IsInfluencedByEnzyme ?? false;
                    }
                }
                await Task.FromResult(true);
                // The rows were changed in place, so the grid must be refreshed to show the new
                // values.
                AnalysisContext.RefreshData();
            }
        }

        /// <summary>
        /// Builds the nutrient grid. The analysis and contribution columns are filled by
        /// SelectMaterial, while the value columns come from the rows themselves. Decimals follow
        /// each row's NumberOfDecimals, except the contribution percentage, which always uses two.
        /// </summary>
        private void CreateAnalysisContext(Expression<Func<IEnumerable<AnalysisRow>>> dynamicAnalysisRows, Expression<Func<INorrorelFilter>> dynamicAnalysisFilter, Expression<Func<INorrorelSequencer>> dynamicAnalysisSequencer)
        {
            NorrorelGridContext<AnalysisRow> context = new NorrorelGridContext<AnalysisRow>();
            // The two properties the Value column's decorator relies on, handed to WithDecorator
            // together with it.
            var onTypeFieldNames = new Expression<Func<AnalysisRow, object>>[]
            {
                x => x.CalculatedDisplayValueOnType,
                x => x.AnalysisValue.SupplyFromEquation,
            };
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText)
                .WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixToken.Field_ConstraintType, x => x.NutrientValueType.DisplayValue);
            // Analysis cells for nutrients influenced by an enzyme get highlighted by
            // IngredientAnalysisDecorator.
            context.AddFieldNumeric(BestmixToken.Field_Analysis, x => x.VisualAnalysis, false, x => x.NumberOfDecimals)
                .WithDecorator<AnalysisRow>(IngredientAnalysisDecorator, x => x.IsInfluencedByEnzyme);
            context.AddFieldNumeric(BestmixToken.Field_ContributionAbsolute, x => x.VisualContributionAbsolute, false, x => x.NumberOfDecimals);
            context.AddFieldNumeric(BestmixToken.Field_ContributionPercentage, x => x.VisualContributionPercentage, false, 2);
            context.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.CalculatedDisplayValueOnType, false, x => x.NumberOfDecimals)
                .WithDecorator(x => FormulaAnalysisDecorator(x, nameof(AnalysisRow.CalculatedDisplayValueOnType)), onTypeFieldNames);
            context.AddFieldNumeric(BestmixToken.Field_ValueCalculated, x => x.DisplayValueOnType.Value, false, x => x.NumberOfDecimals);
            context.DynamicItems = dynamicAnalysisRows;
            context.DynamicSequencer = dynamicAnalysisSequencer;
            context.UserSettings = (Norrorel.Framework.UserSettings.Controls.IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_NutrientControlConsolidatedComposition_MaterialView_AnalysisGrid);
            context.DynamicFixedFilter = dynamicAnalysisFilter;
            AnalysisContext = context;
        }

        /// <summary>
        /// Yellow background for enzyme-influenced rows; other rows get an empty decoration.
        /// </summary>
        private NorrorelGridCellDecoration IngredientAnalysisDecorator(RowCellValue x)
        {
            var row = (AnalysisRow)x.CurrentRow;
            var result = new NorrorelGridCellDecoration();
            if (row.IsInfluencedByEnzyme)
            {
                result.BackgroundColor = BestmixColor.GridCellColorYellow;
            }
            return result;
        }

        /// <summary>
        /// Adds the equation icon only when the value is supplied by an equation, the cell is the
        /// calculated on-type value and manual analysis is not allowed. Comparing with true means
        /// anything other than true adds no icon.
        /// </summary>
        private NorrorelGridCellDecoration FormulaAnalysisDecorator(RowCellValue x, string fieldName)
        {
            var row = (AnalysisRow)x.CurrentRow;
            var result = new NorrorelGridCellDecoration();
            if (row.AnalysisValue.SupplyFromEquation == true && fieldName == nameof(AnalysisRow.CalculatedDisplayValueOnType) && !row.AllowManualAnalysis)
            {
                result.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));
            }
            return result;
        }

        #endregion

        #endregion
    }
}
