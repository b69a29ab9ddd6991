/*
 * Edits a task definition together with its ordered list of actions, and lists allergen selection
 * tables with checks before copy and edit. Opening a task definition builds one child view model
 * per action in Sequence order, or one new child when the definition has none. The Move Up, Move
 * Down and Delete buttons act on the selected child and then renumber every Sequence from 0, so a
 * Sequence also serves as the child's position in the collection. Saving validates the header,
 * then each child, then the tabs, and stops on any error. The public checkbox runs a server
 * function, clears actions that point at private configurations, and refreshes each child's
 * configuration filter.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Business.Validators;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.WpfControls;

namespace Bestmix.Frontend.ViewModels.Main
{
    public class TaskDefinitionEditViewModel : EditViewModelBase<TaskDefinition>, IHasTabIndexValidation
    {
        /// <summary>
        /// AddTask will not add a child once the collection holds this many; it does so without a
        /// message.
        /// </summary>
        private const int MAX_TASKS = 20;
        private NorrorelMenuItemCollection actionButtons;
        private bool isPublicReadonly;

        /// <summary>
        /// Also true when Entity is null or IsValid is null, so a missing entity counts as invalid.
        /// </summary>
        public override bool HasValidationErrors => Entity?.IsValid != true;

        /// <summary>
        /// These indexes must match the tab order in the view, because GetFieldsOnTab maps each
        /// index to the fields shown on that tab.
        /// </summary>
        const int TabIndexGeneral = 0;
        const int TabIndexActions = 1;
        private int selectedTabIndex = 0;
        public ObservableCollection<TaskDefinitionActionEditViewModel> TaskDefinitionActionEditViewModelCollection { get => taskDefinitionActionEditViewModelCollection; set { if (Equals(taskDefinitionActionEditViewModelCollection, value)) return; taskDefinitionActionEditViewModelCollection = value; OnPropertyChanged(nameof(TaskDefinitionActionEditViewModelCollection)); } }

        public NorrorelMenuItemCollection ActionButtons { get => actionButtons; set { if (Equals(actionButtons, value)) return; actionButtons = value; OnPropertyChanged(nameof(ActionButtons)); } }

        public bool CanCreatePublicTaskDefinition => Permissions.HasFunctionPermission(BestmixFunctionPermission.TaskDefinitionFunction_CreatePublicItem);

        /// <summary>
        /// Only this class sets this value, after an open and after a save; the checkbox's
        /// read-only state is read from it each time.
        /// </summary>
        public bool IsPublicReadonly { get => isPublicReadonly; private set { if (isPublicReadonly == value) return; isPublicReadonly = value; OnPropertyChanged(nameof(IsPublicReadonly)); } }

        /// <summary>
        /// Creating needs the base permission and also either a private entity or the permission to
        /// create public items; a null Entity counts as not private.
        /// </summary>
        public override bool HasAccessCreate => base.HasAccessCreate && ((Entity?.IsPrivate ?? false) || CanCreatePublicTaskDefinition);

        /// <summary>
        /// User and UserId are left out of validation; each read returns a new set.
        /// </summary>
        public override HashSet<string> ValidationFieldNamesToExclude => new() { nameof(TaskDefinition.User), nameof(TaskDefinition.UserId) };

        /// <summary>
        /// Only indexes 0 and 1 have fields, through GetFieldsOnTab; the rest of the ten slots stay
        /// unused here.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                if (selectedTabIndex == value)
                    return;
                selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// The general tab reports the fields bound in the header form; the actions tab reports
        /// only the aggregate AreActionsValid, so an error in any action marks the whole tab. Any
        /// other index has no fields.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            switch (tabIndex)
            {
                case TabIndexGeneral:
                    return TabValidator.GetBoundFields(HeaderFormContext);
                case TabIndexActions:
                    return new List<string> { nameof(TaskDefinition.AreActionsValid) };
                default:
                    return new List<string>();
            }
        }

        private ObservableCollection<TaskDefinitionActionEditViewModel> taskDefinitionActionEditViewModelCollection = new ObservableCollection<TaskDefinitionActionEditViewModel>();

        /// <summary>
        /// Adds a child for each action to the collection as it stands, without clearing it;
        /// LoadSteps is the path that clears first.
        /// </summary>
        public async Task<TaskDefinition> OpenEntity(int taskDefinitionId)
        {
            Entity = await ApiClient.Open<TaskDefinition>(taskDefinitionId);

            // Load steps
            foreach (var action in Entity.TaskDefinitionActions.OrderBy(x => x.Sequence))
            {
                var viewModel = new TaskDefinitionActionEditViewModel(this);
                // The child receives the whole definition plus a sequence number, so it finds its
                // action by Sequence rather than holding the action directly.
                viewModel.OpenEntity(Entity, action.Sequence);
                TaskDefinitionActionEditViewModelCollection.Add(viewModel);
            }

            return Entity;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The button collection is built once, at initialization; the buttons read the current
            // selection each time they run.
            ActionButtons = CreateActionButtons();
        }

        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            // The list is rebuilt before the validator is replaced, so validation after an open
            // always works on freshly loaded children.
            LoadSteps();

            Validator = new TaskDefinitionValidator(this);

            // Example: a private definition and a user with the public-create permission gives
            // false, so the box is editable; once the definition is public, or without the
            // permission, it is locked.
            IsPublicReadonly = Entity?.IsPublic == true || !CanCreatePublicTaskDefinition;
        }

        public override async Task OnAfterEntitySaved()
        {
            await base.OnAfterEntitySaved();

            // Recomputed because saving can change IsPublic.
            IsPublicReadonly = Entity?.IsPublic == true || !CanCreatePublicTaskDefinition;
        }

        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<TaskDefinition> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);

            // One-way binding means ticking the box does not write IsPublic itself; the change
            // goes through IsPublicChanged.
            formContext.AddFieldCheckBox(NorrorelTranslateToken.Field_Public, x => x.IsPublic, IsPublicChanged)
                .WithIsOneWayBinding(true)
                .WithDynamicIsReadOnly(() => IsPublicReadonly);
        }

        private async Task IsPublicChanged(bool isPublic)
        {
            // The function takes "private", so the flag is negated: ticking public sends false.
            await ExecuteFunction(ApiFunction.SetPrivate, Entity, new FunctionArgument().WithBool(isPublic == false));

            // IsPublic is read after the function call, so this branch follows whatever value
            // Entity holds at that point.
            if (Entity.IsPublic == true)
            {
                //  Clear configuration for actions with a private configuration
                foreach (var action in Entity.TaskDefinitionActions.Where(x => x.Configuration?.IsPrivate == true))
                {
                    // A public definition cannot keep a private configuration, so those references
                    // are removed.
                    action.ConfigurationId = null;
                }
            }

            //  Update configuration options for existing action criterias
            foreach (var action in TaskDefinitionActionEditViewModelCollection)
            {
                // Every child refreshes its configuration choices, so the options match the
                // definition's new public or private state.
                action.ApplyConfigurationFilter();
            }
        }

        /// <summary>
        /// Clears and rebuilds the children from the entity. An empty action list still gets one
        /// new child through CreateNew, so the editor always shows at least one action.
        /// </summary>
        public void LoadSteps()
        {
            // Load steps
            TaskDefinitionActionEditViewModelCollection.Clear();

            //  There needs to be atleast one action
            if (Entity.TaskDefinitionActions.Any())
            {
                foreach (TaskDefinitionAction action in Entity.TaskDefinitionActions.OrderBy(x => x.Sequence))
                {
                    var viewModel = new TaskDefinitionActionEditViewModel(this);
                    viewModel.OpenEntity(Entity, action.Sequence);
                    TaskDefinitionActionEditViewModelCollection.Add(viewModel);
                }
            }
            else
            {
                var viewModel = new TaskDefinitionActionEditViewModel(this);
                viewModel.CreateNew(Entity);
                TaskDefinitionActionEditViewModelCollection.Add(viewModel);
            }
        }

        public override async Task<bool> OnBeforeEntitySave()
        {
            // Order matters: the header and every child are validated first, then the tabs, so the
            // tab error flags reflect the current results.
            await Validator.Validate(Entity);
            //  Action needs to be validated manually here
            foreach (var viewModel in TaskDefinitionActionEditViewModelCollection)
            {
                await viewModel.Validator.Validate(viewModel.Entity);
            }
            await TabValidator.ValidateAllTabs(false);

            //  No need to allow a save if general access is invalid
            if (HasValidationErrors)
            {
                ShowSaveFailedMessage(Entity);
                return false;
            }

            foreach (var taskAction in TaskDefinitionActionEditViewModelCollection)
            {
                if (taskAction.HasValidationErrors)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates the children in order and returns at the first one with errors, so no new
        /// action is added while any existing one is invalid.
        /// </summary>
        public async Task AddTask()
        {
            //  Perform validation and don't add a new action if an existing one doesn't pass
            foreach (var viewModel in TaskDefinitionActionEditViewModelCollection)
            {
                await viewModel.Validator.Validate(viewModel.Entity);

                if (viewModel.HasValidationErrors == true)
                    return;
            }

            // Example: with 20 valid children nothing is added; with 19, a twentieth is created.
            if (TaskDefinitionActionEditViewModelCollection.Count < MAX_TASKS)
            {
                var viewModel = new TaskDefinitionActionEditViewModel(this);
                viewModel.CreateNew(Entity);
                TaskDefinitionActionEditViewModelCollection.Add(viewModel);
            }
        }

        /// <summary>
        /// Clears Selected on every child except the one whose Sequence matches, which keeps at
        /// most one child selected when callers use it.
        /// </summary>
        public void UncheckOtherTasks(int taskSequenceException)
        {
            foreach (var viewModel in TaskDefinitionActionEditViewModelCollection)
            {
                if (viewModel.Entity.Sequence != taskSequenceException)
                    viewModel.Selected = false;
            }
        }

        private NorrorelMenuItemCollection CreateActionButtons()
        {
            // The buttons appear in this order in the action toolbar.
            return new NorrorelMenuItemCollection
            {
                CreateMoveUpButton(),
                CreateMoveDownButton(),
                CreateDeleteButton()
            };
        }

        private NorrorelMenuItem CreateMoveUpButton()
        {
            return new NorrorelMenuButton(
                BestmixToken.Button_MoveUp,
                NorrorelImage.MoveUp,
                CommandBuilder.CreateAsync(o =>
                {
                    // Runs only when a child is selected and a child exists with a Sequence one
                    // lower; the first child, at Sequence 0, has none, so pressing the button does
                    // nothing.
                    if (TaskDefinitionActionEditViewModelCollection.Where(x => x.Selected).Any())
                    {
                        var selectedTaskViewModel = GetSelectedViewModel();
                        if (TaskDefinitionActionEditViewModelCollection.FirstOrDefault(x => x.Entity.Sequence == (selectedTaskViewModel.Entity.Sequence - 1)) is not null)
                        {
                            MoveUpTask(selectedTaskViewModel);
                        }
                    }

                    return Task.CompletedTask;
                }),
                () => true);
        }

        private NorrorelMenuItem CreateMoveDownButton()
        {
            return new NorrorelMenuButton(BestmixToken.Button_MoveDown, NorrorelImage.MoveDown,
                CommandBuilder
                    .CreateAsync(o =>
                    {
                        if (TaskDefinitionActionEditViewModelCollection.Where(x => x.Selected).Any())
                        {
                            var selectedTaskViewModel = GetSelectedViewModel();
                            // The last child has no neighbour at Sequence + 1, so pressing Move
                            // Down on it does nothing.
                            if (TaskDefinitionActionEditViewModelCollection.FirstOrDefault(x => x.Entity.Sequence == (selectedTaskViewModel.Entity.Sequence + 1)) is not null)
                            {
                                MoveDownTask(selectedTaskViewModel);
                            }
                        }

                        return Task.CompletedTask;
                    }),
                () => true);
        }

        private NorrorelMenuItem CreateDeleteButton()
        {
            return new NorrorelMenuButton(NorrorelTranslateToken.Button_Delete, NorrorelImage.Delete,
                CommandBuilder.CreateAsync(o =>
                {
                    if (!TaskDefinitionActionEditViewModelCollection.Where(x => x.Selected).Any())
                    {
                        // The message has no caption and only an OK button.
                        DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_SelectAnActionToDelete, null, MsgBoxButton.OK, MsgBoxImage.Information);
                    }
                    else
                    {
                        //  Remove selected action
                        var taskActionViewModel = GetSelectedViewModel();
                        // The action is removed from both the entity and the collection so that
                        // they stay in step.
                        Entity.TaskDefinitionActions.Remove(taskActionViewModel.Entity);
                        TaskDefinitionActionEditViewModelCollection.Remove(taskActionViewModel);

                        //  Update indexes
                        UpdateTaskDefinitionActionSequenceNumbers();
                    }

                    return Task.CompletedTask;
                }, key: Key.Delete),
                () => true);
        }

        private void MoveDownTask(TaskDefinitionActionEditViewModel actionViewModel)
        {
            //  Move the selected action one position down
            if (actionViewModel is not null)
            {
                // Sequence is used as the collection index, which holds once the children have
                // been numbered from 0. Example: Sequence 2 moves to index 3, and renumbering
                // swaps the two sequence values.
                TaskDefinitionActionEditViewModelCollection.Move(actionViewModel.Entity.Sequence, actionViewModel.Entity.Sequence + 1);
                UpdateTaskDefinitionActionSequenceNumbers();
            }
        }

        private void MoveUpTask(TaskDefinitionActionEditViewModel actionViewModel)
        {
            //  Move the selected action one position up
            if (actionViewModel is not null)
            {
                TaskDefinitionActionEditViewModelCollection.Move(actionViewModel.Entity.Sequence, actionViewModel.Entity.Sequence - 1);
                UpdateTaskDefinitionActionSequenceNumbers();
            }
        }

        private TaskDefinitionActionEditViewModel GetSelectedViewModel()
        {
            // Returns the first selected child, or null when none is selected.
            return TaskDefinitionActionEditViewModelCollection
                .FirstOrDefault(x => x.Selected);
        }

        private void UpdateTaskDefinitionActionSequenceNumbers()
        {
            int sequenceNumberIndex = 0;
            foreach (var viewModel in TaskDefinitionActionEditViewModelCollection)
            {
                // Numbers the children 0, 1, 2 and so on in collection order, which becomes the
                // stored order of the actions.
                viewModel.Entity.Sequence = sequenceNumberIndex++;
            }
        }
    }

    /// <summary>
    /// This overview reuses the view of the generic overview view model rather than having its own.
    /// </summary>
    [UseViewFrom(typeof(OverviewViewModel<>))]
    public class AllergenSelectionTableOverviewViewModel : BestmixOverviewViewModel<ListAllergenSelectionTable>
    {
        public override async Task Copy()
        {
            // Copying needs exactly one selected row; more than one stops here with a message.
            if (GetSelectedIds(true).Count > 1)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_SelectOnlyOneItemForCopy, BestmixToken.UiLabel_Copy_AST);
                return;
            }

            if (SelectedItem is ListAllergenSelectionTable allergenSelectionTable)
            {
                AllergenSelectionTable selectionTable = await ApiClient.Get<AllergenSelectionTable>(allergenSelectionTable.Id);
                // Copying is refused when an allergen blocked by security has children in the same
                // table, meaning another value's ParentId equals its Id. A blocked allergen with
                // no children does not stop the copy.
                if (selectionTable.AllergenSelectionValues.Any(allergen => allergen.Allergen.BlockedBySecurity && selectionTable.AllergenSelectionValues.Any(x => x.ParentId == allergen.Id)))
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CopyAstNoPermissionOnAllergen, BestmixToken.UiLabel_Copy_AST, MsgBoxButton.OK, MsgBoxImage.Error);
                    return;
                }
            }

            // The dialog receives the can and allow flags for each copy target and offers the
            // choices from them.
            var selectCopyMethodDialogViewModel = new SelectCopyMethodDialogViewModel<ListAllergenSelectionTable>(this, CanCopyToNew, CanCopyToNewCustomerSpecific, CanCopyToExisting, AllowCopyToNew, AllowCopyToNewCustomerSpecific, AllowCopyToExisting);
            await DialogProvider.ShowDialog(selectCopyMethodDialogViewModel, this);
        }

        public override async Task EditEntity(ListAllergenSelectionTable listObject, string entityPassword = null)
        {
            var astEntity = await ApiClient.Get<AllergenSelectionTable>(listObject.Id);
            // Editing is stricter than copying: any allergen blocked by security stops the open,
            // whether or not it has children.
            if (astEntity.AllergenSelectionValues.Any(x => x.Allergen.BlockedBySecurity))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoPermissionOnAllergen, BestmixToken.ErrMsg_PermissionToOpen.WithParamsToLower(BestmixToken.UiLabel_AllergenSelectionTable), MsgBoxButton.OK, MsgBoxImage.Error);
                return;
            }

            // The full table is fetched here only for this check; opening itself is left to the
            // base implementation.
            await base.EditEntity(listObject, entityPassword);
        }
    }

}
