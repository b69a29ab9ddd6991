/*
 * Drives the grid that shows external sum constraints per recipe in a multiblend and sends the
 * user's edits to the external-constraints controller. CreateMaterialDetailsContext lays out the
 * columns, which are bound to RecipeMultiblendExternalSumDetailPerRecipeRow. Edits to bounds,
 * constraint type and swing-active cells come back through the three edit overrides. Each of them
 * builds an event-args object keyed by FormulaTypedId and ConstraintId and awaits the controller
 * while conditional formatting is switched off. The header of the dry-matter percentage column
 * starts as NullToken in OnInitialized and is replaced by a translated token when
 * SetOtherTokensToPercentageOrBatch runs.
 */
using System;
using System.Collections.Generic;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Domain.Helpers;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using System.Linq.Expressions;
using System.Linq;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints
{
    /// <summary>
    /// Fixes the base grid's row, collection and constraint-type generics to the external sum
    /// variants and adds the column set and edit routing specific to external constraints.
    /// </summary>
    public class MultiblendExternalSumDetailPerRecipeControlViewModel
        : MultiblendMaterialsDetailPerRecipeViewModelBase<RecipeMultiblendExternalSumDetailPerRecipeRow, RecipeMultiblendExternalSumDetailPerRecipeRowCollection, BestmixFormulaExtraMaterialConstraintType>
            ,IMultiblendExternalSumDetailPerRecipeControlViewModel
    {
        /// <summary>
        /// The same controller instance is handed to the base constructor, and it is also kept here
        /// with its external-constraints type so that the external edit callbacks and the
        /// main-formula editing can reach it.
        /// </summary>
        private readonly IMultiblendExternalConstraintsController _controller;

        /// <summary>
        /// Stays null until OnInitialized assigns NullToken, and later holds whatever token
        /// SetOtherTokensToPercentageOrBatch resolves.
        /// </summary>
        private NorrorelTranslateToken? fieldPercOrBatchDMToken;

        public NorrorelTranslateToken? FieldPercOrBatchDMToken
        {
            get => fieldPercOrBatchDMToken;
            // Uses the static object.Equals, so two nulls or equal tokens count as no change and
            // no PropertyChanged is raised, which stops bound headers from refreshing for no
            // reason.
            private set
            {
                if (Equals(fieldPercOrBatchDMToken, value)) return;
                fieldPercOrBatchDMToken = value;
                OnPropertyChanged(nameof(FieldPercOrBatchDMToken));
            }
        }

        /// <summary>
        /// The swing min/max column flags are read from the controller instead of being taken as
        /// parameters, and the standardized cost column is always requested from the base.
        /// </summary>
        public MultiblendExternalSumDetailPerRecipeControlViewModel(
            IMultiblendExternalConstraintsController externalConstraintsController,
            NorrorelUserSettingKey externalSumDetailGridSettingKey,
            bool showCompareWithProductionColumns,
            bool showCompareWithPreviousSolutionColumns,
            bool calculateWithSwingConstraints,
            bool showSwingActiveColumn,
            bool showRootMinMaxColumns,
            bool rootMinMaxEditable)
            : base(
                externalConstraintsController,
                externalSumDetailGridSettingKey,
                showCompareWithProductionColumns,
                showCompareWithPreviousSolutionColumns,
                calculateWithSwingConstraints,
                showSwingActiveColumn, 
                showCompositionSwingMinConstraintColumn: externalConstraintsController.ShowCompositionSwingMinConstraintColumn,
                showCompositionSwingMaxConstraintColumn: externalConstraintsController.ShowCompositionSwingMaxConstraintColumn,
                showStandardizedCostPerUnitColumn: true,
                showRootMinMaxColumns: showRootMinMaxColumns,
                rootMinMaxEditable: rootMinMaxEditable)
        {
            _controller = externalConstraintsController;
        }


        /// <summary>
        /// The placeholder is assigned before base.OnInitialized runs, so anything that reads the
        /// property during base initialization gets NullToken rather than null.
        /// </summary>
        public override Task OnInitialized()
        {
            FieldPercOrBatchDMToken = NorrorelTranslateToken.NullToken;
            return base.OnInitialized();
        }

        /// <summary>
        /// Only the Sum kind of external material constraint enum is registered for this grid.
        /// </summary>
        protected override void RegisterFormulaTranslatedEnumHelper(FormulaTranslatedEnumHelper formulaTranslatedEnumHelper)
        {
            formulaTranslatedEnumHelper.RegisterTranslatedFormulaExternalMaterialConstraintEnumsForMultiblend(BestmixExternalMaterialConstraintType.Sum);
        }
        /// <summary>
        /// Gets the translated constraint types for the given token and sorts them ascending by
        /// DisplaySequence, so the type picker lists them in that order.
        /// </summary>
        protected override IEnumerable<BestmixFormulaExtraMaterialConstraintType> GetConstraintTypes(string token)
        {
            return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedExternalMaterialConstraintTypes(token)
                .OrderBy(x => x.DisplaySequence);
        }
        protected override Task SetOtherTokensToPercentageOrBatch()
        {
            // Resolves the dry-matter header through the helper selector, and the setter notifies
            // only when the resolved token differs from the current one.
            FieldPercOrBatchDMToken = GetTranslatedToken(enumHelper => enumHelper.FieldPercOrBatchDMToken);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Left empty, so this view model does nothing on this event, while type edits made in the
        /// grid reach the controller through MaterialConstraintTypeChanged.
        /// </summary>
        public override void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Builds a fresh grid context on each call, with columns added in the order they appear
        /// below, and wires its row source, filter, user settings and context menu to this view
        /// model.
        /// </summary>
        protected override NorrorelGridContext<RecipeMultiblendExternalSumDetailPerRecipeRow> CreateMaterialDetailsContext(
            int consumptionDecimals, int compositionDecimals, bool showSwingActiveColumn, bool showSwingMinConstraintColumn,
            bool showSwingMaxConstraintColumn, bool showStandardizedCostPerUnitColumn, NorrorelTranslateToken weightToken, string unitDescription,
            NorrorelUserSettingKey gridSettingKey, NorrorelTranslateToken previousSolutionWeightToken = null)
        {
            var ctx = new NorrorelGridContext<RecipeMultiblendExternalSumDetailPerRecipeRow>();
            ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
            ctx.AddFieldNumeric(BestmixToken.Field_Forecast, x => x.VisualForecastValue, numberOfDecimals: consumptionDecimals);

            // The same field list is passed to every MaterialRestrictionsDecorator column, which
            // ties those decorators to the bound, root and amount-on-type values.
            Expression<Func<RecipeMultiblendExternalSumDetailPerRecipeRow, object>>[] boundResultColumns = {
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualLowerLimit,
                x => x.VisualUpperLimit,
                x => x.VisualRootMinimum,
                x => x.VisualRootMaximum,
                x => x.VisualAmountOnType
            };
            ctx.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.Consumption, numberOfDecimals: consumptionDecimals);
            // The column is editable but can be locked per row through IsMinimumReadonly, and a
            // user edit passes the property name "VisualMinimum" as the field name that ends up in
            // the controller's event args.
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, isEditable: true, numberOfDecimals: compositionDecimals, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue(nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualMinimum), arg))
                .WithDynamicIsReadonly<RecipeMultiblendExternalSumDetailPerRecipeRow>(row => row.IsMinimumReadonly)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualMinimum)), boundResultColumns);
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, isEditable: true, numberOfDecimals: compositionDecimals, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue(nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualMaximum), arg))
                .WithDynamicIsReadonly<RecipeMultiblendExternalSumDetailPerRecipeRow>(row => row.IsMaximumReadonly)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualMaximum)), boundResultColumns);
            // Lower and upper limits follow the same pattern as Min and Max, each sending its own
            // property name so the controller can tell which bound was changed.
            ctx.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.VisualLowerLimit, isEditable: true, numberOfDecimals: compositionDecimals, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue(nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualLowerLimit), arg))
                .WithDynamicIsReadonly<RecipeMultiblendExternalSumDetailPerRecipeRow>(row => row.IsLowerLimitReadonly)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualLowerLimit)), boundResultColumns);
            ctx.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.VisualUpperLimit, isEditable: true, numberOfDecimals: compositionDecimals, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue(nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualUpperLimit), arg))
                .WithDynamicIsReadonly<RecipeMultiblendExternalSumDetailPerRecipeRow>(row => row.IsUpperLimitReadonly)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualUpperLimit)), boundResultColumns);

            // Root columns are added only when requested, and their editability comes from the
            // constructor flag, so they stay read-only everywhere if it was false, even for rows
            // whose IsRootMinimumReadonly is false.
            if (_showRootMinMaxColumns)
            {
                ctx.AddFieldNumeric(NorrorelTranslateToken.Field_RootMin, x => x.VisualRootMinimum, isEditable: _rootMinMaxEditable, numberOfDecimals: compositionDecimals, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue(nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualRootMinimum), arg))
                    .WithDynamicIsReadonly<RecipeMultiblendExternalSumDetailPerRecipeRow>(row => row.IsRootMinimumReadonly)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualRootMinimum)), boundResultColumns);
                ctx.AddFieldNumeric(NorrorelTranslateToken.Field_RootMax, x => x.VisualRootMaximum, isEditable: _rootMinMaxEditable, numberOfDecimals: compositionDecimals, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue(nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualRootMaximum), arg))
                    .WithDynamicIsReadonly<RecipeMultiblendExternalSumDetailPerRecipeRow>(row => row.IsRootMaximumReadonly)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualRootMaximum)), boundResultColumns);
            }

            // The checkbox edit goes straight to SetMaterialSwingActiveValue with the raw cell
            // value, and IsSwingActiveReadonly can still lock it per row.
            if (showSwingActiveColumn)
                ctx.AddFieldCheckBox(BestmixToken.Field_SwingActive, x => x.SwingActive, isEditable: true, onGridCellUserEdited: SetMaterialSwingActiveValue)
                    .WithDynamicIsReadonly<RecipeMultiblendExternalSumDetailPerRecipeRow>(row => row.IsSwingActiveReadonly);
            // Swing min and max are display-only, since no edit callback or isEditable is given,
            // but they keep the restriction decoration.
            if(showSwingMinConstraintColumn)
                ctx.AddFieldNumeric(BestmixToken.Field_SwingMin, x => x.VisualSwingMinimum, numberOfDecimals: compositionDecimals)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualSwingMinimum)), boundResultColumns);
            if(showSwingMaxConstraintColumn)
                ctx.AddFieldNumeric(BestmixToken.Field_SwingMax, x => x.VisualSwingMaximum, numberOfDecimals: compositionDecimals)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualSwingMaximum)), boundResultColumns);

            // Dependency list for the amount decorators, which ties them to the amount base name
            // and the absolute and percentage values.
            Expression<Func<RecipeMultiblendExternalSumDetailPerRecipeRow, object>>[] boundAmountColumns = {
                x => x.AmountBaseName, 
                x => x.VisualAmountAbsolute,
                x => x.VisualAmountPercentage, 
            };
            // The header is the weight token with the unit description filled in as its parameter.
            ctx.AddFieldNumeric(weightToken.WithParams(unitDescription), x => x.VisualAmountAbsolute, numberOfDecimals: compositionDecimals)
                .WithDecorator(x => AmountBaseDecorator(x, nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualAmountAbsolute)), boundAmountColumns);
            // The token passed here is only the value at build time, while DynamicToken re-reads
            // FieldPercOrBatchToken each time it is called, so the header can follow a switch
            // between percentage and batch after the grid exists.
            ctx.AddFieldNumeric(FieldPercOrBatchToken, x => x.VisualAmountPercentage, numberOfDecimals: compositionDecimals)
                .WithDecorator(x => AmountBaseDecorator(x, nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualAmountPercentage)), boundAmountColumns)
                .DynamicToken = () => FieldPercOrBatchToken;
            // If the grid is built before SetOtherTokensToPercentageOrBatch has run, this token is
            // still NullToken, and DynamicToken is what lets the header pick up the translated
            // value later.
            ctx.AddFieldNumeric(FieldPercOrBatchDMToken, x => x.VisualAmountPercentageDM, numberOfDecimals: compositionDecimals)
                .WithDecorator(x => AmountBaseDecorator(x, nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualAmountPercentageDM)), boundAmountColumns)
                .DynamicToken = () => FieldPercOrBatchDMToken;

            // Filter on FilterCharacters with a not-equal operator, passed to the base so it can
            // restrict which constraint types the type column offers.
            var constraintGroupFilter = new NorrorelFilter<BestmixFormulaExtraMaterialConstraintType>(x => x.FilterCharacters, NorrorelFilterOperator.NotEqualValueTo);
            InitializeTypeGridField(ctx, constraintGroupFilter);

            ctx.AddFieldNumeric(BestmixToken.Field_AmountType, x => x.VisualAmountOnType, numberOfDecimals: compositionDecimals)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualAmountOnType)), boundResultColumns);

            // The price decimals come from the general user settings as a JSON-encoded int, and if
            // the key is absent the lookup yields null and the column falls back to 2 decimals.
            ctx.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostPerUnit, numberOfDecimals: ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2);
            ctx.AddFieldNumeric(GridFieldKeys.FormulaProjectCompositionGridFieldKey.StdCostPerUnit.TranslateToken, x => x.VisualStdCostPerUnit, numberOfDecimals: ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2);
            ctx.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualFrom, numberOfDecimals: compositionDecimals);
            ctx.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualTill, numberOfDecimals: compositionDecimals);
            
            // Lambdas rather than values, so the grid reads the current MaterialsDetailRows and
            // FormulaSiteFilter each time instead of a snapshot taken when the context was built.
            ctx.DynamicItems = () => MaterialsDetailRows;
            ctx.DynamicFixedFilter = () => FormulaSiteFilter;

            // A double-click and the context-menu Edit button both end in the same EditMainFormula
            // call for the row.
            ctx.RowDoubleClicked += EditMainFormula;
            ctx.EnableCustomRowColoring = true;
            ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(gridSettingKey);
            ctx.ShowAutoFilterRow = true;
            // The button label inserts the formula type's translated name, lowercased according to
            // the UI language, and the same type token is kept in the automation parameters.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection
                {
                    new NorrorelMenuButton(BestmixToken.Button_Edit_WithParams.WithParams(_controller.ForFormulaType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                       NorrorelImage.Edit,
                       CommandBuilder.CreateAsync(async () => {
                            // Uses ctx.SelectedItem at click time, and the can-execute lambda asks
                            // the controller about that same selection, so the button is disabled
                            // when the controller rejects it.
                            await EditMainFormula(ctx.SelectedItem);
                        }, () => { return _controller.CanEditMainFormula(ctx.SelectedItem); }),
                        hasAccess: () => _controller.HasAccessRead)
                    {
                        AutomationTokenParams = new List<NorrorelTranslateToken> { _controller.ForFormulaType.TranslateToken }
                    }
                };
            return ctx;
        }

        /// <summary>
        /// The using block keeps conditional formatting off while the controller call is awaited
        /// and turns it back on when the disabler is disposed, even if the call throws.
        /// </summary>
        protected override async Task SetFormulaMaterialConstraintValue(string fieldName, RowCellValue arg)
        {
            using (new ConditionalFormattingDisabler(MaterialsDetailContext))
            {
                // Cells whose row is not an external sum row are ignored, and nothing is sent to
                // the controller for them.
                if (arg.CurrentRow is RecipeMultiblendExternalSumDetailPerRecipeRow row)
                {
                    // The cell value is cast to a nullable double, so a cleared cell is passed on
                    // as null together with the name of the edited field.
                    var eventArgs = new FormulaExternalConstraintValueChangedEventArgs(
                        row.FormulaTypedId,
                        row.ConstraintId,
                        fieldName,
                        (double?)arg.CellValue
                    );
                    await _controller.OnFormulaExternalConstraintValueEdited(eventArgs);
                    // Sensitivity data for the row is cleared only after the controller has
                    // finished handling the edit.
                    ClearSensitivity(row);
                }
            }
        }

        protected override async Task MaterialConstraintTypeChanged(
            RecipeMultiblendExternalSumDetailPerRecipeRow row, BestmixFormulaExtraMaterialConstraintType constraintType)
        {
            using (new ConditionalFormattingDisabler(MaterialsDetailContext))
            {
                // Only the constraint type's Name is sent, keyed by the row's formula and
                // constraint ids.
                var eventArgs = new FormulaExternalConstraintTypeChangedEventArgs(row.FormulaTypedId, row.ConstraintId, constraintType.Name);
                await _controller.OnFormulaExternalConstraintTypeEdited(eventArgs);
                ClearSensitivity(row);
            }
        }

        protected override async Task SetMaterialSwingActiveValue(RowCellValue arg)
        {
            using (new ConditionalFormattingDisabler(MaterialsDetailContext))
            {
                if (arg.CurrentRow is RecipeMultiblendExternalSumDetailPerRecipeRow row)
                {
                    // The cell value is passed through without a cast, and unlike the bound and
                    // type edits this path does not clear sensitivity afterwards.
                    var eventArgs = new FormulaDataSetExternalMaterialSwingActiveValueArg(row.FormulaTypedId, row.ConstraintId, arg.CellValue);
                    await _controller.OnExternalMaterialSwingActiveValueEdited(eventArgs);
                }
            }
        }

        private async Task EditMainFormula(RecipeMultiblendExternalSumDetailPerRecipeRow recipeRow)
        {
            // Hands the controller this view model, the current grid context and the row, so the
            // controller has both the row to edit and the grid it came from.
            await _controller.EditMainFormula(this, MaterialsDetailContext, recipeRow);
        }
    }
}
