/*
 * Builds the grid column setup for ingredient declaration rows, opens the selection dialogs behind
 * its editable cells and checks a declaration before it is saved. The declaration set given to
 * UpdateSelectedDeclarationSet is shared state: it decides which parameter columns appear, filters
 * the plus button's ingredient list and limits the addenda dialog, so it must be set before those
 * are built or used. Each edit path follows the same order: a dialog is confirmed, the row's id or
 * code collections are rewritten, the pending-changes callback runs, and then the row raises
 * change notifications so its one-way bound display columns refresh. The two Validate methods show
 * a warning listing the offending rows and return false when the save should stop.
 */
namespace Bestmix.Frontend.ViewModels.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Windows.Threading;
	using Norrorel.Framework.NorrorelEnums;
	using Norrorel.Framework.Core;
	using Norrorel.Framework.DomainObjects;
	using Norrorel.Framework.DomainObjectInterfaces;
	using Norrorel.Framework.DynamicQueries;
	using Norrorel.Framework.Enums;
	using Norrorel.Framework.Extensions;
	using Norrorel.Framework.Frontend.Classes.Grid;
	using Norrorel.Framework.Frontend.Classes.Menu;
	using Norrorel.Framework.Frontend.Classes.Selection;
	using Norrorel.Framework.Frontend.Enums;
	using Norrorel.Framework.Frontend.Interfaces.ViewModels;
	using Norrorel.Framework.Frontend.ViewModels;
	using Norrorel.Framework.Frontend.ViewModels.Base;
	using Norrorel.Framework.Frontend.ViewModels.CommonControls;
	using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
	using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
	using Bestmix.Domain;
	using Bestmix.Domain.Blobs;
	using Bestmix.Domain.DomainTypes;
	using Bestmix.Domain.Dtos;
	using Bestmix.Domain.ListObjects;
	using Bestmix.Domain.TranslateTokens;
	using Bestmix.Frontend.ViewModels.Builders;
	using Bestmix.Frontend.ViewModels.Common;
	using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
	using Norrorel.Framework.Frontend.Interfaces.Dialog;

	/// <summary>
	/// Keeps no rows or grid of its own; it reaches the command builder, dialog provider and API
	/// cache through the owning view model passed in.
	/// </summary>
	public class IngredientDeclarationViewModelHelper
	{
		private readonly ViewModelBase _vm;
		/// <summary>
		/// Never null after construction, so the edit methods can invoke it without checking.
		/// </summary>
		private readonly Func<System.Threading.Tasks.Task> _setPendingDeclarationChanges;
		/// <summary>
		/// Null until UpdateSelectedDeclarationSet is called; read by BuildDynamicParameterColumns,
		/// CreateIngredientDeclarationPlusButton and SelectAddenda.
		/// </summary>
		private ListDeclarationSet _selectedDeclarationSet;

		public IngredientDeclarationViewModelHelper(ViewModelBase vm, Func<System.Threading.Tasks.Task> setPendingDeclarationChanges)
		{
			_vm = vm;
			// A null delegate, or a delegate that returns a null task, both give
			// Task.CompletedTask.
			_setPendingDeclarationChanges = () => setPendingDeclarationChanges?.Invoke() ?? System.Threading.Tasks.Task.CompletedTask;
		}

		/// <summary>
		/// Only stores the reference; a context already built keeps its old parameter columns until
		/// CreateIngredientDeclarationContext is called again.
		/// </summary>
		public void UpdateSelectedDeclarationSet(ListDeclarationSet selectedDeclarationSet)
		{
			_selectedDeclarationSet = selectedDeclarationSet;
		}

		/// <summary>
		/// With canEdit true the category, processing aid and multi-select cells are editable and
		/// write back through this helper; with false the same data is shown as labels and rich
		/// text.
		/// </summary>
		public NorrorelGridContext<IngredientDeclarationValue> CreateIngredientDeclarationContext(Expression<Func<IEnumerable<ListDeclarationCategory>>> categories, bool canEdit = true)
		{
			NorrorelGridContext<IngredientDeclarationValue> context = new NorrorelGridContext<IngredientDeclarationValue>();
			context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.DeclarationIngredient.Code);
			context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DeclarationIngredient.DescriptionText).WithIsLabelTextBound().WithApplyRichTextStyle(NorrorelTextStyle.Bold).WithIsHighlighted<IngredientDeclarationValue>(x => x.DeclarationIngredient.FullAllergenHighlight);
			context.AddFieldLabel(BestmixToken.Field_Enumber, x => x.DeclarationIngredient.Enumber);
			context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.DeclarationIngredient.TypeName);
			// Shown with 2 decimals; even with canEdit true, each row can lock the cell through
			// IsRowReadonly.
			context.AddFieldNumeric(BestmixToken.Field_Percentage, x => x.Percentage, canEdit, 2).WithDynamicIsReadonly<IngredientDeclarationValue>(x => x.IsRowReadonly);

			if (canEdit)
			{
				NorrorelGridContext<ListDeclarationCategory> categoryContext =
					ViewModelBase.Builders.GridContextBuilder.CreateComboBoxContext<ListDeclarationCategory>(categories, null, x => x.DescriptionOrNoDescriptionWithoutTags, x => x.Id);

				NorrorelGridField catField = context.AddFieldLookup<int?, string>(BestmixToken.Field_Category, x => x.DefaultCategoryId, x => x.DefaultCategory.DescriptionOrNoDescription, categoryContext, true,
					x => _setPendingDeclarationChanges.Invoke())
					.WithShowClearButton()
					.WithApplyRichTextStyle(NorrorelTextStyle.Bold)
					.WithIsHighlighted<IngredientDeclarationValue>(x => x.DefaultCategory.FullAllergenHighlight)
					.WithDynamicIsReadonly<IngredientDeclarationValue>(x => x.IsRowReadonly);

				// Only additive rows get the required-value marker on the category cell; other
				// rows get no decorator. This matches the rule that
				// ValidateCategoryForAdditiveDeclarationIngredient enforces at save.
				catField.WithDecorator<IngredientDeclarationValue>(cell =>
				{
					if (!cell.CurrentRow.IsTypeAdditive)
					{
						return null;
					}

					return CommonGridCellDecorators.InputResultValueRequired(cell);
				}, x => x.DefaultCategoryId);

				context.AddFieldCheckBox(BestmixToken.Field_ProcessingAid, x => x.ProcessingAid, true,
					_ => _setPendingDeclarationChanges.Invoke()).WithDynamicIsReadonly<IngredientDeclarationValue>(x => x.IsRowReadonly);

				// The multi-select columns are one-way bound, so their values change only through
				// the Select commands, which rewrite the row's collections and raise the display
				// property change.
				context.AddFieldMultiSelect(BestmixToken.Field_Allergens, x => x.AllergensDisplayValue,
						_vm.CommandBuilder.CreateAsync(SelectAllergens), null, false)
					.WithIsOneWayBinding()
					.WithDynamicIsReadonly<IngredientDeclarationValue>(x => x.IsMultiSelectReadOnly)
					.WithApplyRichTextStyle(NorrorelTextStyle.ColorGray);

				context.AddFieldMultiSelect(BestmixToken.Field_Origins, x => x.OriginsDisplayValue,
						_vm.CommandBuilder.CreateAsync(SelectOrigins), null, false)
					.WithIsOneWayBinding()
					.WithDynamicIsReadonly<IngredientDeclarationValue>(x => x.IsMultiSelectReadOnly)
					.WithApplyRichTextStyle(NorrorelTextStyle.ColorGray);

				// Addenda is the only multi-select column given a clear command, which is wired to
				// ClearAddenda.
				context.AddFieldMultiSelect(BestmixToken.Field_Addenda, x => x.AddendaDisplayValue,
						_vm.CommandBuilder.CreateAsync(SelectAddenda), _vm.CommandBuilder.CreateAsync(ClearAddenda), false)
					.WithIsOneWayBinding()
					.WithDynamicIsReadonly<IngredientDeclarationValue>(x => x.IsMultiSelectReadOnly);
			}
			else
			{
				// The read-only category column uses a custom sort handler instead of plain text
				// order.
				context.AddFieldLabelRichText(BestmixToken.Field_Category, x => x.DefaultCategory.DescriptionOrNoDescription, NorrorelTextStyle.Bold)
					.WithCustomSortHandler(new BestmixCustomSortForExtraFormattedDescription());

				context.AddFieldCheckBox(BestmixToken.Field_ProcessingAid, x => x.ProcessingAid, false, null);

				context.AddFieldLabelRichText(BestmixToken.Field_Allergens, x => x.AllergensDisplayValue, NorrorelTextStyle.ColorGray)
					.WithDynamicTooltipBindingPath<IngredientDeclarationValue>(x => x.AllergensToolTipValue);

				context.AddFieldLabelRichText(BestmixToken.Field_Origins, x => x.OriginsDisplayValue, NorrorelTextStyle.ColorGray)
					.WithDynamicTooltipBindingPath<IngredientDeclarationValue>(x => x.OriginsToolTipValue);

				context.AddFieldLabel(BestmixToken.Field_Addenda, x => x.AddendaDisplayValue);
			}

			// Only fields added so far are put in the unlabeled band; this must run before
			// BuildDynamicParameterColumns so that the parameter fields end up alone in their own
			// band.
			context.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
			NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken);
			context.GridFields.ForEach(x => x.Band = emptyBand);
			context.GridBands.Add(emptyBand);

			BuildDynamicParameterColumns(context, canEdit);
			return context;
		}

		private void BuildDynamicParameterColumns(NorrorelGridContext<IngredientDeclarationValue> ctx, bool canEdit)
		{
			// With no set, no parameter list or an empty id list, no parameter band is added and
			// the grid keeps only the unlabeled band.
			if (_selectedDeclarationSet?.Parameters?.EntityIds?.Any() != true)
				return;

			var parameters = _vm.ApiClient.ListObjectCache
				.Get<ListParameter>(_selectedDeclarationSet?.Parameters.EntityIds);

			NorrorelGridBand gridBand = new NorrorelGridBand(NorrorelTranslateToken.Field_Parameter);
			foreach (var parameter in parameters)
			{
				// Each column indexes the row's display and tooltip dictionaries by parameter.Id.
				// A foreach variable is a new variable on each pass, so every lambda captures its
				// own parameter.
				NorrorelTranslateToken header = parameter.DescriptionOrNoDescription.AsToken();
				NorrorelGridField field;

				if (canEdit)
				{
					// ctx.SelectedItem is read when the command runs, not when the column is
					// built, so the dialog acts on the row selected at click time.
					field = ctx.AddFieldMultiSelect(header,
							x => x.ParameterFieldListDisplayValuesList[parameter.Id],
							_vm.CommandBuilder.CreateAsync(() => SelectParameterValues(ctx.SelectedItem, parameter)),
							null,
							false)
						.WithDynamicTooltipBindingPath<IngredientDeclarationValue>(x => x.ParameterFieldListTooltipValuesList[parameter.Id])
						.WithIsOneWayBinding()
						.WithDynamicIsReadonly<IngredientDeclarationRow>(x => x.IsMultiSelectReadOnly)
						.WithShowClearButton(false)
						.WithApplyRichTextStyle(NorrorelTextStyle.ColorGray);
				}
				else
				{
					field = ctx.AddFieldLabel(header, x => x.ParameterFieldListDisplayValuesList[parameter.Id])
						.WithDynamicTooltipBindingPath<IngredientDeclarationValue>(x => x.ParameterFieldListTooltipValuesList[parameter.Id])
						.WithIsLabelTextBound()
						.WithApplyRichTextStyle(NorrorelTextStyle.ColorGray);
				}

				field.Band = gridBand;
			}

			// The band is added once all its fields exist, then ForceGridFieldChange, if set,
			// tells the grid that its columns changed.
			ctx.GridBands.Add(gridBand);
			ctx?.ForceGridFieldChange?.Invoke();
		}

		/// <summary>
		/// Any argument that is not an IngredientDeclarationValue is ignored.
		/// </summary>
		private async System.Threading.Tasks.Task SelectParameterValues(object ingredientDeclarationValueRow, ListParameter parameter)
		{
			if (ingredientDeclarationValueRow is not IngredientDeclarationValue row)
				return;

			// Only the row's own value for this parameter is checked; when the row has none, the
			// dialog opens.
			bool es = row.ParameterDeclarationValues.FirstOrDefault(x => x.ParameterId == parameter.Id)?.Parameter.BlockedBySecurity ?? false;
			if (es)
			{
				_vm.DialogProvider.ShowMessageBox(_vm, BestmixToken.UILabel_ParametersNoAccessRights, BestmixToken.UILabel_ParameterSelection, MsgBoxButton.OK, MsgBoxImage.Information);
				return;
			}

			// The dialog gets the row's own and inherited codes for this parameter as separate
			// sets.
			SelectFieldListCodesDialogViewModel dlg = new SelectFieldListCodesDialogViewModel(
				parameter,
				row.ParameterDeclarationValues.GetCodesByParameterId(parameter.Id).ToHashSet(),
				row.InheritedParameterDeclarationValues.GetCodesByParameterId(parameter.Id).ToHashSet());

			// The dialog is shown through the current dispatcher, and nothing is written unless it
			// returns true.
			await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
			{
				if (await _vm.DialogProvider.ShowDialog(dlg, _vm))
				{
					SetParameterValues(row, dlg.SelectedFieldListCodes, parameter.Id);
				}
			});
		}

		/// <summary>
		/// The existing value is found by a domain key equal to the parameter id as a string, e.g.
		/// "7" for parameter 7; its code list is replaced, or a new value is added when none
		/// exists.
		/// </summary>
		private void SetParameterValues(IngredientDeclarationValue row, HashSet<string> fieldListCodes, int parameterId)
		{
			var existing = row.ParameterDeclarationValues.GetByDomainKey(parameterId.ToString());

			if (existing == null)
			{
				row.ParameterDeclarationValues.Add(new ParameterDeclarationValue
				{
					ParameterId = parameterId,
					ParameterFieldListCodes = fieldListCodes.ToList()
				});
			}
			else
			{
				existing.ParameterFieldListCodes = fieldListCodes.ToList();
			}

			// Any value with no codes is removed, so confirming the dialog with nothing selected
			// deletes the row's entry for that parameter. The list is built with ToList first so
			// that removing items does not change the sequence being read.
			var empties = row.ParameterDeclarationValues
				.Where(x => x.ParameterFieldListCodes.IsNullOrEmpty())
				.ToList();

			foreach (var e in empties)
				row.ParameterDeclarationValues.Remove(e);

			_setPendingDeclarationChanges.Invoke();

			// All three are raised because the parameter columns bind through the display and
			// tooltip dictionaries, not through ParameterDeclarationValues itself.
			row.NotifyOfPropertyChange(nameof(row.ParameterDeclarationValues));
			row.NotifyOfPropertyChange(nameof(row.ParameterFieldListDisplayValuesList));
			row.NotifyOfPropertyChange(nameof(row.ParameterFieldListTooltipValuesList));
		}

		/// <summary>
		/// The offered ingredients must belong to the selected declaration set and have type
		/// Regular or Additive; the filters combine as set AND (Regular OR Additive). The caller's
		/// handler receives the chosen ingredients through EntitiesSelected.
		/// </summary>
		public NorrorelMenuFlyoutButton CreateIngredientDeclarationPlusButton(EventHandler<EntitiesSelectedEventArgs> declarationIngredientsSelected)
		{
			NorrorelTranslateToken addText = BestmixToken.UILabel_Add.WithParams(BestmixDomainType.DeclarationIngredient.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
			var plusButtonCtxModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListDeclarationIngredient>();

			NorrorelFilter<ListDeclarationIngredient> defaultFilter = new NorrorelFilter<ListDeclarationIngredient>(i => i.DeclarationSetId, NorrorelFilterOperator.Is, _selectedDeclarationSet?.Id);
			NorrorelFilter<ListDeclarationIngredient> typeFilter = new NorrorelFilter<ListDeclarationIngredient>();
			typeFilter.AddFilterField(NorrorelBooleanOperator.Or, i => i.TypeName, NorrorelFilterOperator.Is, Bestmix.Domain.NorrorelEnums.DeclarationIngredientType.Regular.Name);
			typeFilter.AddFilterField(NorrorelBooleanOperator.Or, i => i.TypeName, NorrorelFilterOperator.Is, Bestmix.Domain.NorrorelEnums.DeclarationIngredientType.Additive.Name);

			plusButtonCtxModel.Filter = new NorrorelFilter<ListDeclarationIngredient>(NorrorelBooleanOperator.And, defaultFilter, typeFilter);
			plusButtonCtxModel.EntitiesSelected += declarationIngredientsSelected;

			return NorrorelPlusButtonBuilder.Create(addText, plusButtonCtxModel);
		}

		/// <summary>
		/// Does nothing for a non-row argument or a read-only row.
		/// </summary>
		private async System.Threading.Tasks.Task SelectAllergens(object ingredientDeclarationValue)
		{
			if (ingredientDeclarationValue is not IngredientDeclarationValue declarationValue || declarationValue.IsRowReadonly)
				return;

			// If any own or inherited allergen is blocked by security, only a message is shown and
			// the dialog does not open.
			if (declarationValue.Allergens.ListObjects.Any(x => x.BlockedBySecurity) || declarationValue.InheritedAllergens.ListObjects.Any(x => x.BlockedBySecurity))
			{
				_vm.DialogProvider.ShowMessageBox(_vm, BestmixToken.UILabel_AllergenInIngredientNoAccessRights, BestmixToken.UILabel_AllergenSelection, MsgBoxButton.OK, MsgBoxImage.Information);
				return;
			}

			// Fills the Inherent column through DetermineInherent for each list item.
			NorrorelGridContextItemsInvalidator<ListAllergen> ctxInvalidator =
				new NorrorelGridContextItemsInvalidator<ListAllergen>(NorrorelTranslateToken.NullToken, BestmixToken.Field_Inherent, i => i, arg => DetermineInherent(arg, declarationValue));
			NorrorelObservableCollection<int> inheritedAllergenIds = declarationValue.DeclarationIngredient.Allergens.EntityIds;

			// The initial selection is the row's own allergen ids plus the ingredient's allergen
			// ids; the ingredient's ids are also passed again as the last argument.
			SelectFromListDialogViewModel<ListAllergen> dlg =
				new SelectFromListDialogViewModel<ListAllergen>(true, new NorrorelFilter<ListAllergen>(), ctxInvalidator,
					null, null, null, null,
					declarationValue.Allergens.EntityIds.Concat(inheritedAllergenIds), "Description", false, true, inheritedAllergenIds);

			await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
			{
				if (await _vm.DialogProvider.ShowDialog(dlg, _vm))
				{
					SetAllergens(declarationValue, dlg.SelectedItems.Select(x => x.Id));
				}
			});
		}

		/// <summary>
		/// Follows the same steps as SelectAllergens, using origins and their access message.
		/// </summary>
		private async System.Threading.Tasks.Task SelectOrigins(object ingredientDeclarationValue)
		{
			if (ingredientDeclarationValue is not IngredientDeclarationValue declarationValue || declarationValue.IsRowReadonly)
				return;

			if (declarationValue.Origins.ListObjects.Any(x => x.BlockedBySecurity) || declarationValue.InheritedOrigins.ListObjects.Any(x => x.BlockedBySecurity))
			{
				_vm.DialogProvider.ShowMessageBox(_vm, BestmixToken.UILabel_OriginInIngredientNoAccessRights, BestmixToken.UILabel_OriginSelection, MsgBoxButton.OK, MsgBoxImage.Information);
				return;
			}

			NorrorelGridContextItemsInvalidator<ListOrigin> ctxInvalidator =
				new NorrorelGridContextItemsInvalidator<ListOrigin>(NorrorelTranslateToken.NullToken, BestmixToken.Field_Inherent, i => i, arg => DetermineInherent(arg, declarationValue));
			NorrorelObservableCollection<int> inheritedOriginIds = declarationValue.DeclarationIngredient.Origins.EntityIds;

			SelectFromListDialogViewModel<ListOrigin> dlg =
				new SelectFromListDialogViewModel<ListOrigin>(true, new NorrorelFilter<ListOrigin>(), ctxInvalidator,
					null, null, null, null,
					declarationValue.Origins.EntityIds.Concat(inheritedOriginIds), "Description", false, true, inheritedOriginIds);

			await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
			{
				if (await _vm.DialogProvider.ShowDialog(dlg, _vm))
				{
					SetOrigins(declarationValue, dlg.SelectedItems.Select(x => x.Id));
				}
			});
		}

		/// <summary>
		/// Example: the dialog returns {1, 2, 5} and InheritedOrigins holds {2}, so the row's own
		/// origins become {1, 5}.
		/// </summary>
		private void SetOrigins(IngredientDeclarationValue ingredientDeclarationValue, IEnumerable<int> originIds)
		{
			// This query is lazy and runs during AddRange after Clear; that is safe because it
			// reads InheritedOrigins, not the Origins list being cleared.
			IEnumerable<int> ingDecValOrigins = originIds.Where(x => !ingredientDeclarationValue.InheritedOrigins.EntityIds.Contains(x));

			ingredientDeclarationValue.Origins.EntityIds.Clear();
			ingredientDeclarationValue.Origins.EntityIds.AddRange(ingDecValOrigins);

			_setPendingDeclarationChanges.Invoke();
			ingredientDeclarationValue.NotifyOfPropertyChange(nameof(ingredientDeclarationValue.OriginsDisplayValue));
		}

		/// <summary>
		/// Needs a declaration set to have been supplied, since _selectedDeclarationSet is read
		/// here without a null check; the dialog offers only the library texts that the set lists
		/// as addenda.
		/// </summary>
		private async System.Threading.Tasks.Task SelectAddenda(object ingredientDeclarationValue)
		{
			if (ingredientDeclarationValue is not IngredientDeclarationValue declarationValue || declarationValue.IsRowReadonly)
				return;

			NorrorelFilter<ListLibrary> filter = new NorrorelFilter<ListLibrary>(x => x.Id,
				_selectedDeclarationSet.Addenda.Select(a => a.TextId), true);

			SelectFromListDialogViewModel<ListLibrary> dlg = new SelectFromListDialogViewModel<ListLibrary>(true, filter, null,
				null, null, null, null, declarationValue.Addenda.EntityIds);

			await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
			{
				if (await _vm.DialogProvider.ShowDialog(dlg, _vm))
				{
					SetAddenda(declarationValue, dlg.SelectedItems.Select(x => x.Id));
				}
			});
		}

		/// <summary>
		/// Passing an empty list makes SetAddenda remove every current addendum id.
		/// </summary>
		private async System.Threading.Tasks.Task ClearAddenda(object ingredientDeclarationValue)
		{
			if (ingredientDeclarationValue is not IngredientDeclarationValue declarationValue || declarationValue.IsRowReadonly)
				return;

			SetAddenda(declarationValue, Enumerable.Empty<int>());
			await System.Threading.Tasks.Task.CompletedTask;
		}

		/// <summary>
		/// Returns a boxed bool; only a SelectionValue&lt;ListAllergen&gt; whose id is among the
		/// ingredient's allergens gives true, and any other argument gives false.
		/// </summary>
		private object DetermineInherent(object arg, IngredientDeclarationValue ingredientDeclaration)
		{
			return arg is SelectionValue<ListAllergen> allergen &&
				   ingredientDeclaration.DeclarationIngredient.Allergens.EntityIds.Contains(allergen.Value.Id);
		}

		/// <summary>
		/// Same scheme as SetOrigins: ids already in InheritedAllergens are dropped, and the rest
		/// replace the row's own allergens.
		/// </summary>
		private void SetAllergens(IngredientDeclarationValue ingredientDeclarationValue, IEnumerable<int> allergenIds)
		{
			IEnumerable<int> ingDecValAllgs = allergenIds.Where(x => !ingredientDeclarationValue.InheritedAllergens.EntityIds.Contains(x));
			ingredientDeclarationValue.Allergens.EntityIds.Clear();
			ingredientDeclarationValue.Allergens.EntityIds.AddRange(ingDecValAllgs);

			_setPendingDeclarationChanges.Invoke();
			ingredientDeclarationValue.NotifyOfPropertyChange(nameof(ingredientDeclarationValue.AllergensDisplayValue));
		}

		/// <summary>
		/// Applies a difference instead of clearing the list, so ids kept in the selection stay in
		/// place. Example: current {3, 4} and selected {4, 6} add 6 and remove 3, which leaves {4,
		/// 6}.
		/// </summary>
		private void SetAddenda(IngredientDeclarationValue ingredientDeclarationValue, IEnumerable<int> addendaIds)
		{
			// Both lists are built with ToList before the collection changes, because each query
			// reads Addenda.EntityIds, which the next lines modify.
			IEnumerable<int> ingDecValAdds = addendaIds.Where(x => !ingredientDeclarationValue.Addenda.EntityIds.Contains(x)).ToList();
			var addendasToDelete = ingredientDeclarationValue.Addenda.EntityIds.Where(x => !addendaIds.Contains(x)).ToList();

			ingredientDeclarationValue.Addenda.EntityIds.AddRange(ingDecValAdds);
			ingredientDeclarationValue.Addenda.EntityIds.RemoveRange(addendasToDelete);

			_setPendingDeclarationChanges.Invoke();
			ingredientDeclarationValue.NotifyOfPropertyChange(nameof(ingredientDeclarationValue.AddendaDisplayValue));
		}

		/// <summary>
		/// Returns true when no duplicates are found; otherwise it shows one line per duplicated
		/// ingredient and returns false.
		/// </summary>
		public bool ValidateDeclarationUnicity(IEnumerable<IngredientDeclarationValue> declaration)
		{
			List<IngredientDeclarationValue> declarationValues = GetNotUniqueDeclarationIngredients(declaration);
			if (declarationValues != null && declarationValues.Any())
			{
				// Each offending row adds a line naming its set and ingredient, plus its category
				// when one is set.
				string message = BestmixToken.MsgBox_SaveFailedCombinationIngredientAndCategoryNotUnique.TokenTranslatedValue + "\n";
				declarationValues.ForEach(x =>
				{
					message += $"\nDeclaration set {x.DeclarationSet.Code} - {x.DeclarationSet.DescriptionOrNoDescription} - " +
							   $"Combination {x.DeclarationIngredient.Code} - {x.DeclarationIngredient.DescriptionOrNoDescriptionWithoutTags}{(x.DefaultCategoryId.HasValue ? " - " + x.DefaultCategory.DescriptionOrNoDescriptionWithoutTags : "")}";
				});

				_vm.DialogProvider.ShowMessageBox(_vm, NorrorelTranslateToken.FromText(message), NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Warning);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns false, after showing the listed rows, when any additive row has no category.
		/// </summary>
		public bool ValidateCategoryForAdditiveDeclarationIngredient(IEnumerable<IngredientDeclarationValue> declaration)
		{
			List<IngredientDeclarationValue> declarationValues = GetAdditiveDeclarationIngredientsWithoutCategory(declaration);
			if (declarationValues != null && declarationValues.Any())
			{
				string message = BestmixToken.MsgBox_SaveFailedCategoryNotSelected.TokenTranslatedValue + "\n";
				declarationValues.ForEach(x =>
				{
					message += $"\nDeclaration set {x.DeclarationSet.Code} - {x.DeclarationSet.DescriptionOrNoDescription} - " +
							   $"Declaration ingredient {x.DeclarationIngredient.Code} - {x.DeclarationIngredient.DescriptionOrNoDescriptionWithoutTags}";
				});

				_vm.DialogProvider.ShowMessageBox(_vm, NorrorelTranslateToken.FromText(message), NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Warning);
				return false;
			}

			return true;
		}

		private static List<IngredientDeclarationValue> GetNotUniqueDeclarationIngredients(IEnumerable<IngredientDeclarationValue> declaration)
		{
			// Rows are duplicates when set, ingredient, category and method ids all match.
			// DistinctBy then keeps the first row for each ingredient id, so three matching rows
			// for ingredient 10 give one message line.
			return declaration.GroupBy(x => new { x.DeclarationSetId, x.DeclarationIngredientId, x.DefaultCategoryId, x.DeclarationMethodId })
				.Where(x => x.Count() > 1)
				.SelectMany(x => x)
				.DistinctBy(x => x.DeclarationIngredientId)
				.ToList();
		}

		/// <summary>
		/// Additive is detected by comparing the type name, and a null DefaultCategoryId counts as
		/// having no category.
		/// </summary>
		private static List<IngredientDeclarationValue> GetAdditiveDeclarationIngredientsWithoutCategory(IEnumerable<IngredientDeclarationValue> declaration)
		{
			return declaration.Where(x => x.DeclarationIngredient.TypeName == Bestmix.Domain.NorrorelEnums.DeclarationIngredientType.Additive.Name && !x.DefaultCategoryId.HasValue)
				.ToList();
		}
	}
}
