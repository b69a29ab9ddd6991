/*
 * Edits a recipe project template's recipe-item report definition selections through a grid and a
 * plus button. Build is the only way to create one: it takes the entity from the parent, then
 * builds the buttons, then the grid. The plus button opens a searchable flyout limited to recipe
 * report definitions and adds the chosen ones through an API function. The Delete context menu
 * asks for confirmation and then removes rows through the parent. Drag and drop only reorders rows
 * within the grid and then renumbers their sequence.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Management.FormulaProjectTemplates
{
	/// <summary>
	/// Depends on the parent for its entity, user settings, command builder, dialogs, access check
	/// and removal calls.
	/// </summary>
	public class
		RecipeItemReportDefinitionSelectionValueViewModel<TParentViewModel> : ViewModelBase
		where TParentViewModel : ViewModelBase, IHasEntity, IHasAccessProperties
	{
		/// <summary>
		/// Hides the base Entity with a typed one, and the setter raises a change notification only
		/// when the value actually differs.
		/// </summary>
		public new RecipeProjectTemplate Entity
		{
			get => _entity;
			set
			{
				if (Equals(_entity, value))
				{
					return;
				}

				_entity = value;
				OnPropertyChanged();
			}
		}

		private RecipeProjectTemplate _entity;

		public NorrorelMenuItemCollection Buttons
		{
			get => _buttons;
			set
			{
				if (Equals(_buttons, value))
				{
					return;
				}

				_buttons = value;
				OnPropertyChanged();
			}
		}

		private NorrorelMenuItemCollection _buttons;

		private readonly TParentViewModel _parentViewModel;

		public NorrorelGridContext<ReportDefinitionSelectionValue> ReportDefinitionSelectionGridContext
		{
			get => _reportDefinitionSelectionGridContext;
			private set
			{
				if (Equals(_reportDefinitionSelectionGridContext, value))
				{
					return;
				}

				_reportDefinitionSelectionGridContext = value;
				OnPropertyChanged();
			}
		}

		private NorrorelGridContext<ReportDefinitionSelectionValue> _reportDefinitionSelectionGridContext;

		private readonly NorrorelUserSettingKey _userSettingKey;

		/// <summary>
		/// The constructor is private, so every instance gets its buttons and grid built here, in
		/// that order.
		/// </summary>
		public static RecipeItemReportDefinitionSelectionValueViewModel<TParentViewModel> Build(
			TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey)
		{
			var result = new RecipeItemReportDefinitionSelectionValueViewModel<TParentViewModel>(viewModel,
				userSettingKey);
			result.CreateReportDefinitionSelectionForm();
			result.CreateReportDefinitionSelectionGridContext();
			return result;
		}

		private RecipeItemReportDefinitionSelectionValueViewModel(TParentViewModel viewModel,
			NorrorelUserSettingKey userSettingKey)
		{
			_parentViewModel = viewModel;
			_userSettingKey = userSettingKey;
			// Taken from the parent once; nothing in this class sets it again afterwards.
			Entity = _parentViewModel.Entity.Cast<RecipeProjectTemplate>();
		}

		private void CreateReportDefinitionSelectionForm()
		{
			var menuItems = new NorrorelMenuItemCollection();

			menuItems.Add(CreatePlusButton());
			Buttons = menuItems;
		}

		private NorrorelMenuFlyoutButton CreatePlusButton()
		{
			// Custom filter based on Report Type
			var filter = new NorrorelFilter<ListReportDefinition>();
			// Only report definitions whose subtype name equals the recipe report type's name
			// appear in the flyout.
			filter.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainSubTypeName, NorrorelFilterOperator.Equals,
				BestmixReportDefinitionType
                    .GetReportDefinitionType(BestmixDomainType.Recipe)
					.Name);

            var flyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListReportDefinition>();
            flyoutViewModel.Filter = filter;
			// The ids of the selected definitions go as an int list to the add function, applied
			// to the parent's entity.
			flyoutViewModel.EntitiesSelected += async (sender, args) =>
            {
                await ExecuteFunction(ApiFunction.AddRecipeItemReportDefinitionsToReportDefinitionSelection, _parentViewModel.Entity, new FunctionArgument()
	                .WithIntList(args.Entities.Select(x => x.Id)));
            };

            return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddReportDefinition, flyoutViewModel);
        }

        private void CreateReportDefinitionSelectionGridContext()
		{
			var gridContext = new NorrorelGridContext<ReportDefinitionSelectionValue>();

			gridContext.AddSubEntityLookupEditFields(x => x.ReportDefinition, null, true);

			// Default is edited in place as a checkbox column.
			gridContext.AddFieldCheckBox(BestmixToken.Field_Default, x => x.Default, true);

			// Read through a delegate, so the grid follows the current Entity's collection.
			gridContext.DynamicItems = () => Entity.RecipeItemReportDefinitionSelections;

			// The layout is saved under the key passed to Build, through the parent's user
			// settings.
			gridContext.UserSettings =
                _parentViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(_userSettingKey);

            // Removal is also bound to the Delete key and is enabled only while the parent reports
            // update access.
            gridContext.ContextMenuItems = new NorrorelMenuItemCollection()
            {
                new NorrorelMenuButton(BestmixToken.Button_RemoveReportDefinitions, NorrorelImage.Delete,
                _parentViewModel.CommandBuilder.CreateAsync(
                    async o =>
                    {
                        await RemoveReportDefinitionSelections();
                    },key:Key.Delete), ()=>_parentViewModel.HasAccessUpdate),
            };
			// The grid moves the rows itself; the two handlers below only decide whether a drop is
			// allowed and then renumber.
			gridContext.DragDropMode = NorrorelGridDragDropMode.Both;
			gridContext.DragDropRelocationHandledByGridControl = true;
			gridContext.ItemsDropping = ReportDefinitionsDropping;
			gridContext.ItemsAfterDropped = ReportDefinitionSelectionsDropped;
			// Shows only selections whose report definition has the recipe report type, matching
			// the flyout filter.
			gridContext.FixedFilter = new NorrorelFilter<ReportDefinitionSelectionValue>(x => x.ReportDefinition.ReportTypeName,
				NorrorelFilterOperator.Equals,
                BestmixReportDefinitionType
                    .GetReportDefinitionType(BestmixDomainType.Recipe)
					.Name);

			ReportDefinitionSelectionGridContext = gridContext;
		}

		private async Task<bool> ReportDefinitionsDropping(IList<object> items, ReportDefinitionSelectionValue value,
			DragDropTargetMode mode, object sourceDataContext, bool isSelfOriginated)
		{
			// Drops coming from other sources are refused, so dragging can only reorder rows
			// already in this grid.
			return await Task.FromResult(isSelfOriginated);
		}

		private async Task ReportDefinitionSelectionsDropped(IList<object> list, ReportDefinitionSelectionValue value,
			DragDropTargetMode mode, INorrorelGridContext source)
		{
			await Task.FromResult(true);

			// After the grid has moved the rows, Sequence is renumbered from zero in list order.
			// For example, moving the third of three rows to the top gives it 0 and the other two
			// 1 and 2.
			var sequence = 0;
			Entity.RecipeItemReportDefinitionSelections.ForEach(r => r.Sequence = sequence++);
		}

		private async Task RemoveReportDefinitionSelections()
		{
			// This is null when no grid context exists, and that case is caught by the empty check
			// below.
			var rows = ReportDefinitionSelectionGridContext?.SelectedItems;

			if (rows.IsNullOrEmpty())
			{
				return;
			}

			var confirmation = _parentViewModel.DialogProvider
				.ShowMessageBox(_parentViewModel, BestmixToken.MsgBox_RemoveSelectedReportDefinitions,
					BestmixToken.MsgBox_RemoveSelectedReportDefinitionsTitle);

			// Anything other than an explicit true, including a dismissed dialog, cancels the
			// removal.
			if (confirmation != true)
			{
				return;
			}

			// The report definition ids are sent, not the selection rows themselves.
			var reportDefinitionIds = rows.Select(row => row.ReportDefinitionId).ToList();

			await _parentViewModel.ExecuteFunction(ApiFunction.RemoveRecipeItemReportDefinitionsFromReportDefinitionSelection,_parentViewModel.Entity,  new FunctionArgument()
				.WithIntList(reportDefinitionIds));
			// The selection is cleared only after the removal call has finished.
			ReportDefinitionSelectionGridContext.ResetSelectedItem();
		}
	}
}
