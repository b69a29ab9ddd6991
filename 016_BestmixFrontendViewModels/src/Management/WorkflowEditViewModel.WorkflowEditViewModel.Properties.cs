/*
 * Holds the bindable state of the workflow edit view model. Each property setter skips equal
 * values and otherwise stores the value and raises a property-changed notification. The fields
 * include tab index constants used by GetFieldsOnTab and TabChanged, the step view model
 * collection that mirrors Entity.WorkflowSteps, and OriginalWorkflow, the snapshot used for reset
 * decisions.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Norrorel.Framework.Frontend.Classes.Form;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Management;

public partial class WorkflowEditViewModel
{
	#region public properties

	/// <summary>
	/// Holds the translated heading for the conditions area. OnAfterEntityOpened sets it with the
	/// recipe domain type's names as parameters.
	/// </summary>
	public NorrorelTranslateToken ContentToken
	{
		get => _contentToken;
		set
		{
			if (Equals(_contentToken, value))
			{
				return;
			}

			_contentToken = value;
			OnPropertyChanged(nameof(ContentToken));
		}
	}

	public NorrorelMenuItemCollection ActionButtons
	{
		get => _actionButtons;
		set
		{
			if (Equals(_actionButtons, value))
			{
				return;
			}

			_actionButtons = value;
			OnPropertyChanged(nameof(ActionButtons));
		}
	}

	/// <summary>
	/// Kept in the same order as the steps' Sequence values, because the move buttons use Sequence
	/// as the index into this collection.
	/// </summary>
	public ObservableCollection<WorkflowStepEditViewModel> WorkflowStepEditViewModelCollection
	{
		get => _workflowStepEditViewModelCollection;
		set
		{
			if (Equals(_workflowStepEditViewModelCollection, value))
			{
				return;
			}

			_workflowStepEditViewModelCollection = value;
			OnPropertyChanged(nameof(WorkflowStepEditViewModelCollection));
		}
	}

	public NorrorelFormContext<Workflow> WorkflowSettingsFormContext
	{
		get => _workflowSettingsFormContext;
		set
		{
			if (Equals(_workflowSettingsFormContext, value))
			{
				return;
			}

			_workflowSettingsFormContext = value;
			OnPropertyChanged(nameof(WorkflowSettingsFormContext));
		}
	}

	public NorrorelFormContext<Workflow> LastStepFormContext
	{
		get => _lastStepFormContext;
		set
		{
			if (Equals(_lastStepFormContext, value))
			{
				return;
			}

			_lastStepFormContext = value;
			OnPropertyChanged(nameof(LastStepFormContext));
		}
	}

	public List<ListApprovalRole> ApprovalRoles
	{
		get => _approvalRoles;
		set
		{
			if (Equals(_approvalRoles, value))
			{
				return;
			}

			_approvalRoles = value;
			OnPropertyChanged(nameof(ApprovalRoles));
		}
	}

	/// <summary>
	/// Assigned by LoadQueryDefinitionControl. Until then HasChangesInQuery treats it as unchanged,
	/// while OnBeforeValidate and OnAfterEntitySaved use it directly.
	/// </summary>
	public QueryDefinitionControlViewModel QueryDefinitionControlViewModel
	{
		get => _queryDefinitionControlViewModel;
		set
		{
			if (Equals(_queryDefinitionControlViewModel, value))
			{
				return;
			}

			_queryDefinitionControlViewModel = value;
			OnPropertyChanged(nameof(QueryDefinitionControlViewModel));
		}
	}


	public INorrorelGridContext UsedEntitiesGridContext
	{
		get => _usedEntitiesGridContext;
		set
		{
			if (Equals(_usedEntitiesGridContext, value))
			{
				return;
			}

			_usedEntitiesGridContext = value;
			OnPropertyChanged(nameof(UsedEntitiesGridContext));
		}
	}

	/// <summary>
	/// Snapshot cloned when the entity is opened and again after each save. HasChangesForReset
	/// compares against it.
	/// </summary>
	public Workflow OriginalWorkflow
	{
		get => _originalWorkflow;
		set
		{
			if (Equals(_originalWorkflow, value))
			{
				return;
			}

			_originalWorkflow = value;
			OnPropertyChanged(nameof(OriginalWorkflow));
		}
	}

	/// <summary>
	/// Changes are compared by value. Only index 3 (used entities) triggers extra work, in
	/// TabChanged and after a refresh.
	/// </summary>
	public int SelectedTabIndex
	{
		get => _selectedTabIndex;
		set
		{
			if (_selectedTabIndex == value)
			{
				return;
			}

			_selectedTabIndex = value;
			OnPropertyChanged(nameof(SelectedTabIndex));
		}
	}

	/// <summary>
	/// Get-only, so the same array instance always holds the per-tab error flags for indexes 0 to
	/// 9.
	/// </summary>
	public bool[] TabErrors { get; } = new bool[10];

	#endregion public properties

	#region private members

	/// <summary>
	/// These indexes must match the tab order in the view, since GetFieldsOnTab and TabChanged
	/// match on them.
	/// </summary>
	private const int TabIndexGeneral   = 0;
	private const int TabIndexSteps     = 1;
	private const int TabConditions     = 2;
	private const int _tabUsedEntities  = 3;

	private NorrorelTranslateToken _contentToken;
	private NorrorelMenuItemCollection _actionButtons;
	/// <summary>
	/// Created up front so LoadSteps can clear and fill it before anything is assigned to the
	/// property.
	/// </summary>
	private ObservableCollection<WorkflowStepEditViewModel> _workflowStepEditViewModelCollection = new();
	private NorrorelFormContext<Workflow> _workflowSettingsFormContext;
	private NorrorelFormContext<Workflow> _lastStepFormContext;
	private List<ListApprovalRole> _approvalRoles;
	private QueryDefinitionControlViewModel _queryDefinitionControlViewModel;
	private INorrorelGridContext _usedEntitiesGridContext;
	private Workflow _originalWorkflow;


	private int _selectedTabIndex;

	#endregion private members
}
