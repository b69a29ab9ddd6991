/*
 * Builds two linked grids for a formula's nutrient control: a hierarchical composition grid of
 * material rows and an analysis grid of nutrient rows. The composition grid's selection-changed
 * callback runs SelectMaterial, which finds the matching nutrient control value and writes
 * analysis, contribution and enzyme data onto every analysis row before refreshing that grid. New
 * values arrive through the constructor or Invalidate. When the view model is inactive, the reload
 * is deferred through a flag that OnActivated checks. UpdateEntity swaps in the new formula and
 * rebuilds both grid contexts from the previous contexts' row, filter and sequencer expressions,
 * so columns that depend on the formula follow it.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.NutrientControl
{
    public class FormulaNutrientControlCompositionMaterialViewModel : ViewModelBase
    {
        /// <summary>
        /// Set when values arrive while inactive, or when constructed with selected true.
        /// ReloadData clears it before doing any work.
        /// </summary>
        private bool _reloadData;
        /// <summary>
        /// Replaced as a whole by Invalidate and may be null. In that case SelectMaterial still
        /// sets the header and refreshes the grid, but leaves the analysis rows unchanged.
        /// </summary>
        private List<NutrientControlCompositionAnalysisValue> _nutrientControlValues;
        /// <summary>
        /// The row selected at construction. It is reapplied every time CreateCompositionContext
        /// runs, including from UpdateEntity, so a rebuilt grid starts with this row selected
        /// rather than the replaced context's selection.
        /// </summary>
        private readonly CompositionRow _selectedItem;
        /// <summary>
        /// Decimals for the weight, dry-matter and percentage columns. The absolute reference
        /// column always uses 4.
        /// </summary>
        private readonly int _compositionDecimals;

        public Formula Entity { get; private set; }
        public NorrorelTranslateToken AnalysisHeader { get; private set; }
        public NorrorelGridContext<CompositionRow> CompositionContext { get; private set; }
        public NorrorelGridContext<AnalysisRow> AnalysisContext { get; private set; }
        public ControlUserSetting LayoutControlUserSetting { get; set; }

        /// <summary>
        /// The order of the body matters. Entity is read by the layout key and by both context
        /// builders, and _selectedItem and _compositionDecimals must be set before
        /// CreateCompositionContext reads them.
        /// </summary>
        public FormulaNutrientControlCompositionMaterialViewModel(Formula entity,
            FormulaNutrientControlCompositionTabData compositionTabData,
            List<NutrientControlCompositionAnalysisValue> nutrientControlValues,
            int compositionDecimals,
            bool selected)
        {
            Entity = entity;
            // The layout setting key combines the mapped domain type's user-setting category with
            // the layout key name, so each formula type keeps its own layout.
            var keySettings = NorrorelUserSettingKey.GetOrCreateKey(Entity.GetMappedDomainType().UserSettingCategory, UserSettingKey.Formula_NutrientControlComposition_Layout.Name);
            LayoutControlUserSetting = this.UserSettingsService.Controls.GetOrCreateUserSetting(keySettings);
            _nutrientControlValues = nutrientControlValues;
            _selectedItem = compositionTabData.SelectedCompositionRow;
            _compositionDecimals = compositionDecimals;
            CreateCompositionContext(compositionTabData.DynamicCompositionRows, compositionTabData.DynamicCompositionFilter);
            CreateAnalysisContext(compositionTabData.DynamicAnalysisRows, compositionTabData.DynamicAnalysisFilter, compositionTabData.DynamicAnalysisSequencer);
            // A tab created as selected loads its analysis on its first activation instead of
            // during construction.
            _reloadData = selected;
        }

        /// <summary>
        /// Performs a reload deferred by the constructor or by Invalidate only after the base
        /// activation has completed.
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
        /// Both contexts are replaced, not mutated, so bindings must follow the new property
        /// values. If a context is still null, the null-conditional reads pass null expressions to
        /// the builder.
        /// </summary>
        public void UpdateEntity(Formula entity)
        {
            Entity = entity;

            var dynamicCompositionRows = CompositionContext?.DynamicItems;
            var dynamicCompositionFilter = CompositionContext?.DynamicFixedFilter;
            CreateCompositionContext(dynamicCompositionRows, dynamicCompositionFilter);

            var dynamicAnalysisRows = AnalysisContext?.DynamicItems;
            var dynamicAnalysisFilter = AnalysisContext?.DynamicFixedFilter;
            var dynamicAnalysisSequencer = AnalysisContext?.DynamicSequencer;
            CreateAnalysisContext(dynamicAnalysisRows, dynamicAnalysisFilter, dynamicAnalysisSequencer);
        }

        /// <summary>
        /// Reloads at once when the view model is active. Otherwise it only marks the data stale so
        /// that OnActivated reloads it later.
        /// </summary>
        public async Task Invalidate(List<NutrientControlCompositionAnalysisValue> nutrientControlValues)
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
        /// Keeps the current selection, or falls back to the first row the composition expression
        /// yields and selects it. If the context or its row expression is null, SelectMaterial
        /// receives null and does nothing.
        /// </summary>
        public async Task ReloadData()
        {
            _reloadData = false;
            var selectedItem = CompositionContext?.SelectedItem;
            if (selectedItem == null && CompositionContext != null)
            {
                // The expression is compiled and evaluated on every call, so the first row
                // reflects the data at that moment.
                selectedItem = CompositionContext.DynamicItems?.Compile().Invoke().FirstOrDefault();
                CompositionContext.SelectedItem = selectedItem;
            }
            await SelectMaterial(selectedItem);
        }

        /// <summary>
        /// Builds a new composition grid context. Which columns exist depends on application
        /// settings and on the current Entity, which is why UpdateEntity rebuilds it.
        /// </summary>
        private void CreateCompositionContext(Expression<System.Func<IEnumerable<CompositionRow>>> dynamicRows, Expression<System.Func<INorrorelFilter>> dynamicFilter)
        {
            NorrorelGridContext<CompositionRow> context = new NorrorelGridContext<CompositionRow>();

            ApplicationSettings applicationSettings = new ApplicationSettings(ClientContext);
            context.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
                .WithDecorator<CompositionRow>(ValueDecoratingCode);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);
            // The status column exists, hidden, when either recipe statuses or plain statuses are
            // enabled.
            if (applicationSettings.UseRecipeStatuses || applicationSettings.UseStatuses)
            {
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);
            }
            // The concentrate column appears only for formulas formulated as concentrate, and it
            // cannot be sorted.
            if (Entity.FormulateAsConcentrate)
            {
                context.AddFieldCheckBox(BestmixToken.Field_Concentrate, x => x.IsConcentrate).WithIsSortable(false);
            }

            var workingDataSet = new WorkingDataSet(ClientContext);
            // The unit description is inserted into the weight headers. A missing unit system or
            // composition unit yields an empty string instead of failing.
            string compositionUnit = workingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
            context.AddFieldNumeric(BestmixToken.Field_Weight_Unit.WithParams(compositionUnit), x => x.CompositionValue.VisualAmountAbsoluteMainFE, numberOfDecimals: _compositionDecimals);
            context.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(compositionUnit), x => x.CompositionValue.VisualAmountAbsoluteDMMainFE, numberOfDecimals: _compositionDecimals);
            context.AddFieldNumeric(BestmixToken.Field_AbsoluteRef, x => x.CompositionValue.VisualAmountAbsoluteRefMainFE, numberOfDecimals: 4);

            // Only the three headers change between batch and percentage display; the bound
            // percentage values stay the same.
            bool isBatchWeight = IsToBatchWeight();
            context.AddFieldNumeric(isBatchWeight ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage, x => x.CompositionValue.VisualAmountPercentageMainFE, numberOfDecimals: _compositionDecimals);
            context.AddFieldNumeric(isBatchWeight ? BestmixToken.Field_BatchDM : BestmixToken.Field_PercentageDM, x => x.CompositionValue.VisualAmountPercentageDMMainFE, numberOfDecimals: _compositionDecimals);
            context.AddFieldNumeric(isBatchWeight ? BestmixToken.Field_BatchRef : BestmixToken.Field_PercentageRef, x => x.CompositionValue.VisualAmountPercentageRefMainFE, numberOfDecimals: _compositionDecimals);

            context.DynamicItems = dynamicRows;
            // Absolute and percentage compositions store their grid settings under separate keys,
            // so each keeps its own column layout.
            var key = Entity.HasAbsoluteComposition ? UserSettingKey.Formula_NutrientControlComposition_AbsoluteCompositionGrid : UserSettingKey.Formula_NutrientControlComposition_PercentageCompositionGrid;
            context.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(key);
            // This callback is what links the two grids: every selection change fills the analysis
            // grid for the chosen material.
            context.SelectedItemChanged = SelectMaterial;
            // The new context starts with an empty selection, and only the construction-time row
            // is added back.
            context.SelectedItems.Clear();
            if (_selectedItem != null)
            {
                context.SelectedItems.Add(_selectedItem);
                context.SelectedItem = _selectedItem;
            }

            context.DynamicFixedFilter = dynamicFilter;
            // Hierarchical rows make the expand and collapse menu buttons meaningful. Both buttons
            // are always enabled.
            context.IsHierarchical = true;
            context.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_Expand, BestmixImage.ExpandAll, CommandBuilder.CreateAsync(ExpandAll, () => true), () => true),
                new NorrorelMenuButton(BestmixToken.Button_Collapse, BestmixImage.CollapseAll, CommandBuilder.CreateAsync(CollapseAll, () => true), () => true)
            };
            CompositionContext = context;
        }

        private Task ExpandAll()
        {
            CompositionContext.ExpandAllNodes();
            return Task.CompletedTask;
        }

        private Task CollapseAll()
        {
            CompositionContext.CollapseAllNodes();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Compares by name string, so any other display type override, or none, gives percentage
        /// headers.
        /// </summary>
        private bool IsToBatchWeight()
        {
            return Entity.CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name;
        }

        /// <summary>
        /// Adds the row's image as an icon in the code cell when the row has one; otherwise the
        /// decoration is empty.
        /// </summary>
        private NorrorelGridCellDecoration ValueDecoratingCode(RowCellValue<CompositionRow> arg)
        {
            NorrorelGridCellDecoration decoration = new NorrorelGridCellDecoration();
            var item = arg.CurrentRow;
            if (item.Image != null)
            {
                decoration.Icons.Add(new NorrorelGridIcon(item.Image));
            }
            return decoration;
        }

        /// <summary>
        /// Sets the header to "code - description" and then fills each analysis row from the
        /// nutrient control value matching the row's parent formula id, material id and concentrate
        /// flag. Nothing happens for a null row or when the analysis row expression is null.
        /// </summary>
        private Task SelectMaterial(CompositionRow arg)
        {
            if (arg != null)
            {
                if (AnalysisContext?.DynamicItems != null)
                {
                    AnalysisHeader = NorrorelTranslateToken.FromText($"{arg.Material.Code} - {arg.Material.DescriptionOrNoDescription}");
                    if (_nutrientControlValues != null)
                    {
                        var formulaTypedId = arg.ParentFormulaTypedId;
                        // Without a match, an empty analysis is used, so every row is overwritten
                        // with nulls and false instead of keeping another material's numbers.
                        var materialFormulateData = _nutrientControlValues.FirstOrDefault(x => x.FormulaTypedId == formulaTypedId &&
                                                                                               x.MaterialTypedId == arg.MaterialTypedId &&
                                                                                               x.IsConcentrate == arg.IsConcentrate) ?? new NutrientControlCompositionAnalysisValue { Analysis = new List<NutrientControlNutrientValue>() };
                        // ToDictionary throws if one value contains the same NutrientId twice.
                        var nutrientValueDictionary = materialFormulateData.Analysis.ToDictionary(x => x.NutrientId);

                        foreach (var analysisRow in AnalysisContext.DynamicItems.Compile().Invoke())
                        {
                            // A nutrient that is missing from the dictionary leaves nutrientValue
                            // null, so every computed field for that row becomes null.
                            nutrientValueDictionary.TryGetValue(analysisRow.NutrientId, out var nutrientValue);
                            // The display value is chosen by the row's value type. Any other type,
                            // including OnVolume, gets null.
                            analysisRow.VisualAnalysis = analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.Absolute ? nutrientValue?.DisplayValueAbsolute :
                                                         analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnProduct ? nutrientValue?.DisplayValueOnProduct :
                                                         analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnDM ? nutrientValue?.DisplayValueOnDryMatter :
                                                         analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnRef ? nutrientValue?.DisplayValueOnReferenceNutrient : null;
                            // ContributionPercentage is stored as a fraction. For example, 0.25 is
                            // shown as 25, and with a DisplayValueOnType value of 12 the absolute
                            // contribution is 0.25 × 12 = 3. OnVolume rows get null in both
                            // columns.
                            analysisRow.VisualContributionPercentage = analysisRow.NutrientValueType != BestmixFormulaNutrientValueType.OnVolume ? nutrientValue?.ContributionPercentage * 100 : null;
                            analysisRow.VisualContributionAbsolute = analysisRow.NutrientValueType != BestmixFormulaNutrientValueType.OnVolume ? nutrientValue?.ContributionPercentage * analysisRow.DisplayValueOnType?.Value : null;
                            analysisRow.IsInfluencedByEnzyme = nutrientValue?.IsInfluencedByEnzyme ?? false;

                        }
                    }
                    // Repaints the analysis grid even when no values were written, so the new
                    // header and any changes appear together.
                    AnalysisContext.RefreshData();
                }
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Builds a new analysis grid context. Most numeric columns take their decimals from each
        /// row's NumberOfDecimals, while contribution percentage uses 2.
        /// </summary>
        private void CreateAnalysisContext(Expression<System.Func<IEnumerable<AnalysisRow>>> dynamicAnalysisRows, Expression<System.Func<INorrorelFilter>> dynamicAnalysisFilter, Expression<System.Func<INorrorelSequencer>> dynamicAnalysisSequencer)
        {
            NorrorelGridContext<AnalysisRow> context = new NorrorelGridContext<AnalysisRow>();
            // Lists the properties that the Value column's decoration depends on, and is passed
            // along with that decorator.
            Expression<System.Func<AnalysisRow, object>>[] decoratingFields = { x => x.CalculatedDisplayValueOnType, x => x.AnalysisValue.SupplyFromEquation };
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixToken.Field_ConstraintType, x => x.NutrientValueType.DisplayValue);
            // The analysis cell's decoration is tied to IsInfluencedByEnzyme, which SelectMaterial
            // sets for each row.
            context.AddFieldNumeric(BestmixToken.Field_Analysis, x => x.VisualAnalysis, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithDecorator<AnalysisRow>(IngredientAnalysisDecorator, x => x.IsInfluencedByEnzyme);
            context.AddFieldNumeric(BestmixToken.Field_ContributionAbsolute, x => x.VisualContributionAbsolute, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
            context.AddFieldNumeric(BestmixToken.Field_ContributionPercentage, x => x.VisualContributionPercentage, numberOfDecimals: 2);
            context.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.CalculatedDisplayValueOnType, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithDecorator(x => FormulaAnalysisDecorator(x, nameof(AnalysisRow.CalculatedDisplayValueOnType)), decoratingFields);
            context.AddFieldNumeric(BestmixToken.Field_ValueCalculated, x => x.DisplayValueOnType.Value, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);

            context.DynamicItems = dynamicAnalysisRows;
            context.DynamicSequencer = dynamicAnalysisSequencer;
            context.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_NutrientControlComposition_AnalysisGrid);
            context.DynamicFixedFilter = dynamicAnalysisFilter;
            AnalysisContext = context;
        }

        /// <summary>
        /// Gives the analysis cell a yellow background when the row's value is influenced by an
        /// enzyme; otherwise it returns an empty decoration.
        /// </summary>
        private NorrorelGridCellDecoration IngredientAnalysisDecorator(RowCellValue x)
        {
            AnalysisRow row = (AnalysisRow)x.CurrentRow;
            NorrorelGridCellDecoration decoration = new NorrorelGridCellDecoration();
            if (row.IsInfluencedByEnzyme)
            {
                decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
            }
            return decoration;
        }

        private NorrorelGridCellDecoration FormulaAnalysisDecorator(RowCellValue x, string fieldName)
        {
            AnalysisRow row = (AnalysisRow)x.CurrentRow;
            NorrorelGridCellDecoration decoration = new NorrorelGridCellDecoration();
            // SupplyFromEquation is compared with true, so a null counts as not from an equation.
            // The icon also requires the Value field and a row that does not allow manual
            // analysis.
            if (row.AnalysisValue.SupplyFromEquation == true && fieldName == nameof(AnalysisRow.CalculatedDisplayValueOnType) && !row.AllowManualAnalysis)
            {
                decoration.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));
            }
            return decoration;
        }
    }
}
