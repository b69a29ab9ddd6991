/*
 * Edits one step of a workflow, either appending a new step to the workflow's step list
 * (CreateNew) or opening an existing step by its sequence (OpenEntity). Both paths end in
 * Initialize, which fills default options, loads approval roles and compliance frameworks through
 * ApiClient, builds the four form contexts the view binds to, and attaches a validator to the
 * step. Changing the approval option, the selected roles or a per-role minimum rebuilds the form
 * contexts, because some fields exist only for the current option and roles. Proceed and reject
 * actions are held as child view models that receive this instance as parent, and step selection
 * is coordinated through the parent workflow view model.
 */
using System.Collections;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Management
{
    public class WorkflowStepEditViewModel : ViewModelBase
    {
        /// <summary>
        /// Parent editor, used only to forward selection changes so that other steps and sub-steps
        /// can be unchecked.
        /// </summary>
        private readonly WorkflowEditViewModel _parentViewModel;
        private WorkflowStepValueValidator _validator;
        private WorkflowStepValue _entity;
        private Workflow _workflowEntity;
        /// <summary>
        /// Set to true only by CreateNew; OpenEntity leaves it unchanged.
        /// </summary>
        private bool _isNewlyCreatedEntity;
        private NorrorelFormContext<WorkflowStepValue> _stepFormContext;
        private NorrorelFormContext<WorkflowStepValue> _typeFormContext;
        private NorrorelFormContext<WorkflowStepValue> _actionProceedContext;
        private NorrorelFormContext<WorkflowStepValue> _actionRejectContext;
        private bool _selected;
        private List<ListApprovalRole> _approvalRoles;
        private List<ListComplianceFramework> _complianceFrameworks;
        /// <summary>
        /// Both action collections start empty and are cleared and refilled in place rather than
        /// replaced.
        /// </summary>
        private NorrorelObservableCollection<WorkflowProceedActionViewModel> _workflowStepProceedActionViewModelCollection = [];
        private NorrorelObservableCollection<WorkflowRejectActionViewModel> _workflowStepRejectActionViewModelCollection = [];

        /// <summary>
        /// Reports errors when there is no entity as well as when the entity's IsValid is false.
        /// </summary>
        public override bool HasValidationErrors => _entity?.IsValid != true;
        public WorkflowStepValueValidator Validator
        {
            get => _validator;
            set { if (Equals(_validator, value)) return; _validator = value; OnPropertyChanged(() => Validator); }
        }
        public WorkflowStepValue Entity
        {
            get => _entity;
            // The derived flags below all read Entity, so they are re-raised here whenever a
            // different step object is assigned.
            set { if (Equals(_entity, value)) return; _entity = value; OnPropertyChanged(() => HasValidationErrors); OnPropertyChanged(() => IsFirstStep); OnPropertyChanged(() => IsMinimumTotalSelected); OnPropertyChanged(() => IsMinimumPerRoleSelected); OnPropertyChanged(() => IsSpecificStatusSelected); OnPropertyChanged(() => Entity); }
        }
        public Workflow WorkflowEntity
        {
            get => _workflowEntity;
            set { if (Equals(_workflowEntity, value)) return; _workflowEntity = value; OnPropertyChanged(() => WorkflowEntity); }
        }
        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set { if (_isNewlyCreatedEntity == value) return; _isNewlyCreatedEntity = value; OnPropertyChanged(() => IsNewlyCreatedEntity); }
        }
        /// <summary>
        /// Sequence 0 marks the first step; with no entity the comparison is against null and
        /// yields false.
        /// </summary>
        public bool IsFirstStep => Entity?.Sequence == 0;
        public NorrorelFormContext<WorkflowStepValue> StepFormContext
        {
            get => _stepFormContext;
            set { if (Equals(_stepFormContext, value)) return; _stepFormContext = value; OnPropertyChanged(() => StepFormContext); }
        }
        public NorrorelFormContext<WorkflowStepValue> TypeFormContext
        {
            get => _typeFormContext;
            set { if (Equals(_typeFormContext, value)) return; _typeFormContext = value; OnPropertyChanged(() => TypeFormContext); }
        }
        public NorrorelFormContext<WorkflowStepValue> ActionProceedContext
        {
            get => _actionProceedContext;
            set { if (Equals(_actionProceedContext, value)) return; _actionProceedContext = value; OnPropertyChanged(() => ActionProceedContext); }
        }
        public NorrorelFormContext<WorkflowStepValue> ActionRejectContext
        {
            get => _actionRejectContext;
            set { if (Equals(_actionRejectContext, value)) return; _actionRejectContext = value; OnPropertyChanged(() => ActionRejectContext); }
        }
        /// <summary>
        /// The options are compared by their Name string, which is the value stored on the entity.
        /// </summary>
        public bool IsMinimumTotalSelected => Entity?.ApprovalSettings?.UsersForApprovalOptionName == WorkflowUsersForApprovalOption.MinimumOnTotal.Name;
        public bool IsMinimumPerRoleSelected => Entity?.ApprovalSettings?.UsersForApprovalOptionName == WorkflowUsersForApprovalOption.MinimumPerRole.Name;
        public bool IsSpecificStatusSelected => Entity?.AfterRejectOptionName == WorkflowChangeStatusToOption.SelectedStep.Name;
        /// <summary>
        /// Decides whether the compliance framework lookup is added to the step form.
        /// </summary>
        public bool UseFrameworkFeature => Permissions.HasFeature(BestmixFeature.ManageFrameworks);
        public List<ListApprovalRole> ApprovalRoles
        {
            get => _approvalRoles;
            set { if (Equals(_approvalRoles, value)) return; _approvalRoles = value; OnPropertyChanged(() => ApprovalRoles); }
        }
        public List<ListComplianceFramework> ComplianceFrameworks
        {
            get => _complianceFrameworks;
            set { if (Equals(_complianceFrameworks, value)) return; _complianceFrameworks = value; OnPropertyChanged(() => ComplianceFrameworks); }
        }
        public NorrorelObservableCollection<WorkflowProceedActionViewModel> WorkflowStepProceedActionViewModelCollection
        {
            get => _workflowStepProceedActionViewModelCollection;
            private set { if (Equals(_workflowStepProceedActionViewModelCollection, value)) return; _workflowStepProceedActionViewModelCollection = value; OnPropertyChanged(() => WorkflowStepProceedActionViewModelCollection); }
        }
        public NorrorelObservableCollection<WorkflowRejectActionViewModel> WorkflowStepRejectActionViewModelCollection
        {
            get => _workflowStepRejectActionViewModelCollection;
            private set { if (Equals(_workflowStepRejectActionViewModelCollection, value)) return; _workflowStepRejectActionViewModelCollection = value; OnPropertyChanged(() => WorkflowStepRejectActionViewModelCollection); }
        }
        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected == value)
                {
                    return;
                }

                _selected = value;
                OnPropertyChanged(() => Selected);
                if (value)
                {
                    // Only selecting a step notifies the parent; deselecting does nothing more.
                    // Entity must already be set, because its Sequence is passed on.
                    _parentViewModel.UncheckOtherSteps(Entity.Sequence);
                }
            }
        }

        public WorkflowStepEditViewModel(WorkflowEditViewModel parentViewModel)
        {
            _parentViewModel = parentViewModel;
        }

        /// <summary>
        /// The new step is added to the workflow before Initialize runs, so the validator built
        /// there is created with a workflow that already contains it.
        /// </summary>
        public async Task CreateNew(Workflow workflowEntity)
        {
            WorkflowEntity = workflowEntity;
            Entity = new WorkflowStepValue();
            // The sequence is one past the highest existing one, not the count. For example, steps
            // with sequences 0, 1 and 4 give the new step sequence 5, and an empty list gives 0.
            var lastStep = WorkflowEntity.WorkflowSteps.OrderByDescending(x => x.Sequence).FirstOrDefault();
            Entity.Sequence = lastStep != null ? lastStep.Sequence + 1 : 0;
            WorkflowEntity.WorkflowSteps.Add(Entity);

            IsNewlyCreatedEntity = true;
            await Initialize();
        }

        /// <summary>
        /// Also called from the step form's option and per-role callbacks. A first step keeps no
        /// reject actions, so they are removed from both the entity and the child collection before
        /// the contexts are rebuilt.
        /// </summary>
        public async Task RebuildStepFormContexts()
        {
            NotifyOfPropertyChange(() => IsFirstStep);
            if (IsFirstStep)
            {
                Entity.ActionsAfterReject.Clear();
                WorkflowStepRejectActionViewModelCollection.Clear();
            }

            // The type context is rebuilt as well because its label shows Sequence + 1 and its
            // information dialog depends on IsFirstStep.
            await CreateTypeFormContext();
            CreateStepFormContext();
        }

        /// <summary>
        /// A step with the given sequence must exist. Otherwise Entity becomes null and LoadActions
        /// fails when it reads the action lists.
        /// </summary>
        public async Task OpenEntity(Workflow workflowEntity, int stepSequence)
        {
            WorkflowEntity = workflowEntity;
            WorkflowStepValue entity = WorkflowEntity.WorkflowSteps.FirstOrDefault(x => x.Sequence == stepSequence);
            Entity = entity;
            await LoadActions();
            await Initialize();
        }

        /// <summary>
        /// Child view models are rebuilt in ascending action Sequence, and each one reopens its
        /// action on this step by that sequence.
        /// </summary>
        public async Task LoadActions()
        {
            WorkflowStepProceedActionViewModelCollection.Clear();
            WorkflowStepRejectActionViewModelCollection.Clear();

            if (Entity.ActionsAfterProceed.Any())
            {
                foreach (var item in Entity.ActionsAfterProceed.OrderBy(x => x.Sequence))
                {
                    WorkflowProceedActionViewModel actionViewModel = new(this);
                    await actionViewModel.OpenEntity(Entity, item.Sequence);
                    WorkflowStepProceedActionViewModelCollection.Add(actionViewModel);
                }
            }
            
            if (Entity.ActionsAfterReject.Any())
            {
                foreach (var item in Entity.ActionsAfterReject.OrderBy(x => x.Sequence))
                {
                    WorkflowRejectActionViewModel actionViewModel = new(this);
                    await actionViewModel.OpenEntity(Entity, item.Sequence);
                    WorkflowStepRejectActionViewModelCollection.Add(actionViewModel);
                }
            }
        }

        /// <summary>
        /// Order matters. Defaults are filled before the lookups that display them. Roles and
        /// frameworks are loaded before CreateStepFormContext, which passes the framework list to
        /// its lookup when the context is built. The validator is created last, once all contexts
        /// exist.
        /// </summary>
        private async Task Initialize()
        {
            SetSettingsDefault();
            
            await CreateTypeFormContext();

            IList<ListApprovalRole> approvalRoles = await ApiClient.GetListObjects<ListApprovalRole>();
            // Only readable roles of the recipe workflow subtype are offered in the roles combo
            // box.
            ApprovalRoles = approvalRoles.Where(x => x.HasReadPermission && x.DomainSubTypeName == BestmixApprovalRoleType.RecipeWorkflowType.Name).ToList();

            var compliances = await ApiClient.GetListObjects<ListComplianceFramework>();
            ComplianceFrameworks = compliances.Where(x => x.HasReadPermission).ToList();

            CreateStepFormContext();
            CreateActionProceedFormContext();
            await CreateActionRejectFormContext();

            // The validator receives this view model and the whole workflow, so it can check the
            // step against the other steps.
            Validator = new WorkflowStepValueValidator(this, WorkflowEntity);
            Validator.Subscribe(Entity);
        }

        /// <summary>
        /// Fills only options that are still null, so a step that is opened again keeps its saved
        /// choices. ApprovalSettings must be non-null.
        /// </summary>
        private void SetSettingsDefault()
        {
            if (Entity.ApprovalSettings.UsersForApprovalOptionName == null)
                Entity.ApprovalSettings.UsersForApprovalOptionName = WorkflowUsersForApprovalOption.MinimumOnTotal.Name;
            if (Entity.AfterRejectOptionName == null)
                Entity.AfterRejectOptionName = WorkflowChangeStatusToOption.PreviousStep.Name;
        }

        /// <summary>
        /// Forwards this step's own sequence together with the sub-step sequence and the proceed
        /// flag, so the parent can tell which action of which step stays checked.
        /// </summary>
        public void UncheckOtherSteps(int stepSequenceException, bool isProceed = false)
        {
            _parentViewModel.UncheckOtherSubSteps(Entity.Sequence, stepSequenceException, isProceed);
        }

        /// <summary>
        /// Builds the status lookup for the step, limited to readable recipe statuses ordered by
        /// their Sequence. Selecting a status sets StatusId, and clearing the selection sets it to
        /// null.
        /// </summary>
        private async Task CreateTypeFormContext()
        {
            NorrorelFormContext<WorkflowStepValue> ctx = new();

            IList<ListStatus> statuses = await ApiClient.GetListObjects<ListStatus>(ApiFilter.ForField(nameof(Status.ForDomainTypeName), BestmixDomainType.Recipe.Name));
            var availableStatuses = statuses.Where(x => x.HasReadPermission).OrderBy(x => x.Sequence);

            // The label shows the sequence plus one, so sequence 0 appears as step number 1.
            BestmixFormContextBuilderExtensions.AddFieldForeignKeyLookup(ctx, null, this, label: BestmixToken.Field_StepNumber.WithParams(Entity.Sequence + 1), foreignKeyObjectProperty: x => x.Status, lookupItemList: availableStatuses, additionalOnSelectItemChanged: async x =>
            {
                Entity.StatusId = x?.Id; await Task.CompletedTask;
            })
            .WithIsRequired(true)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.Information, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_StepNumber.WithParams(Entity.Sequence + 1)), BestmixToken.UiLabel_WorkflowFirstStepStatusInformation, this))
            .WithDynamicInformationDialogIsVisible(() => IsFirstStep);

            ctx.Entity = Entity;
            TypeFormContext = ctx;
        }

        /// <summary>
        /// Builds the approval section. The per-role minimum fields are generated from the roles
        /// selected at build time, which is why this method runs again whenever the roles or the
        /// option change.
        /// </summary>
        private void CreateStepFormContext()
        {
            NorrorelFormContext<WorkflowStepValue> ctx = new();

            if (UseFrameworkFeature)
            {
                BestmixFormContextBuilderExtensions.AddFieldForeignKeyLookup(ctx, null, this, label: BestmixToken.Field_ComplianceFramework, foreignKeyObjectProperty: x => x.ProceedComplianceFramework, lookupItemList: ComplianceFrameworks, additionalOnSelectItemChanged: async x =>
                {
                    Entity.ProceedComplianceFrameworkId = x?.Id; await Task.CompletedTask;
                }).WithIndentation(25);
            }

            ctx.AddFieldLabel(BestmixToken.UiLabel_Approval, null).WithIndentation(25).WithShowLabelAsBold(true);

            ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_Roles, x => x.ApprovalSettings.Roles, DisplayWidth.Width600, () => ApprovalRoles, ApprovalRolesSelected)
            .WithDisplayMember(nameof(ListApprovalRole.DescriptionOrNoDescription)).WithIsRequired(true).WithIndentation(25);

            // After choosing an option, the contexts are rebuilt so that the per-role fields
            // appear or disappear.
            BestmixFormContextBuilderExtensions.AddFieldEnumLookup(ctx, BestmixToken.Field_UsersNeededForApproval, e => e.ApprovalSettings.UsersForApprovalOptionName, NorrorelEnum.GetAll<WorkflowUsersForApprovalOption>(), async arg =>
            {
                Entity.ApprovalSettings.UsersForApprovalOptionName = arg; 
                NotifyOfPropertyChange(() => IsMinimumTotalSelected);
                NotifyOfPropertyChange(() => IsMinimumPerRoleSelected);
                await RebuildStepFormContexts();
            }, displayWidth: DisplayWidth.Width300).WithIndentation(25);

            ctx.AddFieldNumericInt(BestmixToken.Field_Number, x => x.ApprovalSettings.MinimumTotal, DisplayWidth.Width150, val =>
            {
                // Positive values and null are kept. Zero or a negative value is replaced by null,
                // so entering -2 empties the required field, while 3 is stored unchanged.
                if (val is not <= 0) return Task.CompletedTask;
                Entity.ApprovalSettings.MinimumTotal = null;
                NotifyOfPropertyChange(() => Entity.ApprovalSettings.MinimumTotal);
                return Task.CompletedTask;

            }).WithDynamicIsVisible(() => IsMinimumTotalSelected).WithIsRequired(true).WithIndentation(50);

            // hier kan je op roles iteren
            if (IsMinimumPerRoleSelected && Entity.ApprovalSettings.Roles.IsNotNullOrEmpty())
            {
                // Each field binds the MinimumPerRole entry keyed by the role Id.
                // ApprovalRolesSelected ensures that every selected role already has a key.
                foreach (var role in Entity.ApprovalSettings.Roles)
                {
                    ctx.AddFieldNumericInt(BestmixToken.Field_NumberOfUsers.WithParams(role.DescriptionOrNoDescription), x => x.ApprovalSettings.MinimumPerRole[role.Id], DisplayWidth.Width150, async val =>
                    {
                        // As with the total, a zero or negative value is reset to null, and the
                        // contexts are rebuilt so the field shows the cleared value.
                        if (val is not <= 0) return;
                        Entity.ApprovalSettings.MinimumPerRole[role.Id] = null;
                        await RebuildStepFormContexts();
                    }).WithDynamicIsVisible(() => IsMinimumPerRoleSelected).WithIndentation(50).WithIsRequired(true);
                }

                ctx.NoValidationRequired = false; // forceer validate
            }

            ctx.AddFieldCheckBox(BestmixToken.Field_AutomaticallyProceedWhenApproved,
                x => x.ApprovalSettings.AutomaticallyProceedWhenApproved).WithIndentation(25);

            ctx.Entity = Entity;
            StepFormContext = ctx;
        }

        /// <summary>
        /// Contains only two fixed labels and no editable fields.
        /// </summary>
        private void CreateActionProceedFormContext()
        {
            NorrorelFormContext<WorkflowStepValue> ctx = new();
            ctx.AddFieldLabel(BestmixToken.UiLabel_ActionsAfterProceed, null).WithIndentation(25).WithShowLabelAsBold(true);
            ctx.AddFieldLabel(BestmixToken.UiLabel_ChangeStatusToNextStep, null).WithIndentation(25);

            ctx.Entity = Entity;
            ActionProceedContext = ctx;
        }

        /// <summary>
        /// Fetches the recipe statuses again, separately from the type context, using the same
        /// filter and order.
        /// </summary>
        private async Task CreateActionRejectFormContext()
        {
            NorrorelFormContext<WorkflowStepValue> ctx = new();
            ctx.AddFieldLabel(BestmixToken.UiLabel_ActionsAfterReject, null).WithIndentation(25).WithShowLabelAsBold(true);

            IList<ListStatus> statuses = await ApiClient.GetListObjects<ListStatus>(ApiFilter.ForField(nameof(Status.ForDomainTypeName), BestmixDomainType.Recipe.Name));
            var availableStatuses = statuses.Where(x => x.HasReadPermission).OrderBy(x => x.Sequence);

            // Any option other than SelectedStep clears the stored reject status, so a status
            // chosen earlier is not kept once it is hidden.
            BestmixFormContextBuilderExtensions.AddFieldEnumLookup(ctx, BestmixToken.UiLabel_ChangeStatusTo, e => e.AfterRejectOptionName, NorrorelEnum.GetAll<WorkflowChangeStatusToOption>(), arg =>
            {
                Entity.AfterRejectOptionName = arg;
                NotifyOfPropertyChange(() => IsSpecificStatusSelected);
                if (!IsSpecificStatusSelected)
                    Entity.StatusAfterRejectId = null;

                return Task.FromResult(true);
            }, displayWidth: DisplayWidth.Width300).WithIndentation(50);

            // The status lookup is shown and required only while SelectedStep is chosen.
            BestmixFormContextBuilderExtensions.AddFieldForeignKeyLookup(ctx, null, this, label: BestmixToken.Field_Status, foreignKeyObjectProperty: x => x.StatusAfterReject, lookupItemList: availableStatuses, additionalOnSelectItemChanged: async x =>
            {
                Entity.StatusAfterRejectId = x?.Id; await Task.CompletedTask;
            }).WithDynamicIsRequired(() => IsSpecificStatusSelected).WithDynamicIsVisible(() => IsSpecificStatusSelected).WithIndentation(75);

            ctx.Entity = Entity;
            ActionRejectContext = ctx;
        }

        /// <summary>
        /// The child view model creates its action on this step before being added to the
        /// collection. AddRejectAction follows the same pattern.
        /// </summary>
        public async Task AddProceedAction()
        {
            WorkflowProceedActionViewModel stepValueViewModel = new WorkflowProceedActionViewModel(this);
            await stepValueViewModel.CreateNew(Entity);
            WorkflowStepProceedActionViewModelCollection.Add(stepValueViewModel);
        }

        public async Task AddRejectAction()
        {
            WorkflowRejectActionViewModel stepValueViewModel = new WorkflowRejectActionViewModel(this);
            await stepValueViewModel.CreateNew(Entity);
            WorkflowStepRejectActionViewModelCollection.Add(stepValueViewModel);
        }

        /// <summary>
        /// Casts the checked items to roles and drops nulls. It then stores the role ids and makes
        /// the MinimumPerRole dictionary match them. For example, roles {1, 2} with minimums {1: 2,
        /// 3: 1} end as {1: 2, 2: null}.
        /// </summary>
        private Task ApprovalRolesSelected(IEnumerable list)
        {
            IEnumerable<ListApprovalRole> approvalRoles = list?.Cast<ListApprovalRole>().Where(x => x != null);
            Entity.ApprovalSettings.SetApprovalRoles(approvalRoles?.Select(x => x.Id));

            if (Entity.ApprovalSettings.Roles != null)
            {
                HashSet<int> currentRoleIds = Entity.ApprovalSettings.Roles.Select(r => r.Id).ToHashSet();
                 
                foreach (var roleId in currentRoleIds)
                {
                    // TryAdd leaves existing minimums untouched, so values for roles that stay
                    // selected survive a change to the role selection.
                    Entity.ApprovalSettings.MinimumPerRole.TryAdd(roleId, null);
                }
                
                // The keys are copied with ToList before removing, because removing entries while
                // enumerating the dictionary's Keys would throw.
                var rolesToRemove = Entity.ApprovalSettings.MinimumPerRole.Keys.Except(currentRoleIds).ToList();
                foreach (int role in rolesToRemove)
                {
                    Entity.ApprovalSettings.MinimumPerRole.Remove(role);
                }
            }

            // Rebuilding the step context adds or removes per-role minimum fields to match the new
            // role selection.
            CreateStepFormContext();
            
            return Task.CompletedTask;
        }
    }
}
