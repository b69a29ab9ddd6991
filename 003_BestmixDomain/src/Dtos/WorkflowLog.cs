using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos
{
	/// <summary>
	/// Log entry for one step of a workflow instance. Every setter returns early on an equal value,
	/// so change notifications fire only on a real change.
	/// </summary>
	public class WorkflowLog : OverwritableObjectWithListObjects, IMetaModelObject
	{
		private int _workflowId;
		/// <summary>ID of the WorkflowInstance that this log entry applies to.</summary>
		public int WorkflowId
		{
			get => _workflowId;
			set
			{
				if (_workflowId == value) return;
				_workflowId = value;
				NotifyOfPropertyChange(nameof(WorkflowId));
			}
		}

		private int? _recipeId;
		/// <summary>ID of the recipe associated with this log entry, used for 'Finish program' actions. Else null.</summary>
		public int? RecipeId
		{
			get => _recipeId;
			set
			{
				if (_recipeId == value) return;
				_recipeId = value;
				NotifyOfPropertyChange(nameof(RecipeId));
			}
		}
		
		private DateTime _createdOn;
		/// <summary>Datetime under which this log entry was created.</summary>
		public DateTime CreatedOn
		{
			get => _createdOn;
			set
			{
				if (_createdOn == value) return;
				_createdOn = value;
				NotifyOfPropertyChange(nameof(CreatedOn));
			}
		}

		private string _createdBy;
		/// <summary>User that created this log entry.</summary>
		public string CreatedBy
		{
			get => _createdBy;
			set
			{
				if (_createdBy == value) return;
				_createdBy = value;
				NotifyOfPropertyChange(nameof(CreatedBy));
			}
		}

		private string _reasonForChange;
		/// <summary>Optional comment field for free text input from users. Optional, may be null.</summary>
		public string ReasonForChange
		{
			get => _reasonForChange;
			set
			{
				if (_reasonForChange == value) return;
				_reasonForChange = value;
				NotifyOfPropertyChange(nameof(ReasonForChange));
			}
		}

		private int? _oldStatusId;
		/// <summary>Previous WorkflowStatusValue of the instance. Null if this is the "Order created" log entry.</summary>
		public int? OldStatusId
		{
			get => _oldStatusId;
			set
			{
				if (_oldStatusId == value) return;
				_oldStatusId = value;
				NotifyOfPropertyChange(nameof(OldStatusId));
			}
		}

		private int? _newStatusId;
		/// <summary>New (actual) WorkflowStatusValue of the instance.</summary>
		public int? NewStatusId
		{
			get => _newStatusId;
			set
			{
				if (_newStatusId == value) return;
				_newStatusId = value;
				NotifyOfPropertyChange(nameof(NewStatusId));
			}
		}

		private string _workflowActionName;
		/// <summary>Name of WorkflowAction that was performed to reach this event.</summary>
		public string WorkflowActionName
		{
			get => _workflowActionName;
			set
			{
				if (_workflowActionName == value) return;
				_workflowActionName = value;
				// WorkflowAction is computed from this name, so listeners bound to it are told to
				// re-read it too.
				NotifyOfPropertyChange(nameof(WorkflowAction));
				NotifyOfPropertyChange(nameof(WorkflowActionName));
			}
		}

		/// <summary>WorkflowAction that was performed to reach this event. Purely read-only convenience.</summary>
		[JsonIgnore]
		public BestmixWorkflowAction WorkflowAction => BestmixWorkflowAction.GetByName(WorkflowActionName);

		private int _userId;
		/// <summary>NorrorelUserId of the user this log entry was created for.</summary>
		public int UserId
		{
			get => _userId;
			set
			{
				if (_userId == value) return;
				_userId = value;
				NotifyOfPropertyChange(nameof(UserId));
			}
		}

		private int? _approvalRoleId;
		/// <summary>ID of an NorrorelRole to limit approval for this log entry to a certain role.</summary>
		public int? ApprovalRoleId
		{
			get => _approvalRoleId;
			set
			{
				if (_approvalRoleId == value) return;
				_approvalRoleId = value;
				NotifyOfPropertyChange(nameof(ApprovalRoleId));
			}
		}

		private bool _isActive;
		/// <summary>True if this workflow log may be approved by its assignees.</summary>
		public bool IsActive
		{
			get => _isActive;
			set
			{
				if (_isActive == value) return;
				_isActive = value;
				NotifyOfPropertyChange(nameof(IsActive));
			}
		}

		/// <summary>
		/// Compared with Equals rather than ==, so an override of Equals on the record decides
		/// whether a change is raised.
		/// </summary>
		private RecipeComplianceRecord _recipeComplianceRecord;
		/// <summary>A potential RecipeComplianceRecord linked to this log entry.</summary>
		public RecipeComplianceRecord RecipeComplianceRecord
		{
			get => _recipeComplianceRecord;
			set
			{
				// Reference or overridden equality: assigning an equal record raises no
				// notification.
				if (Equals(_recipeComplianceRecord, value)) return;
				_recipeComplianceRecord = value;
				NotifyOfPropertyChange(nameof(RecipeComplianceRecord));
			}
		}
	}
}
