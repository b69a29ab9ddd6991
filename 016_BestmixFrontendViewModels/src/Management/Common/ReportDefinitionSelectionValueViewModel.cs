/*
 * Manages the report definitions chosen for a parent view model's entity. It has a plus button
 * that opens a searchable picker, and a grid of the entity's selection values. Build runs the
 * private constructor, which sets Entity from the parent. It then creates the button collection
 * and the grid context, and both of those read Entity. Adding and removing definitions both call a
 * server function on the parent's entity and send a list of report definition ids. Reordering rows
 * by drag and drop renumbers Sequence locally.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management.Common
{
    /// <summary>
    /// The parent supplies the entity, the HasAccessUpdate flag, user settings, the dialog
    /// provider, the command builder and ExecuteFunction used below.
    /// </summary>
    public sealed class ReportDefinitionSelectionValueViewModel<TParentViewModel> : ViewModelBase, IDisposable
        where TParentViewModel : ViewModelBase, IHasEntity, IHasAccessProperties
    {
        private IHasReportDefinitionSelections _entity;
        private NorrorelMenuItemCollection _buttons;
        private NorrorelGridContext<ReportDefinitionSelectionValue> _reportDefinitionSelectionGridContext;

        private readonly TParentViewModel _parentViewModel;
        private readonly NorrorelUserSettingKey _userSettingKey;
        /// <summary>
        /// Passed with Entity.ForDomainType to GetReportDefinitionType, so one flag picks the type
        /// name that both the picker filter and the grid's fixed filter compare against.
        /// </summary>
        private readonly bool _isReportOverview;

        public IHasReportDefinitionSelections Entity
        {
            get => _entity;
            set => SetField(ref _entity, value);
        }

        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set => SetField(ref _buttons, value);
        }

        public NorrorelGridContext<ReportDefinitionSelectionValue> ReportDefinitionSelectionGridContext
        {
            get => _reportDefinitionSelectionGridContext;
            private set => SetField(ref _reportDefinitionSelectionGridContext, value);
        }

        /// <summary>
        /// The constructor is private, so Build is the way to get an instance, and it always
        /// returns one with Buttons and ReportDefinitionSelectionGridContext already set.
        /// </summary>
        public static ReportDefinitionSelectionValueViewModel<TParentViewModel> Build(
            TParentViewModel viewModel,
            NorrorelUserSettingKey userSettingKey,
            bool isReportOverview = false)
        {
            var vm = new ReportDefinitionSelectionValueViewModel<TParentViewModel>(viewModel, userSettingKey, isReportOverview);

            vm.CreateReportDefinitionSelectionForm();
            vm.CreateReportDefinitionSelectionGridContext();

            return vm;
        }

        private ReportDefinitionSelectionValueViewModel(
            TParentViewModel viewModel,
            NorrorelUserSettingKey userSettingKey,
            bool isReportOverview)
        {
            _parentViewModel = viewModel;
            _userSettingKey = userSettingKey;
            _isReportOverview = isReportOverview;

            // The parent's entity must implement IHasReportDefinitionSelections, since
            // ForDomainType and ReportDefinitionSelections are read through this interface.
            Entity = _parentViewModel.Entity.Cast<IHasReportDefinitionSelections>();
        }

        private void CreateReportDefinitionSelectionForm()
        {
            var itemCollection = new NorrorelMenuItemCollection();

            itemCollection.Add(CreatePlusButton());

            Buttons = itemCollection;
        }

        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            var filter = new NorrorelFilter<ListReportDefinition>();

            // Restricts the picker to definitions whose DomainSubTypeName equals the type name for
            // the entity's domain type and the overview flag.
            filter.AddFilterField(
                NorrorelBooleanOperator.And,
                x => x.DomainSubTypeName,
                NorrorelFilterOperator.Equals,
                BestmixReportDefinitionType.GetReportDefinitionType(Entity.ForDomainType, _isReportOverview).Name);

            var label = BestmixToken.UiLabel_AddReportDefinition;

            // Every optional argument is passed as null, so the picker's items come from the
            // filter set on the next line.
            var viewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListReportDefinition>(
                listItemsProvider: null,
                image: null,
                displayToken: null,
                selectGridOptions: null);

            viewModel.Filter = filter;
            // Sends the ids of the picked definitions to the server function.
            viewModel.EntitiesSelected += async (sender, args) =>
            {
                // The server function receives the picked definitions' ids as an int list and runs
                // against the parent's entity rather than Entity.
                await ExecuteFunction(
                    ApiFunction.AddReportDefinitionsToReportDefinitionSelection,
                    _parentViewModel.Entity,
                    new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            };

            return NorrorelPlusButtonBuilder.Create(label, viewModel);
        }

        private void CreateReportDefinitionSelectionGridContext()
        {
            var gridContext = new NorrorelGridContext<ReportDefinitionSelectionValue>();

            // Shows the linked ReportDefinition as a lookup edit field, followed by a check box
            // bound to Default.
            gridContext.AddSubEntityLookupEditFields(x => x.ReportDefinition);

            gridContext.AddFieldCheckBox(BestmixToken.Field_Default, x => x.Default);

            // A delegate rather than a list, so the grid reads Entity.ReportDefinitionSelections
            // each time and picks up whatever collection the entity currently holds.
            gridContext.DynamicItems = () => Entity.ReportDefinitionSelections;

            // The grid's layout settings are stored under the key supplied to Build, so each host
            // that passes a different key keeps its own settings.
            gridContext.UserSettings = _parentViewModel
                .UserSettingsService
                .Controls
                .GetOrCreateUserSetting(_userSettingKey);

            // The remove entry is offered only while the parent reports update access, and it runs
            // through the parent's command builder.
            gridContext.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(
                    BestmixToken.Button_RemoveReportDefinitions,
                    image: Norrorel.Framework.NorrorelEnums.NorrorelImage.Delete,
                    command: _parentViewModel.CommandBuilder.CreateAsync(
                        async o => await RemoveReportDefinitionSelections()),
                    hasAccess: () => _parentViewModel.HasAccessUpdate),
            };

            gridContext.DragDropMode =
                NorrorelGridDragDropMode.EnableRowDragDrop | NorrorelGridDragDropMode.EnableDataContextFieldDragDrop |
                NorrorelGridDragDropMode.EnableFileDragDrop;
            gridContext.DragDropRelocationHandledByGridControl = true;
            // The grid moves the rows itself, and these two callbacks decide whether a drop may
            // proceed and then fix up Sequence afterwards.
            gridContext.ItemsDropping = ReportDefinitionsDropping;
            gridContext.ItemsAfterDropped = ReportDefinitionSelectionsDropped;

            // Shows only values whose report definition's ReportTypeName equals the same type name
            // used by the picker filter.
            gridContext.FixedFilter = new NorrorelFilter<ReportDefinitionSelectionValue>(
                x => x.ReportDefinition.ReportTypeName,
                NorrorelFilterOperator.Equals,
                BestmixReportDefinitionType.GetReportDefinitionType(Entity.ForDomainType, _isReportOverview).Name);

            ReportDefinitionSelectionGridContext = gridContext;
        }

        private async Task<bool> ReportDefinitionsDropping(
            IList<object> items,
            ReportDefinitionSelectionValue value,
            DragDropTargetMode mode,
            object sourceDataContext,
            bool isSelfOriginated)
        {
            // Gives back isSelfOriginated, so rows dragged within this grid are accepted, while
            // drops from another grid or from files give false.
            return await Task.FromResult(isSelfOriginated);
        }

        private async Task ReportDefinitionSelectionsDropped(
            IList<object> list,
            ReportDefinitionSelectionValue value,
            DragDropTargetMode mode,
            INorrorelGridContext source)
        {
            // Awaits an already completed task, which only gives the async method something to
            // await.
            await Task.FromResult(true);
            // Renumbers from zero in the collection's current order, so after a drop three rows
            // get Sequence 0, 1 and 2.
            var sequence = 0;
            Entity.ReportDefinitionSelections.ForEach(r => r.Sequence = sequence++);
        }

        private async Task RemoveReportDefinitionSelections()
        {
            // If the grid context is null, selectedItems is null, and the IsNullOrEmpty check
            // below returns early for that case as well as for no selection.
            var selectedItems = ReportDefinitionSelectionGridContext?.SelectedItems;

            if (selectedItems.IsNullOrEmpty())
            {
                return;
            }

            // A Yes/No warning box with Yes as the default button; a null result counts as No
            // through GetValueOrDefault.
            if (_parentViewModel.DialogProvider.ShowMessageBox(
                    _parentViewModel,
                    BestmixToken.MsgBox_RemoveSelectedReportDefinitions,
                    BestmixToken.MsgBox_RemoveSelectedReportDefinitionsTitle,
                    MsgBoxButton.YesNo,
                    MsgBoxImage.Warning,
                    false,
                    false,
                    MsgBoxResult.Yes).GetValueOrDefault())
            {
                // Sends ReportDefinitionId values, which are the same kind of ids the add function
                // receives, not ids of the selection rows themselves.
                var ids = selectedItems.Select(row => row.ReportDefinitionId).ToList();

                await _parentViewModel.ExecuteFunction(
                    ApiFunction.RemoveReportDefinitionsFromReportDefinitionSelection,
                    _parentViewModel.Entity,
                    new FunctionArgument().WithIntList(ids));

                // Clears the grid's selection after removal so the removed rows don't stay
                // selected.
                ReportDefinitionSelectionGridContext.ResetSelectedItem();
            }
        }

        public void Dispose()
        {
            // Releases the button collection built by CreateReportDefinitionSelectionForm.
            Buttons?.Dispose();
        }
    }
}
