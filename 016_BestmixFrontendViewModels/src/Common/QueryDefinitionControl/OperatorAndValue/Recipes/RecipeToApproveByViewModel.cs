/*
 * Edits a recipe filter on who must approve: a foreign-key operator, an approval type and, for the
 * SpecificUsers type only, a set of chosen users. Choosing SpecificUsers creates a fresh user
 * selection and makes it visible. Any other type hides the selection and drops it, so previously
 * chosen users are lost when the user switches away. The selection command opens a user picker
 * seeded with the current ids, and it replaces the selection only when the dialog returns true.
 * Error flags and HasErrors are stored values that only Validate changes, so they keep their state
 * while the user edits.
 */
namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Annotations;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;
using Bestmix.Frontend.ViewModels.Helpers;
using JetBrains.Annotations;

public partial class RecipeToApproveByViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged<TProperty>(System.Linq.Expressions.Expression<Func<RecipeToApproveByViewModel, TProperty>> property)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name));
    }

    private readonly IDialogProvider _dialogProvider;
    private ForeignKeyFilterOperator _operator;
    private RecipeUserApprovalType _userApprovalType;
    /// <summary>
    /// Null whenever UserApprovalType is anything other than SpecificUsers.
    /// </summary>
    private SelectedEntitiesValueViewModel _entitiesViewModel;
    private bool _isEntitiesViewModelVisible;

    private bool _operatorHasErrors;
    private bool _userApprovalTypeHasErrors;
    private bool _entitiesViewModelHasErrors;
    /// <summary>
    /// Stored rather than computed, so it reflects only the last Validate call.
    /// </summary>
    private bool _hasErrors;

    public ReadOnlyCollection<ForeignKeyFilterOperator> Operators { get; }

    public ReadOnlyCollection<RecipeUserApprovalType> UserApprovalTypes { get; }

    public RelayCommand SelectSpecificUsersCommand { get; }

    public ForeignKeyFilterOperator Operator
    {
        get => _operator;
        set
        {
            if (Equals(_operator, value)) return;

            _operator = value;
            this.OnPropertyChanged(x => x.Operator);
        }
    }

    public RecipeUserApprovalType UserApprovalType
    {
        get => _userApprovalType;
        set
        {
            if (Equals(_userApprovalType, value)) return;

            _userApprovalType = value;
            this.OnPropertyChanged(x => x.UserApprovalType);

            // Matched by Name, so any instance carrying the SpecificUsers name counts. A null type
            // takes the else branch.
            if (_userApprovalType?.Name == RecipeUserApprovalType.SpecificUsers.Name)
            {
                this.EnableEntitiesViewModel();
            }
            else
            {
                this.DisableEntitiesViewModel();
            }
        }
    }

    public SelectedEntitiesValueViewModel EntitiesViewModel
    {
        get => _entitiesViewModel;
        set
        {
            if (Equals(_entitiesViewModel, value)) return;

            _entitiesViewModel = value;
            this.OnPropertyChanged(x => x.EntitiesViewModel);
        }
    }

    public bool IsEntitiesViewModelVisible
    {
        get => _isEntitiesViewModelVisible;
        private set
        {
            if (_isEntitiesViewModelVisible == value) return;

            _isEntitiesViewModelVisible = value;
            this.OnPropertyChanged(x => x.IsEntitiesViewModelVisible);
        }
    }

    public RecipeToApproveByViewModel(IDialogProvider dialogProvider, [CanBeNull] ForeignKeyFilterOperator filterOperator, [CanBeNull] RecipeUserApprovalType userApprovalType, [CanBeNull] List<ListUser> users)
    {
        _dialogProvider = dialogProvider;
        this.Operators = NorrorelEnum.GetAll<ForeignKeyFilterOperator>().ToReadOnlyCollection();
        this.UserApprovalTypes = NorrorelEnum.GetAll<RecipeUserApprovalType>().ToReadOnlyCollection();

        this.SelectSpecificUsersCommand = new RelayCommand(_ => this.SelectSpecificUsers());

        // Missing arguments fall back to IsIn and CurrentUser. Because the backing fields start as
        // null, these assignments always run the setters.
        this.Operator = filterOperator ?? ForeignKeyFilterOperator.IsIn;

        this.UserApprovalType = userApprovalType ?? RecipeUserApprovalType.CurrentUser;

        // The setter above has already created an empty selection for SpecificUsers. This call
        // replaces it with the users passed in, which may still be null.
        if (this.UserApprovalType.Name == RecipeUserApprovalType.SpecificUsers.Name)
        {
            this.EnableEntitiesViewModel(users);
        }
    }

    private async Task SelectSpecificUsers()
    {
        // The picker grid hides the modified-by and modified-on columns.
        var options = new SelectGridOptions().WithExcludeHeaders([NorrorelTranslateToken.Field_ModifiedBy, NorrorelTranslateToken.Field_ModifiedOn]);

        var selectUsersContext = new SelectFromListContext<ListUser>
        {
            GridOptions = options
        };
        // Reads EntitiesViewModel.SelectedIds to preselect the current users, so the command
        // relies on EntitiesViewModel existing, which holds while SpecificUsers is chosen.
        var dialog = new QueryDefinitionSelectEntityFromListDialogViewModel<ListUser>(UserHelper.GetDefaultUserFilter(), selectUsersContext, false, this.EntitiesViewModel.SelectedIds);

        if (await _dialogProvider.ShowDialog(dialog))
        {
            // A new selection object is built from the dialog's items and combined with Or. A
            // cancelled dialog leaves the old selection in place.
            this.EntitiesViewModel = new(FilterLogicalOperator.Or, dialog.SelectedItems, typeof(ListUser));
        }
    }

    private void DisableEntitiesViewModel()
    {
        // Visibility is turned off before the selection is dropped. This mirrors
        // EnableEntitiesViewModel, which builds the selection before showing it.
        this.IsEntitiesViewModelVisible = false;
        this.EntitiesViewModel = null;
    }

    private void EnableEntitiesViewModel(List<ListUser> users = null)
    {
        // Called without an argument from the UserApprovalType setter, and with the given users
        // from the constructor.
        this.EntitiesViewModel = new SelectedEntitiesValueViewModel(FilterLogicalOperator.Or, users, typeof(ListUser));
        this.IsEntitiesViewModelVisible = true;
    }

    public bool OperatorHasErrors
    {
        get => _operatorHasErrors;
        private set
        {
            if (_operatorHasErrors == value) return;
            _operatorHasErrors = value;
            this.OnPropertyChanged(x => x.OperatorHasErrors);
        }
    }

    public bool UserApprovalTypeHasErrors
    {
        get => _userApprovalTypeHasErrors;
        private set
        {
            if (_userApprovalTypeHasErrors == value) return;
            _userApprovalTypeHasErrors = value;
            this.OnPropertyChanged(x => x.UserApprovalTypeHasErrors);
        }
    }

    public bool EntitiesViewModelHasErrors
    {
        get => _entitiesViewModelHasErrors;
        private set
        {
            if (_entitiesViewModelHasErrors == value) return;
            _entitiesViewModelHasErrors = value;
            this.OnPropertyChanged(x => x.EntitiesViewModelHasErrors);
        }
    }

    public bool HasErrors
    {
        get => _hasErrors;
        private set
        {
            if (_hasErrors == value) return;
            _hasErrors = value;
            this.OnPropertyChanged(x => x.HasErrors);
        }
    }

    public void Validate()
    {
        this.OperatorHasErrors = this.Operator is null;
        this.UserApprovalTypeHasErrors = this.UserApprovalType is null;
        // Only SpecificUsers requires users. The check fails when SelectedIds is null or empty,
        // because ?.Any() then yields null or false, and neither equals true.
        this.EntitiesViewModelHasErrors = this.UserApprovalType?.Name == RecipeUserApprovalType.SpecificUsers.Name &&
                                          this.EntitiesViewModel.SelectedIds?.Any() != true;

        // Combined after all three flags are set, so HasErrors matches this run.
        this.HasErrors = this.OperatorHasErrors
                         || this.UserApprovalTypeHasErrors
                         || this.EntitiesViewModelHasErrors;
    }
}
