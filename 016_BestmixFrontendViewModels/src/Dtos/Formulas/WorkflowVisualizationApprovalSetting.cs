/*
 * Turns one ApprovalSetting into display data for a workflow visualization. The constructor
 * creates one WorkflowVisualizationApprovedByUser per approver and attaches that approver's
 * compliance warning log when the dictionary has one. The computed properties give the role list,
 * an approval icon and a minimum-approval label, which is greyed out when the workflow is closed.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas;

public class WorkflowVisualizationApprovalSetting : OverwritableObjectWithListObjects
{
	private readonly ApprovalSetting _approvalSetting;
	private readonly bool _isWorkflowClosed;

	public List<WorkflowVisualizationApprovedByUser> ApprovedByUsers
	{
		get => _approvedByUsers;
		set
		{
			// List<T> does not override Equals, so this is a reference check: a different list
			// with the same items still notifies.
			if (Equals(_approvedByUsers, value))
			{
				return;
			}

			_approvedByUsers = value;
			NotifyOfPropertyChange(nameof(ApprovedByUsers));
		}
	}

	private List<WorkflowVisualizationApprovedByUser> _approvedByUsers = [];

	public WorkflowVisualizationApprovalSetting(ApprovalSetting approvalSetting, bool isWorkflowClosed, Dictionary<ApprovedByUser, string> approvalComplianceWarningLogs)
	{
		_approvalSetting = approvalSetting;
		_isWorkflowClosed = isWorkflowClosed;
		// Items are appended to the initial empty list rather than assigning a new one, so
		// construction raises no change notification.
		ApprovedByUsers.AddRange(_approvalSetting.ApprovedByUsers.Select(approvedByUser =>
		{
			string warningLog = null;
			// A null dictionary skips the lookup, and a missing key leaves warningLog null, so the
			// approver simply gets no log.
			approvalComplianceWarningLogs?.TryGetValue(approvedByUser, out warningLog);
			return new WorkflowVisualizationApprovedByUser(approvedByUser, isWorkflowClosed, warningLog);
		}));
	}

	[JsonIgnore]
	public List<ListApprovalRole> Roles => GetListObjects<ListApprovalRole>(_approvalSetting.RoleIds);
	[JsonIgnore]
	public NorrorelImage Icon => _approvalSetting.IsApprovedByAllRequiredUsers ? BestmixImage.Approve : NorrorelImage.Unchecked;

	[JsonIgnore]
	public string MinNumberOfApproval => _approvalSetting.NumberOfUsersToApprove > 0
		                                     ? BestmixToken.UiLabel_WorkflowMinimumOfRoles.WithParams(_approvalSetting.NumberOfUsersToApprove, string.Join(", ", Roles.Select(x => x.DescriptionOrNoDescription))).TokenTranslatedValue
		                                     : string.Join(", ", Roles.Select(x => x.DescriptionOrNoDescription));

	[JsonIgnore]
	public NorrorelTranslateToken MinNumberOfApprovalToken => _isWorkflowClosed ? string.Join(string.Empty, ["<color name=\"Grey\">", MinNumberOfApproval, "</color>"]).AsToken() : MinNumberOfApproval.AsToken();

}
