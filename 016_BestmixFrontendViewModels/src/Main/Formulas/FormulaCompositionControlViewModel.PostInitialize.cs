/*
 * Configures the formula composition grid once the view model has initialized, then registers the
 * toolbar commands that act on the grid's selection. PostInitialize first awaits the base
 * initialization and the grid's own Init. It then adds every column: each one binds a
 * CompositionRow property, converts units through FormulaCompositionGridOptions.ConvertUnit and
 * starts at width 60. Pasted cells are routed to SetFormulaMaterialValue or
 * SetFormulaMaterialPrice, keyed by the property name, and cell styling comes from a decorator.
 * Finally it hooks a cell-changed handler and adds the Replace, Remove, AssignDosingPlace and
 * ChangeConstraintTypes commands, whose lambdas read the grid's selection only when they run.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dialogs;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;
using System;
using System.Collections;
using System.Threading.Tasks;
using static System.StringComparer;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaCompositionControlViewModel<TFormula>
    : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity,
      IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>,
      INorrorelGridPasteContentHandler where TFormula : Formula
{
	/// <summary>
	/// Runs once per instance after initialization. Each call adds a fresh set of columns and
	/// commands to the same grid, so calling it twice would register everything twice.
	/// </summary>
	protected async Task PostInitialize()
	{
		// The base initialization must finish before the grid is touched, because the command
		// predicates below test Initialized and the decorators read Formula.
		await base.OnInitialized();

		// The Grid property is read once into a local, so every column, paste handler and command
		// built below refers to this same grid instance.
		var ctx = Grid;

		// The grid must complete Init before selection mode is set and columns are added. Awaiting
		// it keeps that order even if Init runs asynchronously.
		await ctx.Init();
		ctx.WithManualSelection();

		// Restriction columns. Upper limit and root minimum and maximum accept pasted values
		// through SetFormulaMaterialValue. The two swing columns have no paste event, so pasting
		// into them reaches no write handler. Every column passes its own property name, via
		// nameof, to MaterialRestrictionsDecorator, so renaming a property keeps that key in step.
		var compositeRestrictions = new[]
		{
			// visual upper limit
			ctx.AddColumn(x => x.VisualUpperLimit, FormulaCompositionGridOptions.ConvertUnit, 60)
				.WithHeader("VisualUpperLimitRestricted")
				.WithPasteEvent(async arg => await SetFormulaMaterialValue(nameof(CompositionRow.VisualUpperLimit), arg))
				.WithDecoration(x => MaterialRestrictionsDecorator(x, nameof(CompositionRow.VisualUpperLimit))),
			
			// visual root minimum
			ctx.AddColumn(x => x.VisualRootMinimum, FormulaCompositionGridOptions.ConvertUnit, 60)
				.WithHeader("VisualRootMinimumRestricted")
				.WithPasteEvent(async arg => await SetFormulaMaterialValue(nameof(CompositionRow.VisualRootMinimum), arg))
				.WithDecoration(x => MaterialRestrictionsDecorator(x, nameof(CompositionRow.VisualRootMinimum))),
			
			// visual root maximum
			ctx.AddColumn(x => x.VisualRootMaximum, FormulaCompositionGridOptions.ConvertUnit, 60)
				.WithHeader("VisualRootMaximumRestricted")
				.WithPasteEvent(async arg => await SetFormulaMaterialValue(nameof(CompositionRow.VisualRootMaximum), arg))
				.WithDecoration(x => MaterialRestrictionsDecorator(x, nameof(CompositionRow.VisualRootMaximum))),
			
			// visual swing minimum
			ctx.AddColumn(x => x.VisualSwingMinimum, FormulaCompositionGridOptions.ConvertUnit, 60)
				.WithHeader("VisualSwingMinimumRestricted")
				.WithDecoration(x => MaterialRestrictionsDecorator(x, nameof(CompositionRow.VisualSwingMinimum))),
			
			
			// visual swing maximum
			ctx.AddColumn(x => x.VisualSwingMaximum, FormulaCompositionGridOptions.ConvertUnit, 60)
				.WithHeader("VisualSwingMaximumRestricted")
				.WithDecoration(x => MaterialRestrictionsDecorator(x, nameof(CompositionRow.VisualSwingMaximum))),
		};

		// Capacity columns: production minimum and capacity. Both accept pastes and use the same
		// restriction decorator as the columns above.
		var capacityColumns = new[]
		{
			// visual production minimum
			ctx.AddColumn(x => x.VisualProductionMinimum, FormulaCompositionGridOptions.ConvertUnit, 60)
				.WithHeader("VisualProductionMinimumRestricted")
				.WithPasteEvent(async arg => await SetFormulaMaterialValue(nameof(CompositionRow.VisualProductionMinimum), arg))
				.WithDecoration(x => MaterialRestrictionsDecorator(x, nameof(CompositionRow.VisualProductionMinimum))),
			
			// visual capacity
			ctx.AddColumn(x => x.VisualCapacity, FormulaCompositionGridOptions.ConvertUnit, 60)
				.WithHeader("VisualCapacityRestricted")
				.WithPasteEvent(async arg => await SetFormulaMaterialValue(nameof(CompositionRow.VisualCapacity), arg))
				.WithDecoration(x => MaterialRestrictionsDecorator(x, nameof(CompositionRow.VisualCapacity))),
		};

		// A single column rather than an array. It is pasteable and is decorated as a restriction
		// by its own property name.
		var stepValueColumn =
			// visual step value
			ctx.AddColumn(x => x.VisualStepValue, FormulaCompositionGridOptions.ConvertUnit, 60)
				.WithHeader("VisualStepValueRestricted")
				.WithPasteEvent(async arg => await SetFormulaMaterialValue(nameof(CompositionRow.VisualStepValue), arg))
				.WithDecoration(x => MaterialRestrictionsDecorator(x, nameof(CompositionRow.VisualStepValue)));

		// Amount columns, in three groups: main amounts, dosing-place concentrates and
		// concentrates. Only the absolute columns and the plain percentage columns of the first
		// two groups accept pastes; the DM and SPM percentage columns are display-only. The main
		// percentage column takes its header key from nameof(VisualAmountPercentageLocked) rather
		// than a string literal. Percentage columns pass isPercentage: true to
		// AmountBaseDecorator.
		var valueColumns = new[]
		{
			// material amounts
				// absolute
				ctx.AddColumn(x => x.VisualAmountAbsoluteMain, FormulaCompositionGridOptions.ConvertUnit, 60)
					.WithHeader("VisualAmountAbsoluteColumnHeaderMain")
					.WithCaption("VisualAmountAbsoluteColumnHeaderMainToolTip")
					.WithPasteEvent(async arg => await SetFormulaMaterialValue(nameof(CompositionRow.VisualAmountAbsoluteMain), arg))
					.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountAbsoluteMain))),
					
				// absolute DM
				ctx.AddColumn(x => x.VisualAmountAbsoluteDMMain, FormulaCompositionGridOptions.ConvertUnit, 60)
					.WithHeader("VisualAmountAbsoluteDMColumnHeaderMain")
					.WithCaption("VisualAmountAbsoluteDMColumnHeaderMainToolTip")
					.WithPasteEvent(async arg => await SetFormulaMaterialValue(nameof(CompositionRow.VisualAmountAbsoluteDMMain), arg))
					.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountAbsoluteDMMain))),
					
				// absolute SPM
				ctx.AddColumn(x => x.VisualAmountAbsoluteRefMain, FormulaCompositionGridOptions.ConvertUnit, 60)
					.WithHeader("VisualAmountAbsoluteRefColumnHeaderMain")
					.WithCaption("VisualAmountAbsoluteRefColumnHeaderMainToolTip")
					.WithPasteEvent(async arg => await SetFormulaMaterialValue(nameof(CompositionRow.VisualAmountAbsoluteRefMain), arg))
					.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountAbsoluteRefMain))),
					
				// percentage
				ctx.AddColumn(x => x.VisualAmountPercentageMain, FormulaCompositionGridOptions.ConvertUnit, 60)
					.WithHeader(nameof(CompositionRow.VisualAmountPercentageLocked))
					.WithPasteEvent(async arg => await SetFormulaMaterialValue(nameof(CompositionRow.VisualAmountPercentageMain), arg))
					.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountPercentageMain), isPercentage: true)),
					
				// percentage DM
				ctx.AddColumn(x => x.VisualAmountPercentageDMMain, FormulaCompositionGridOptions.ConvertUnit, 60)
					.WithHeader("VisualAmountPercentageDMColumnHeaderMain")
					.WithCaption("VisualAmountPercentageDMColumnHeaderMainToolTip")
					.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountPercentageDMMain), isPercentage: true)),
					
				// percentage SPM
				ctx.AddColumn(x => x.VisualAmountPercentageRefMain, FormulaCompositionGridOptions.ConvertUnit, 60)
					.WithHeader("VisualAmountPercentageRefColumnHeaderMain")
					.WithCaption("VisualAmountPercentageRefColumnHeaderMainToolTip")
					.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountPercentageRefMain), isPercentage: true)),
					
				// dosing place concentrates
					// absolute
					ctx.AddColumn(x => x.VisualAmountAbsolute, FormulaCompositionGridOptions.ConvertUnit, 60)
						.WithHeader("VisualAmountAbsoluteColumnHeader_Concentrates")
						.WithCaption("VisualAmountAbsoluteColumnHeader_ConcentratesToolTip")
						.WithPasteEvent(async arg => await SetFormulaMaterialValue(nameof(CompositionRow.VisualAmountAbsolute), arg))
						.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountAbsolute), isGreen: true))
						.SetForegroundWhen((grid, value) => (grid.CurrentItem as CompositionRow)?.HasDosingplaceConcentrations ?? false),

					// percentage
					ctx.AddColumn(x => x.VisualAmountPercentage, FormulaCompositionGridOptions.ConvertUnit, 60)
						.WithHeader("VisualAmountPercentageColumnHeader_Concentrates")
						.WithCaption("VisualAmountPercentageColumnHeader_ConcentratesToolTip")
						.WithPasteEvent(async arg => await SetFormulaMaterialValue(nameof(CompositionRow.VisualAmountPercentage), arg))
						.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountPercentage), isGreen: true))
						.SetForegroundWhen((grid, value) => (grid.CurrentItem as CompositionRow)?.HasDosingplaceConcentrations ?? false),
				
					// percentage DM
					ctx.AddColumn(x => x.VisualAmountPercentageDM, FormulaCompositionGridOptions.ConvertUnit, 60)
						.WithHeader("VisualAmountPercentageDMColumnHeader_Concentrates")
						.WithCaption("VisualAmountPercentageDMColumnHeader_ConcentratesToolTip")
						.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountPercentageDM), isGreen: true))
						.SetForegroundWhen((grid, value) => (grid.CurrentItem as CompositionRow)?.HasDosingplaceConcentrations ?? false),
					
					// percentage SPM
					ctx.AddColumn(x => x.VisualAmountPercentageRef, FormulaCompositionGridOptions.ConvertUnit, 60)
						.WithHeader("VisualAmountPercentageRefColumnHeader_Concentrates")
						.WithCaption("VisualAmountPercentageRefColumnHeader_ConcentratesToolTip")
						.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountPercentageRef), isGreen: true))
						.SetForegroundWhen((grid, value) => (grid.CurrentItem as CompositionRow)?.HasDosingplaceConcentrations ?? false),

				// concentrates
					// absolute
					ctx.AddColumn(x => x.VisualAmountAbsoluteConcentrate, FormulaCompositionGridOptions.ConvertUnit, 60)
						.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountAbsoluteConcentrate), isPercentage: true)),

					// absolute DM
					ctx.AddColumn(x => x.VisualAmountAbsoluteDMConcentrate, FormulaCompositionGridOptions.ConvertUnit, 60)
						.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountAbsoluteConcentrate), isPercentage: true)),

					// percentage
					ctx.AddColumn(x => x.VisualAmountPercentageConcentrate, FormulaCompositionGridOptions.ConvertUnit, 60)
						.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountPercentageConcentrate), isPercentage: true)),

					// percentage DM
					ctx.AddColumn(x => x.VisualAmountPercentageDMConcentrate, FormulaCompositionGridOptions.ConvertUnit, 60)
						.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountPercentageConcentrate), isPercentage: true)),

					// percentage SPM
					ctx.AddColumn(x => x.VisualAmountPercentageRefConcentrate, FormulaCompositionGridOptions.ConvertUnit, 60)
						.WithDecoration(x => AmountBaseDecorator(x, nameof(CompositionRow.VisualAmountPercentageConcentrate), isPercentage: true)),
		};

		// visual amount on type
		var amountOnTypeColumn =
			ctx.AddColumn(x => x.VisualAmountOnType, FormulaCompositionGridOptions.ConvertUnit, 60)
				.WithDecoration(x => MaterialRestrictionsDecorator(x, nameof(CompositionRow.VisualAmountOnType)));

		// Price columns. Pastes go to SetFormulaMaterialPrice, which takes the paste argument
		// first and the property name second, the reverse of SetFormulaMaterialValue. The
		// decorator passes the customer's description when Formula.HasCustomer is true and null
		// otherwise, together with the row's CompositionValue and the cell value. Formula is read
		// each time a cell is decorated, so a later change of customer takes effect.
		var priceColumns = new[]
		{
			// price on DM
			ctx.AddColumn(x => x.VisualPriceOnDM, FormulaCompositionGridOptions.ConvertUnit, 60)
				.WithPasteEvent(async arg => await SetFormulaMaterialPrice(arg, nameof(CompositionRow.VisualPriceOnDM)))
				.WithDecoration(x => DecorationHelper.MaterialPriceDecorator(Formula.HasCustomer ? Formula.Customer.DescriptionOrNoDescription : null, x.CurrentRow.CompositionValue, x.CellValue)),

			// price on percent DM
			ctx.AddColumn(x => x.VisualPriceOnPercentDM, FormulaCompositionGridOptions.ConvertUnit, 60)
				.WithPasteEvent(async arg => await SetFormulaMaterialPrice(arg, nameof(CompositionRow.VisualPriceOnPercentDM)))
				.WithDecoration(x => DecorationHelper.MaterialPriceDecorator(Formula.HasCustomer ? Formula.Customer.DescriptionOrNoDescription : null, x.CurrentRow.CompositionValue, x.CellValue)),

			// price
			ctx.AddColumn(x => x.VisualPrice, FormulaCompositionGridOptions.ConvertUnit, 60)
				.WithPasteEvent(async arg => await SetFormulaMaterialPrice(arg, nameof(CompositionRow.VisualPrice)))
				.WithDecoration(x => DecorationHelper.MaterialPriceDecorator(Formula.HasCustomer ? Formula.Customer.DescriptionOrNoDescription : null, x.CurrentRow.CompositionValue, x.CellValue)),
		};

		// Fires after any cell value changes in any column. The handler does its work
		// synchronously and returns an already completed task.
		ctx.WithCellValueChangedEvent(rowCellValue =>
		{
			// A hard cast: a row of any other type would throw here instead of being skipped.
			var row = (CompositionRow)rowCellValue.CurrentRow;
			// Every edit to a row goes through ResetNewStateForNewlyAddedMaterial, whichever
			// column was changed.
			ResetNewStateForNewlyAddedMaterial(row);
			return Task.CompletedTask;
		});

		#region Commands (buttons)

		#region Replace

		// Acts on all selected rows and passes the ingredient domain type name. Whether the
		// command is enabled depends only on the single SelectedItem: the view model must be
		// initialized, an item must be selected, and it must not be a product-only material. For
		// example, with no row selected the button stays disabled.
		AddCommand("Replace",
			async o => await Replace(ctx.SelectedItems, BestmixDomainType.Ingredient.Name),
			o => Initialized && ctx.SelectedItem != null && !ctx.SelectedItem.IsProductOnlyMaterial);

		#endregion

		#region Remove

		// Removes every selected row, under the same enable condition as Replace. The condition
		// checks only SelectedItem, so it does not look at the other rows in a multi-selection.
		AddCommand("Remove",
			async o => await Remove(ctx.SelectedItems),
			o => Initialized && ctx.SelectedItem != null && !ctx.SelectedItem.IsProductOnlyMaterial);

		#endregion

		#region AssignDosingPlace

		// Registered without an enable predicate. It opens the dosing place dialog for the single
		// SelectedItem as read at click time.
		AddCommand("AssignDosingPlace", async () => await OpenAssignDosingPlaceDialog(ctx.SelectedItem));

		#endregion

		#region ChangeConstraintTypes

		// NOTE:
		// * this way we can allow multi-selection
		AddCommand("ChangeConstraintTypes", (IList x) => ConstraintTypeReplace(x, ctx.SelectedItems));

		#endregion

		#endregion
	}
}
