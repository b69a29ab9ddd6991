/*
 * Serves the formula composition grid with context actions and cell decorations.
 * EditIncludedIngredientOverlay picks one of three dialogs for an ingredient row, and once the
 * dialog closes it clears the row's newly-added state. If anything changed, it runs
 * AfterIncludedIngredientEdited, which recalculates the formula through shared functions and
 * refreshes the controller. The decorators cast the cell's current row to CompositionRow and build
 * a NorrorelGridCellDecoration of icons and colours. The restriction and amount-base decorators
 * delegate their base styling to CommonGridCellDecorators. RestoreRoundedWeight hands a
 * shared-function JSON result to the edit view model, and ExpandAll/CollapseAll forward to
 * CompositionContext.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Caliburn.Micro;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
	public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase,
		IFormulaCompositionControlViewModel,
		IHasEntity,
		IHandle<RecipeSwingHelper.SwingConstraintsChanged>,
		IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>,
		INorrorelGridPasteContentHandler
		where TFormula : Formula
	{
		/// <summary>
		/// Chooses the dialog from customer ids. If both the row's and the formula's customer id
		/// are -1, it opens the site overlay keyed on the formula's SiteId. If only the row's is
		/// -1, it opens the customer overlay keyed on the formula's CustomerId. Otherwise it opens
		/// the included-ingredient editor. Example: row customer -1 with formula customer 17 opens
		/// the customer overlay for 17.
		/// </summary>
		private async Task EditIncludedIngredientOverlay(CompositionRow ctxSelectedItem)
		{
			// Returns without a dialog, and without clearing newly-added state, for null rows,
			// non-ingredient materials, users lacking overlay edit access, and product-only
			// materials.
			if (ctxSelectedItem is null || ctxSelectedItem.MaterialTypeName != BestmixDomainType.Ingredient.Name ||
			    !HasAccessEditIngredientOverlay || ctxSelectedItem.IsProductOnlyMaterial)
			{
				return;
			}

			// The site and customer ids come from the formula the row belongs to, resolved by its
			// ParentFormulaTypedId, not necessarily from the top-level Formula.
			var ctxFormula = Formula.GetSelfOrSubFormula(ctxSelectedItem.ParentFormulaTypedId);
			// The ListIngredient view is needed for TemplateId and for the site/customer analysis
			// lock flags.
			var ingredient = ctxSelectedItem.Material.Cast<ListIngredient>();

			bool isCurrentOverlayChanged;
			var parentVm = FormulaCompositionViewModel.FormulaEditViewModel;

			if (ctxSelectedItem.Customer.Id == -1 && ctxFormula.CustomerId == -1) //Site and Site
			{
				// A locked analysis without the ignore permission ends the method after
				// IsLockedAnalysis shows its message box, so no dialog opens and the newly-added
				// state is left as is.
				if (IsLockedAnalysis(BestmixDomainType.Site, ingredient))
				{
					return;
				}

				var dlg = new IngredientOverlayDialogViewModel<ListSite, IngredientSiteOverlay, ListIngredientSiteOverlay>(ctxSelectedItem.Material.Id, ctxSelectedItem.Material.Code,
					ctxSelectedItem.Material.DescriptionOrNoDescription,
					new NorrorelTypedId { DomainTypeName = BestmixDomainType.IngredientTemplate.Name, Id = ingredient.TemplateId },
					ctxFormula.SiteId, null, ctxSelectedItem.CompositionValue?.MaterialDescription)
				{
					TabManager = TabManager,
					IsViewMode = IsViewMode
				};
				// The dialog is awaited, so IsCurrentOverlayChanged is read only after the window
				// has closed.
				await DialogProvider.ShowWindow(dlg, true, parentVm);
				isCurrentOverlayChanged = dlg.IsCurrentOverlayChanged;
			}
			else if (ctxSelectedItem.Customer.Id == -1) //customer and site
			{
				if (IsLockedAnalysis(BestmixDomainType.Customer, ingredient))
				{
					return;
				}

				var dlg = new IngredientOverlayDialogViewModel<ListCustomer, IngredientCustomerOverlay, ListIngredientCustomerOverlay>(ctxSelectedItem.Material.Id, ctxSelectedItem.Material.Code,
					ctxSelectedItem.Material.DescriptionOrNoDescription,
					new NorrorelTypedId { DomainTypeName = BestmixDomainType.IngredientTemplate.Name, Id = ingredient.TemplateId },
					ctxFormula.CustomerId, null, ctxSelectedItem.CompositionValue?.MaterialDescription)
				{
					TabManager = TabManager,
					IsViewMode = IsViewMode
				};
				await DialogProvider.ShowWindow(dlg, true, parentVm);
				isCurrentOverlayChanged = dlg.IsCurrentOverlayChanged;
			}
			else
			{
				// This branch does no lock check and passes the top-level Formula rather than
				// ctxFormula.
				var dlg = new IncludedIngredientEditDialogViewModel(Formula, ctxSelectedItem.Material.Id,
					ctxSelectedItem.MaterialConstraint?.IngredientOverlayDescription)
				{
					IsViewMode = IsViewMode
				};
				await DialogProvider.ShowWindow(dlg, true, parentVm);
				isCurrentOverlayChanged = dlg.IsIngredientChanged;
			}

			// Runs on every path that showed a dialog, whether or not the dialog reported a
			// change.
			ResetNewStateForNewlyAddedMaterial(ctxSelectedItem);

			if (isCurrentOverlayChanged)
			{
				await AfterIncludedIngredientEdited(ctxSelectedItem.Material.Id);
			}
		}

		/// <summary>
		/// Returns true only when the ingredient's lock flag for the given type is set and the user
		/// lacks the matching ignore permission; it shows a message box in that case. Any type
		/// other than Site is treated as Customer, for both the flag and the permission.
		/// </summary>
		private bool IsLockedAnalysis(NorrorelDomainType domainType, ListIngredient ingredient)
		{
			bool isLockAnalysis = domainType.Name == BestmixDomainType.Site.Name ? ingredient.LockSiteAnalysis : ingredient.LockCustomerAnalysis;
			if (isLockAnalysis)
			{
				var permission = domainType.Name == BestmixDomainType.Site.Name
					? BestmixFunctionPermission.IngredientFunction_IgnoreLockSiteAnalysis
					: BestmixFunctionPermission.IngredientFunction_IgnoreLockCustomerAnalysis;

				// ReSharper disable once InvertIf
				if (!Permissions.HasFunctionPermission(permission, false))
				{
					DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_LockOverlays.WithParams(domainType.TranslateToken),
						BestmixToken.MsgBox_LockOverlaysTitle);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The order matters. First the formula's copy of the ingredient is updated, then analyses
		/// are recomputed. For recipes, allergens and claims are then recalculated before the
		/// controls are refreshed, so the controls show the new values. The controller is notified
		/// last.
		/// </summary>
		private async Task AfterIncludedIngredientEdited(int ingredientId)
		{
			await ExecuteSharedFunction<Formula>(SharedFunction.FormulaUpdateIngredient, Formula,
				new FunctionArgument().WithInt(ingredientId));

			await AnalysisChanged();
			if (Formula is RecipeBase)
			{
				await ExecuteSharedFunction<Formula>(SharedFunction.FormulaCalculateAllergensAndClaims, Formula);

				Controller.RefreshAllergensAndClaims();
				await Controller.InvalidateAllergenControl(false);
				await Controller.InvalidateClaimControl(false);

				// Flags both sections as changed in the formula's change management, since the
				// recalculation may have altered them.
				Formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Claims);
				Formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Allergens);
			}

			await Controller.OnAfterIncludedIngredientEdited(ingredientId);
		}

		private async Task RestoreRoundedWeight(CompositionRow selectedItem)
		{
			// The two flags are passed by position: evaluation first, financial second. Swapping
			// them changes what the shared function receives.
			var restoreResult = await ExecuteSharedFunction<Formula>(SharedFunction.FormulaRestoreRoundedWeight, Formula,
				new FunctionArgument().WithBoolList(new List<bool>
				{
					AutomaticRunEvaluationEquation,
					AutomaticRunFinancialEquation
				}));

			// The function's result comes back as JSON and is deserialized before the edit view
			// model applies it.
			var result = restoreResult.Result.Json.FromJson<ExecutedFormulaFunctionResult>();

			await FormulaCompositionViewModel.FormulaEditViewModel.OnAfterExecutedFormulaFunction(result);

			ResetNewStateForNewlyAddedMaterial(selectedItem);
		}

		/// <summary>
		/// Collects the row's visual constraint bounds, all null when the row has no
		/// MaterialConstraint, and lets the common decorator style the cell. It then adds one icon
		/// for sub-row main-constraint overrides or production-parameter sourced values.
		/// </summary>
		private NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
		{
			var row = (CompositionRow)x.CurrentRow;

			var minimumRestriction = row.MaterialConstraint?.VisualMinimum;
			var maximumRestriction = row.MaterialConstraint?.VisualMaximum;
			var lowerLimitRestriction = row.MaterialConstraint?.VisualLowerLimit;
			var upperLimitRestriction = row.MaterialConstraint?.VisualUpperLimit;
			var rootMinimumRestriction = row.MaterialConstraint?.VisualRootMinimum;
			var rootMaximumRestriction = row.MaterialConstraint?.VisualRootMaximum;

			var base1 = row.CompositionValue?.VisualAmountOnType;
			var amountPercentageBase = row.CompositionValue?.VisualAmountPercentage;

			// Swing bounds are forced to null when the formula does not use swing constraints, so
			// the common decorator gets no swing limits.
			var swingMinimum = !Formula.SwingUseConstraints ? (double?)null : row.VisualSwingMinimum;
			var swingMaximum = !Formula.SwingUseConstraints ? (double?)null : row.VisualSwingMaximum;

			var limitsCommandId = row.MaterialConstraint?.LimitsCommandId;
			var minMaxCommandId = row.MaterialConstraint?.MinMaxCommandId;

			var isLimitMinMaxOverwritten = row.MaterialConstraint?.IsLimitsFrameworkValueOverwritten ?? false;
			var isMinMaxFrameworkValueOverwritten = row.MaterialConstraint?.IsMinMaxFrameworkValueOverwritten ?? false;

			// True only for RecipeBase formulas that carry push/pull data.
			var isPushPullFormula = Formula is RecipeBase { HasPushPullData: true };

			var result = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName: fieldName,
				minimum: minimumRestriction,
				maximum: maximumRestriction,
				lowerLimit: lowerLimitRestriction,
				upperLimit: upperLimitRestriction,
				value: base1,
				row: row,
				hasPushPullData: isPushPullFormula,
				isTopLevelRow: row.IsTopLevel,
				rootMinimum: rootMinimumRestriction,
				rootMaximum: rootMaximumRestriction,
				optimizationType: _solverModelOptimizationType,
				valueForSwing: amountPercentageBase, swingMinimum: swingMinimum, swingMaximum: swingMaximum) { LimitsCommandId = limitsCommandId, MinMaxCommandId = minMaxCommandId, IsLimitsFrameworkValueOverwritten = isLimitMinMaxOverwritten, IsMinMaxFrameworkValueOverwritten = isMinMaxFrameworkValueOverwritten });

			// nameof yields only the last identifier, so fieldName is compared with plain property
			// names such as "VisualMinimum". This branch applies to min/max/limit columns that
			// hold a value.
			if (fieldName == nameof(CompositionRow.MaterialConstraint.VisualMinimum) && (row.MaterialConstraint?.VisualMinimum != null)
			    || fieldName == nameof(CompositionRow.MaterialConstraint.VisualMaximum) && (row.MaterialConstraint?.VisualMaximum != null)
			    || fieldName == nameof(CompositionRow.MaterialConstraint.VisualLowerLimit) && (row.MaterialConstraint?.VisualLowerLimit != null)
			    || fieldName == nameof(CompositionRow.MaterialConstraint.VisualUpperLimit) && (row.MaterialConstraint?.VisualUpperLimit != null))
			{
				// On a sub-row, a main constraint type means the value is shown as overruled by
				// the main restriction.
				if (!row.IsTopLevel && row.ConstraintType?.IsMainConstraint() is true)
				{
					result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValidityChecks, BestmixToken.ErrMsg_OverruledByMainRestriction));
				}
			}
			else if (fieldName == nameof(CompositionRow.MaterialConstraint.VisualProductionMinimum) && (row.MaterialConstraint?.VisualProductionMinimum != null)
			         && ((row.MaterialConstraint?.ProductionMinimumFromMaterialInfo != true) || (row.MaterialConstraint?.ProductionMinimumFromProductionParameters ?? false) || (row.MaterialConstraint?.CapacityFromProductionParameters ?? false))
			         || fieldName == nameof(CompositionRow.MaterialConstraint.VisualCapacity) && (row.MaterialConstraint?.VisualCapacity != null)
			         && ((row.MaterialConstraint?.CapacityFromMaterialInfo != true) || (row.MaterialConstraint?.CapacityFromProductionParameters ?? false))
			         || fieldName == nameof(CompositionRow.MaterialConstraint.VisualStepValue) && (row.MaterialConstraint?.VisualStepValue != null)
			         && (((row.MaterialConstraint?.StepValueFromMaterialInfo != true) ||
			            (row.MaterialConstraint?.StepValueFromProductionParameters ?? false)) &&
			             (row.MaterialConstraint?.StepValueFromLoadingSheet != true)))
			{
				// Example: a step value taken from material info and not from production
				// parameters gets no icon. A step value from the loading sheet never gets one. A
				// production minimum is also flagged when the capacity comes from production
				// parameters.
				result.Icons.Add(new NorrorelGridIcon(BestmixImage.ProductionParameters,
					BestmixToken.ErrMsg_FromProductionParameters));
			}

			return result;
		}

		/// <summary>
		/// Icons accumulate in a fixed order: newly added, sub-recipe changed, sub-optimal, row
		/// image, then consolidated constraints.
		/// </summary>
		private NorrorelGridCellDecoration ValueDecoratingCode(RowCellValue x)
		{
			var row = (CompositionRow)x.CurrentRow;
			var value = row.CompositionValue?.Not100Percent;

			var retVal = new NorrorelGridCellDecoration();


			// Only top-level rows whose material typed id is in _newlyAddedMaterialTypedIds get
			// the newly-added icon.
			if (row.IsTopLevel && _newlyAddedMaterialTypedIds.Contains(row.MaterialTypedId))
			{
				retVal.Icons.Add(new NorrorelGridIcon(BestmixImage.AddedMaterial, BestmixToken.Tooltip_NewlyAdded));
			}

			AddSubRecipeIsChangedIcon(row, retVal);

			AddSubOptimalIcon(row, retVal);

			if (row.Image != null)
			{
				var image = row.Image;
				// The four recipe images get a tooltip; any other image is shown without one.
				if (image.Equals(BestmixImage.RecipeManual))
				{
					retVal.Icons.Add(new NorrorelGridIcon(image, BestmixToken.Field_ManualRecipe));
				}
				else if (image.Equals(BestmixImage.Recipe))
				{
					retVal.Icons.Add(new NorrorelGridIcon(image, BestmixToken.Field_OptimizableRecipe));
				}
				else if (image.Equals(BestmixImage.FixedRecipe))
				{
					retVal.Icons.Add(new NorrorelGridIcon(image, BestmixToken.Field_FixedRecipe));
				}
				else if (image.Equals(BestmixImage.BlockedRecipe))
				{
					retVal.Icons.Add(new NorrorelGridIcon(image, BestmixToken.Field_BlockedRecipe));
				}
				else
				{
					retVal.Icons.Add(new NorrorelGridIcon(image));
				}
			}

			// Not100Percent is nullable, and null is treated like false, so there is no error
			// colouring.
			if (value == true)
			{
				retVal.BackgroundColor = BestmixColor.GridCellColorError;
				retVal.TextColor = BestmixColor.White;
				retVal.BackgroundOpacity = 1;
			}

			// ReSharper disable once InvertIf
			if (row.IsConsolidatedExtraConstraintDefined || row.IsExtraConstraintDefined || (row.IsRecipeBase && row.IsMainCombDefined))
			{
				// Shown when an extra or consolidated extra constraint exists, or when a
				// RecipeBase row has a main combination defined.
				retVal.Icons.Add(new NorrorelGridIcon(BestmixImage.ConsolidatedComposition,
					BestmixToken.Tooltip_ConsolidatedExtraConstraintDefined));
			}

			return retVal;
		}

		/// <summary>
		/// Uses the same error colouring as the code column but adds only the sub-recipe-changed
		/// icon.
		/// </summary>
		private NorrorelGridCellDecoration ValueDecoratingDescription(RowCellValue x)
		{
			var row = (CompositionRow)x.CurrentRow;
			var value = row.CompositionValue?.Not100Percent;

			var retVal = new NorrorelGridCellDecoration();

			if (value == true)
			{
				retVal.BackgroundColor = BestmixColor.GridCellColorError;
				retVal.TextColor = BestmixColor.White;
				retVal.BackgroundOpacity = 1;
			}

			AddSubRecipeIsChangedIcon(row, retVal);

			return retVal;
		}

		/// <summary>
		/// Appends to an existing decoration and does nothing when the row's sub-recipe is
		/// unchanged.
		/// </summary>
		private static void AddSubRecipeIsChangedIcon(CompositionRow row, NorrorelGridCellDecoration result)
		{
			if (!row.SubRecipeIsChanged)
			{
				return;
			}

			result.Icons.Add(new NorrorelGridIcon(BestmixImage.Asterisk, BestmixToken.Tooltip_SubrecipeChanged));
		}

		/// <summary>
		/// Appends the sub-optimal icon to an existing decoration only when the row is flagged
		/// sub-optimal.
		/// </summary>
		private static void AddSubOptimalIcon(CompositionRow row, NorrorelGridCellDecoration result)
		{
			if (!row.IsSubOptimal)
			{
				return;
			}

			result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueUpDown, BestmixToken.Tooltip_SuboptimalSubrecipe));
		}


		private NorrorelGridCellDecoration ScrapDecorator(RowCellValue x)
		{
			var row = (CompositionRow)x.CurrentRow;

			var result = new NorrorelGridCellDecoration();

			if (row.VisualScrapValue != null && !row.HasOverwrittenScrapValue)
			{
				// The null cast selects the constructor overload that takes a translate token,
				// giving an icon with no tooltip. The icon appears only for a scrap value that is
				// not overwritten.
				result.Icons.Add(new NorrorelGridIcon(BestmixImage.Material, (NorrorelTranslateToken)null));
			}

			return result;
		}

		/// <summary>
		/// Main field names are mapped to their non-main counterpart, and the matching main amount
		/// base is remembered. Example: on a sub-row, a field of VisualAmountPercentageMain with
		/// AmountBaseName equal to PercentageMain's name decorates under
		/// VisualAmountPercentageMain. Any other base decorates under VisualAmountPercentage.
		/// </summary>
		private NorrorelGridCellDecoration AmountBaseDecorator(RowCellValue x, string fieldName, bool onlyOnTopLevel = false,
			bool onlyOnNotTopLevel = false)
		{
			var row = (CompositionRow)x.CurrentRow;

			//Remember amount base that was shown main before.
			string? amountBase = null;
			var fixFieldName = fieldName;
			if (fixFieldName == nameof(CompositionRow.CompositionValue.VisualAmountPercentageMain))
			{
				fixFieldName = nameof(CompositionRow.CompositionValue.VisualAmountPercentage);
				amountBase = BestmixAmountBase.PercentageMain.Name;
			}
			else if (fixFieldName == nameof(CompositionRow.CompositionValue.VisualAmountPercentageDMMain))
			{
				fixFieldName = nameof(CompositionRow.CompositionValue.VisualAmountPercentageDM);
				amountBase = BestmixAmountBase.PercentageOnDryMatterMain.Name;
			}
			else if (fixFieldName == nameof(CompositionRow.CompositionValue.VisualAmountPercentageRefMain))
			{
				fixFieldName = nameof(CompositionRow.CompositionValue.VisualAmountPercentageRef);
				amountBase = BestmixAmountBase.PercentageOnReferenceNutrientMain.Name;
			}

			if (row.IsTopLevel)
			{
				// On top-level rows the remembered base is discarded, so isTargetMainAndShowBefore
				// can hold there only when AmountBaseName is null.
				amountBase = null;
			}

			var result = new NorrorelGridCellDecoration();
			// Top-level rows whose amount base is a main base get an empty decoration.
			if (row.IsTopLevel && row.CompositionValue?.AmountBaseName != null && row.CompositionValue.AmountBaseName.EndsWith("Main"))
			{
				return result;
			}

			var isTargetMainAndShowBefore = fixFieldName != fieldName && row.CompositionValue?.AmountBaseName == amountBase;

			// onlyOnTopLevel excludes sub-rows and onlyOnNotTopLevel excludes top-level rows, but
			// a matching main base overrides both filters.
			if ((row.IsTopLevel || !onlyOnTopLevel) &&
			    (row.IsNotTopLevel || !onlyOnNotTopLevel)
			    || isTargetMainAndShowBefore)
			{
				// Rows constrained as an external amount sum get no amount-base decoration.
				if (row.ConstraintType == BestmixFormulaMaterialConstraintType.AmountExternalSum)
				{
					return result;
				}

				CommonGridCellDecorators.AmountBaseDecorator(result, isTargetMainAndShowBefore ? fieldName : fixFieldName, row.CompositionValue?.AmountBaseName);
			}

			return result;
		}

		/// <summary>
		/// Expands synchronously and returns an already completed task.
		/// </summary>
		private Task ExpandAll()
		{
			CompositionContext.ExpandAllNodes();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Collapses synchronously and returns an already completed task.
		/// </summary>
		private Task CollapseAll()
		{
			CompositionContext.CollapseAllNodes();
			return Task.CompletedTask;
		}
	}
}
