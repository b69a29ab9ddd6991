/*
 * Shared base for editing one status-change action of a workflow step, with subclasses choosing
 * which of the step's action lists they use. A subclass sets StepEntity and Entity, then awaits
 * Initialize, which loads recipe statuses, applies the action name and default From status, builds
 * a label form and a From/To lookup form, and attaches a validator. The From lookup offers an
 * extra all-statuses entry with Id -2 ahead of the readable statuses; the To lookup lists only
 * readable ones.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Translations;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Status = Bestmix.Domain.DomainObjects.Status;

namespace Bestmix.Frontend.ViewModels.Management;

public abstract class WorkflowStepActionViewModelBase : ViewModelBase
{
    /// <summary>
    /// Parent step editor: supplies the step and workflow objects to the validator and is told when
    /// this action becomes selected.
    /// </summary>
    protected readonly WorkflowStepEditViewModel _parentViewModel;
    private WorkflowStepActionValidator _validator;
    private WorkflowStepAction _entity;
    private WorkflowStepValue _stepEntity;
    private NorrorelFormContext<WorkflowStepAction> _actionFormContext;
    private NorrorelFormContext<WorkflowStepAction> _actionTypeFormContext;
    private List<ListStatus> _listToStatuses;
    private List<ListStatus> _listFromStatuses;
    /// <summary>
    /// Protected so a subclass can read it without going through the base getter.
    /// </summary>
    protected bool _selected;
    public abstract Task CreateNew(WorkflowStepValue workflowEntity);

    public abstract Task OpenEntity(WorkflowStepValue workflowEntity, int stepSequence);

    /// <summary>
    /// This and the following property setters return early on an equal value, so OnPropertyChanged
    /// fires only on a real change; for the lists this is reference equality.
    /// </summary>
    public WorkflowStepActionValidator Validator
    {
        get => _validator;
        set
        {
            if (Equals(_validator, value))
            {
                return;
            }

            _validator = value;
            OnPropertyChanged();
        }
    }

    public WorkflowStepAction Entity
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

    public WorkflowStepValue StepEntity
    {
        get => _stepEntity;
        set
        {
            if (Equals(_stepEntity, value))
            {
                return;
            }

            _stepEntity = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFormContext<WorkflowStepAction> ActionFormContext
    {
        get => _actionFormContext;
        set
        {
            if (Equals(_actionFormContext, value))
            {
                return;
            }

            _actionFormContext = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFormContext<WorkflowStepAction> ActionTypeFormContext
    {
        get => _actionTypeFormContext;
        set
        {
            if (Equals(_actionTypeFormContext, value))
            {
                return;
            }

            _actionTypeFormContext = value;
            OnPropertyChanged();
        }
    }

    private List<ListStatus> listToStatuses
    {
        get => _listToStatuses;
        set
        {
            if (Equals(_listToStatuses, value))
            {
                return;
            }

            _listToStatuses = value;
            OnPropertyChanged();
        }
    }

    private List<ListStatus> listFromStatuses
    {
        get => _listFromStatuses;
        set
        {
            if (Equals(_listFromStatuses, value))
            {
                return;
            }

            _listFromStatuses = value;
            OnPropertyChanged();
        }
    }

    public virtual bool Selected
    {
        get => _selected;
        set
        {
            if (_selected == value)
            {
                return;
            }

            _selected = value;
            OnPropertyChanged();
            // Only selecting notifies the parent, passing this action's sequence, so Entity must
            // already be set; clearing leaves other actions untouched.
            if (value)
            {
                _parentViewModel.UncheckOtherSteps(Entity.Sequence);
            }
        }
    }

    public WorkflowStepActionViewModelBase(WorkflowStepEditViewModel parentViewModel)
    {
        _parentViewModel = parentViewModel;
    }

    /// <summary>
    /// Callers must set Entity and StepEntity first. Status lists load before the forms are built
    /// because the From grid and To lookup take the lists when they are built, and the validator is
    /// created last, once Entity holds its defaults.
    /// </summary>
    protected async Task Initialize()
    {
        await PrepareStatusLists();

        SetSettingsDefault();
        CreateActionTypeFormContext();
        CreateActionFormContext();
        Validator = new WorkflowStepActionValidator(this, _parentViewModel.Entity, _parentViewModel.WorkflowEntity);
        Validator.Subscribe(Entity);
    }

    private void SetSettingsDefault()
    {
        // Every action, new or opened, gets this action name, replacing any stored one.
        Entity.ActionName = WorkflowAction.ChangeStatusRecipeVersions.Name;
        // A missing From status defaults to -2, the Id of the all-statuses entry added in
        // PrepareStatusLists; an existing value is kept.
        Entity.StatusFromId ??= -2;
    }

    protected virtual void CreateActionTypeFormContext()
    {
        var formContext = new NorrorelFormContext<WorkflowStepAction>();
        formContext.AddFieldLabel(BestmixToken.UiLabel_ChangeStatusForRecipeVersions);

        formContext.Entity = Entity;
        ActionTypeFormContext = formContext;
    }

    protected virtual void CreateActionFormContext()
    {
        var formContext = new NorrorelFormContext<WorkflowStepAction>();
        var statusFromContext = BuildStatusFromContext();
        // The From field is a required grid-backed lookup; the select-from-list button, row
        // selection and this field all call OnStatusFromSelected.
        formContext.AddFieldLookupedit(BestmixToken.Field_From, x => x.StatusFrom, statusFromContext,
                DisplayWidth.Medium, OnStatusFromSelected)
            .WithIsRequired();
        formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_Workflow_To, x => x.StatusTo,
                listToStatuses, null, null,
                x =>
                {
                    Entity.StatusToId = x?.Id;
                    NotifyOfPropertyChange(nameof(WorkflowStepAction.StatusToId));
                    return Task.CompletedTask;
                })
            .WithIsRequired();
        formContext.Entity = Entity;
        ActionFormContext = formContext;
    }

    private NorrorelGridContext<ListStatus> BuildStatusFromContext()
    {
        var gridContext = new NorrorelGridContext<ListStatus>();
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
            .WithIsVisible(false);
        gridContext.WithSelectFromListButtonWithoutFields(OnStatusFromSelected, null,
            new[] { NorrorelTranslateToken.Field_ModifiedOn, NorrorelTranslateToken.Field_CreatedOn });
        gridContext.Items = listFromStatuses;
        gridContext.SelectedItemChanged = OnStatusFromSelected;
        // The fixed filter keeps rows of the RecipeStatus subtype that also have HasReadPermission
        // true.
        var recipeStatusFilter = new NorrorelFilter<ListStatus>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal,
                BestmixStatusType.RecipeStatus.Name);
        recipeStatusFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
        gridContext.FixedFilter = recipeStatusFilter;
        return gridContext;
    }

    private Task OnStatusFromSelected(ListStatus? selectedItem)
    {
        // A null selection clears StatusFromId rather than restoring the -2 default.
        Entity.StatusFromId = selectedItem?.Id;
        NotifyOfPropertyChange(nameof(WorkflowStepAction.StatusFrom));
        return Task.CompletedTask;
    }

    private async Task PrepareStatusLists()
    {
        // Loads the statuses filtered on ForDomainTypeName equal to the Recipe domain type.
        var statuses = await ApiClient.GetListObjects<ListStatus>(
            ApiFilter.ForField(nameof(ListStatus.ForDomainTypeName), BestmixDomainType.Recipe.Name));

        // Example: readable statuses with sequences 3 and 1 plus an unreadable one give a To list
        // of [seq 1, seq 3].
        var toStatuses = statuses.Where(x => x.HasReadPermission).OrderBy(x => x.Sequence).ToList();
        listToStatuses = toStatuses;

        // Entry built locally rather than loaded, whose Id -2 matches the default set in
        // SetSettingsDefault; it carries the RecipeStatus subtype and Read permission, in line
        // with the From grid's fixed filter.
        var allStatus = new ListStatus
        {
            Id = -2,
            Code = BestmixToken.UiLabel_AllStatuses.TokenTranslatedValue,
            DomainSubTypeName = BestmixStatusType.RecipeStatus.Name,
            Permission = EntityPermission.Read
        };

        // Copying keeps the To list free of the extra entry; with the example above the From list
        // becomes [all, seq 1, seq 3].
        var fromStatuses = new List<ListStatus>(toStatuses);
        fromStatuses.Insert(0, allStatus);
        listFromStatuses = fromStatuses;
    }
}
