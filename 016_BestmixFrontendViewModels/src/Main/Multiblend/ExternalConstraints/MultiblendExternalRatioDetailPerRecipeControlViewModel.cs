/*
 * Drives a per-recipe detail grid of external ratio constraints in the multiblend screen, on top
 * of a generic materials-detail base class. CreateMaterialDetailsContext builds the grid columns,
 * binds them to the base class's rows and site filter, and adds an edit command. The overrides at
 * the end pass cell edits, constraint type changes and swing-active toggles to the external
 * constraints controller. That same controller is also given to the base constructor. Each edit
 * runs with conditional formatting paused on MaterialsDetailContext. FieldPercOrBatchDMToken is
 * reset to NullToken in OnInitialized and set again when SetOtherTokensToPercentageOrBatch runs.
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
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints
{
	/// <summary>
	/// Grid view model whose rows are RecipeMultiblendExternalRatioDetailPerRecipeRow and whose
	/// constraint type choices are BestmixFormulaExtraMaterialConstraintType values of the Ratio
	/// kind.
	/// </summary>
	public class MultiblendExternalRatioDetailPerRecipeControlViewModel : MultiblendMaterialsDetailPerRecipeViewModelBase<RecipeMultiblendExternalRatioDetailPerRecipeRow,
                                                                                                           RecipeMultiblendExternalRatioDetailPerRecipeRowCollection,
                                                                                                           BestmixFormulaExtraMaterialConstraintType>,
                                                                                    IMultiblendExternalRatioDetailPerRecipeControlViewModel
	{
		/// <summary>
		/// Kept from the constructor for edits, the type list, the double-click action and the
		/// context menu, so every change made in this grid goes through the one controller.
		/// </summary>
		private readonly IMultiblendExternalConstraintsController _controller;

        /// <summary>
        /// Translated header token for the percentage-or-batch amount of a recipe, exposed for
        /// binding.
        /// </summary>
        public NorrorelTranslateToken FieldPercOrBatchDMToken
        {
            get;
            private set
            {
                // Equals(object, object) handles nulls, so setting the same token again, or null
                // over null, raises no PropertyChanged.
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(FieldPercOrBatchDMToken));
            }
        }

		/// <summary>
		/// Swing min and max column visibility come from the controller, not from the parameters.
		/// The standardized cost column is always requested from the base.
		/// </summary>
		public MultiblendExternalRatioDetailPerRecipeControlViewModel(IMultiblendExternalConstraintsController externalConstraintsController,
                                                                      NorrorelUserSettingKey externalratioDetailGridSettingKey,
                                                                      bool showCompareWithProductionColumns,
                                                                      bool showCompareWithPreviousSolutionColumns,
                                                                      bool calculateWithSwingConstraints,
                                                                      bool showSwingActiveColumn,
                                                                      bool showRootMinMaxColumns,
                                                                      bool rootMinMaxEditable)
			: base(externalConstraintsController, externalratioDetailGridSettingKey, showCompareWithProductionColumns, showCompareWithPreviousSolutionColumns, calculateWithSwingConstraints, showSwingActiveColumn, externalConstraintsController.ShowCompositionSwingMinConstraintColumn, externalConstraintsController.ShowCompositionSwingMaxConstraintColumn, showStandardizedCostPerUnitColumn: true, showRootMinMaxColumns, rootMinMaxEditable)
		{
			_controller = externalConstraintsController;
		}

		public override Task OnInitialized()
		{
			// Cleared before base initialization, so it holds NullToken until
			// SetOtherTokensToPercentageOrBatch assigns a translated value.
			FieldPercOrBatchDMToken = NorrorelTranslateToken.NullToken;
			return base.OnInitialized();
		}

        protected override void RegisterFormulaTranslatedEnumHelper(FormulaTranslatedEnumHelper formulaTranslatedEnumHelper)
        {
            // Registers only the Ratio kind of external material constraint enums. The tracker
            // read in GetConstraintTypes then offers ratio types to the type column.
            formulaTranslatedEnumHelper.RegisterTranslatedFormulaExternalMaterialConstraintEnumsForMultiblend(BestmixExternalMaterialConstraintType.Ratio);
        }

        protected override IEnumerable<BestmixFormulaExtraMaterialConstraintType> GetConstraintTypes(string token)
        {
            // Sorted ascending by DisplaySequence. OrderBy is stable, so types with the same
            // sequence keep the tracker's order.
            return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedExternalMaterialConstraintTypes(token).OrderBy(x => x.DisplaySequence);
        }

		/// <summary>
		/// Unlike the base's other token work, this only sets the header token, so the returned
		/// task is already complete.
		/// </summary>
		protected override Task SetOtherTokensToPercentageOrBatch()
		{
            // Formula percentage or batch token used for detail a recipe header
            FieldPercOrBatchDMToken = GetTranslatedToken(enumHelper => enumHelper.FieldPercOrBatchDMToken);

			return Task.CompletedTask;
		}

		public override void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs)
		{
		}

		/// <summary>
		/// Builds the grid in a fixed column order: identification, forecast, ingoing amount,
		/// editable limits, the optional root limits, type, amount on type, costs, and from/till.
		/// Forecast uses consumptionDecimals while the ratio and limit columns use
		/// compositionDecimals.
		/// </summary>
		protected override NorrorelGridContext<RecipeMultiblendExternalRatioDetailPerRecipeRow> CreateMaterialDetailsContext(int consumptionDecimals, int compositionDecimals, bool showSwingActiveColumn,
                                                                                                                          bool showSwingMinConstraintColumn, bool showSwingMaxConstraintColumn,
                                                                                                                          bool showStandardizedCostPerUnitColumn, NorrorelTranslateToken weightToken,
                                                                                                                          string unitDescription, NorrorelUserSettingKey gridSettingKey, NorrorelTranslateToken previousSolutionWeightToken = null)
		{
            // Create the context to be used by the grid control
            var ctx = new NorrorelGridContext<RecipeMultiblendExternalRatioDetailPerRecipeRow>();

            // The columns
            
            // Set the columns
            ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            // Extended description is available but hidden by default.
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                .WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
            ctx.AddFieldNumeric(BestmixToken.Field_Forecast, x => x.VisualForecastValue, numberOfDecimals: consumptionDecimals);

            // The amount columns
            var amountConstraintColumns = new Expression<Func<RecipeMultiblendExternalRatioDetailPerRecipeRow, object>>[]
            {
                x => x.VisualMinimum, 
                x => x.VisualMaximum,
                x => x.VisualLowerLimit, 
                x => x.VisualUpperLimit,
                x => x.VisualRootMinimum, 
                x => x.VisualRootMaximum,
                x => x.VisualAmountOnType
            };

            // Together with the array above, these are the row properties passed along with each
            // decorator. Every constraint column shares the first array. Only the ingoing amount
            // column uses this one, with the amount base name and absolute amount.
            var amountPercentageColumns = new Expression<Func<RecipeMultiblendExternalRatioDetailPerRecipeRow, object>>[]
            {
                x => x.AmountBaseName,
                x => x.VisualAmountAbsolute
            };

            //Amount in amount base colour (using the template style when in read only mode)
            ctx.AddFieldNumeric(BestmixToken.Field_IngoingWeight_Ratio,
                                x => x.VisualAmountAbsolute,
                                numberOfDecimals: compositionDecimals)
               .WithDecorator(x => AmountBaseDecorator(x, nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualAmountAbsolute)),
                              amountPercentageColumns);

            //Minimum (blue/yellow)
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Min, 
                                x => x.VisualMinimum,
                                numberOfDecimals: compositionDecimals,
                                isEditable: true, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue(nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualMinimum), arg))
               .WithDynamicIsReadonly<RecipeMultiblendExternalRatioDetailPerRecipeRow>(row => row.IsMinimumReadonly)
               .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualMinimum)),
                              amountConstraintColumns);

            //Maximum (blue/yellow)
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Max,
                                x => x.VisualMaximum,
                                numberOfDecimals: compositionDecimals,
                                isEditable: true, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue(nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualMaximum), arg))
               .WithDynamicIsReadonly<RecipeMultiblendExternalRatioDetailPerRecipeRow>(row => row.IsMaximumReadonly)
               .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualMaximum)),
                              amountConstraintColumns);

            //Lower limit 
            ctx.AddFieldNumeric(BestmixToken.Field_LowerLimit,
                                x => x.VisualLowerLimit,
                                numberOfDecimals: compositionDecimals,
                                isEditable: true, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue(nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualLowerLimit), arg))
               .WithDynamicIsReadonly<RecipeMultiblendExternalRatioDetailPerRecipeRow>(row => row.IsLowerLimitReadonly)
               .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualLowerLimit)),
                              amountConstraintColumns);

            //Upper limit
            ctx.AddFieldNumeric(BestmixToken.Field_UpperLimit,
                                x => x.VisualUpperLimit,
                                numberOfDecimals: compositionDecimals,
                                isEditable: true, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue(nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualUpperLimit), arg))
               .WithDynamicIsReadonly<RecipeMultiblendExternalRatioDetailPerRecipeRow>(row => row.IsUpperLimitReadonly)
               .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualUpperLimit)),
                              amountConstraintColumns);

            // Root Minimum
            if (_showRootMinMaxColumns)
            {
                // Root columns are added only when the flag is set. Their editability comes from
                // _rootMinMaxEditable, and a row's IsRootMinimumReadonly or IsRootMaximumReadonly
                // can still lock a single cell. Edits go through the same
                // SetFormulaMaterialConstraintValue as min, max and the limits, keyed by property
                // name.
                ctx.AddFieldNumeric(NorrorelTranslateToken.Field_RootMin, x => x.VisualRootMinimum,
                                    isEditable: _rootMinMaxEditable,
                                    numberOfDecimals: compositionDecimals,
                                    onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue(nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualRootMinimum), arg))
                   .WithDynamicIsReadonly<RecipeMultiblendExternalRatioDetailPerRecipeRow>(row => row.IsRootMinimumReadonly)
                   .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualRootMinimum)),
                                  amountConstraintColumns);

                // Root Maximum
                ctx.AddFieldNumeric(NorrorelTranslateToken.Field_RootMax, x => x.VisualRootMaximum,
                                    isEditable: _rootMinMaxEditable,
                                    numberOfDecimals: compositionDecimals,
                                    onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue(nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualRootMaximum), arg))
                   .WithDynamicIsReadonly<RecipeMultiblendExternalRatioDetailPerRecipeRow>(row => row.IsRootMaximumReadonly)
                   .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualRootMaximum)),
                                  amountConstraintColumns);
            }

            // Constraint type
			var customConstraintTypeFilter = new NorrorelFilter<BestmixFormulaExtraMaterialConstraintType>(x => x.FilterCharacters,
                                                                                                        NorrorelFilterOperator.Contains);
            // The type column's auto filter matches when FilterCharacters contains the typed text,
            // not only at its start.
            InitializeTypeGridField(ctx, customConstraintTypeFilter);

			// Weight on type(percentage, batch or kg)
			ctx.AddFieldNumeric(BestmixToken.Field_AmountType,
								x => x.VisualAmountOnType,
								numberOfDecimals: compositionDecimals)
			   .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualAmountOnType)),
                              amountConstraintColumns);

			// Price decimals are read from the general user setting and parsed from JSON to an
			// int. For example, a stored 4 gives four decimals, and a missing setting (null) falls
			// back to 2. The value is read once while the context is built, so a later settings
			// change does not reach this grid through this code.
			ctx.AddFieldNumeric(BestmixToken.Field_CostUnit,
                                x => x.VisualCostPerUnit,
                                numberOfDecimals: UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2);

			// Standardized cost per unit
            ctx.AddFieldNumeric(GridFieldKeys.FormulaProjectCompositionGridFieldKey.StdCostPerUnit.TranslateToken,
                                x => x.VisualStdCostPerUnit,
                                numberOfDecimals: UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2);

			// Amount
			ctx.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualFrom, numberOfDecimals: compositionDecimals);
			// From and till reuse compositionDecimals, like the ratio columns.
			ctx.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualTill, numberOfDecimals: compositionDecimals);

			// These are lambdas, so the grid reads the current MaterialsDetailRows and
			// FormulaSiteFilter each time it asks, not a snapshot taken here.
			ctx.DynamicItems               = () => MaterialsDetailRows;
			ctx.DynamicFixedFilter         = () => FormulaSiteFilter;
			// Double-clicking a row takes the same path as the Edit menu item, but without that
			// item's CanEditMainFormula check.
			ctx.RowDoubleClicked          += EditMainFormula;
			ctx.EnableCustomRowColoring    = true;
			// Column layout and similar grid settings are stored under the key passed in, so
			// different callers can keep separate layouts.
			ctx.UserSettings               = UserSettingsService.Controls.GetOrCreateUserSetting(gridSettingKey);
			ctx.ShowAutoFilterRow          = true;

            // Context menu
            ctx.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_Edit_WithParams.WithParams(_controller.ForFormulaType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                                    NorrorelImage.Edit,
                                    CommandBuilder.CreateAsync(() => EditMainFormula(ctx.SelectedItem),
                                                               () => _controller.CanEditMainFormula(ctx.SelectedItem)),
                                    () => _controller.HasAccessRead,
                                    false)
                {
                    // The label and the automation params both come from the controller's formula
                    // type token. The label is lowered with UI-language capitalization. The
                    // command checks CanEditMainFormula against the selected row, and
                    // HasAccessRead is given as a further condition.
                    AutomationTokenParams = [_controller.ForFormulaType.TranslateToken]
                }
            };

			// The context is returned unbound to a control; the caller attaches it.
			return ctx;
		}

		/// <summary>
		/// Sends one edited constraint cell (min, max, limits or root limits) to the controller,
		/// identified by formula, constraint id and property name. If the current row is not a
		/// ratio row, nothing is sent.
		/// </summary>
		protected override async Task SetFormulaMaterialConstraintValue(string fieldName, RowCellValue arg)
		{
            // Conditional formatting stays off for the whole edit and is restored when the using
            // block exits, even if the controller call throws.
            using (new ConditionalFormattingDisabler(MaterialsDetailContext))
            {
                if (arg.CurrentRow is RecipeMultiblendExternalRatioDetailPerRecipeRow row)
                {
                    // The cell value is unboxed as double?, so an emptied cell is sent as null.
                    var restMaterialValueChangedEventArgs = new FormulaExternalConstraintValueChangedEventArgs(row.FormulaTypedId, row.ConstraintId, fieldName, (double?)arg.CellValue);
                    await _controller.OnFormulaExternalConstraintValueEdited(restMaterialValueChangedEventArgs);

                    // The row's sensitivity is cleared only after the controller finishes without
                    // throwing, so a failed edit leaves it in place.
                    ClearSensitivity(row);
                }                
            }
        }

		/// <summary>
		/// Sends a type change to the controller by the type's Name, not the type object, and
		/// clears the row's sensitivity afterward, as value edits do.
		/// </summary>
		protected override async Task MaterialConstraintTypeChanged(RecipeMultiblendExternalRatioDetailPerRecipeRow row, BestmixFormulaExtraMaterialConstraintType constraintType)
		{
            using (new ConditionalFormattingDisabler(MaterialsDetailContext))
            {
                // The row is used without a null check, so the caller must pass a row.
                var constraintTypeChangedEventArgs = new FormulaExternalConstraintTypeChangedEventArgs(row.FormulaTypedId, row.ConstraintId, constraintType.Name);
                await _controller.OnFormulaExternalConstraintTypeEdited(constraintTypeChangedEventArgs);

                ClearSensitivity(row);
            }
        }

		/// <summary>
		/// Sends the swing-active toggle to the controller. The cell value is passed uncast, and
		/// unlike constraint value edits, the row's sensitivity is not cleared.
		/// </summary>
		protected override async Task SetMaterialSwingActiveValue(RowCellValue arg)
		{
            using (new ConditionalFormattingDisabler(MaterialsDetailContext))
            {
                if (arg.CurrentRow is RecipeMultiblendExternalRatioDetailPerRecipeRow row)
                {
                    var swingshouldUseMaterialValueChangedEventArgs = new FormulaDataSetExternalMaterialSwingActiveValueArg(row.FormulaTypedId, row.ConstraintId, arg.CellValue);
                    await _controller.OnExternalMaterialSwingActiveValueEdited(swingshouldUseMaterialValueChangedEventArgs);
                }                
            }
		}

        #region Control specific menu item handlers

		private async Task EditMainFormula(RecipeMultiblendExternalRatioDetailPerRecipeRow recipeRow)
		{
            // Passes this view model and the grid context with the row, so the controller can act
            // on the grid when editing the main formula.
            await _controller.EditMainFormula(this, MaterialsDetailContext, recipeRow);
        }

        #endregion
    }
}
