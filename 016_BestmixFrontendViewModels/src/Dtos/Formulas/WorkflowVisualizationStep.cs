/*
 * Turns one RecipeWorkflowStep into display data for a workflow visualization. The constructor
 * builds one WorkflowVisualizationApprovalSetting per approval setting of the step and passes the
 * same closed flag and approver warning dictionary to each. The remaining properties are computed
 * on read: a bold status line with the proceeding user and time, a reason-for-change token, and a
 * compliance warning shown only when a proceed log was given.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas;

public class WorkflowVisualizationStep : OverwritableObjectWithListObjects
{
	private readonly RecipeWorkflowStep _recipeWorkflowStep;
	private readonly bool _isWorkflowClosed;
	private readonly string _complianceWarningLog;

	public List<WorkflowVisualizationApprovalSetting> ApprovalSettings
	{
		get => _approvalSettings;
		set
		{
			if (Equals(_approvalSettings, value))
			{
				return;
			}

			_approvalSettings = value;
			NotifyOfPropertyChange(nameof(ApprovalSettings));
		}
	}

	private List<WorkflowVisualizationApprovalSetting> _approvalSettings = [];

	public WorkflowVisualizationStep(
			RecipeWorkflowStep recipeWorkflowStep,
			bool isWorkflowClosed,
			Dictionary<ApprovedByUser, string> approvalComplianceWarningLogs,
			string proceedComplianceWarningLog = null)
	{
		_recipeWorkflowStep = recipeWorkflowStep;
		_isWorkflowClosed = isWorkflowClosed;
		// The optional proceed log alone decides whether the compliance warning appears.
		_complianceWarningLog = proceedComplianceWarningLog;
		ApprovalSettings.AddRange(_recipeWorkflowStep.ApprovalSettings.Select(approvalSetting =>
		new WorkflowVisualizationApprovalSetting(approvalSetting, isWorkflowClosed, approvalComplianceWarningLogs)));
	}

	[JsonIgnore]
	public ListStatus Status => GetListObject<ListStatus>(_recipeWorkflowStep.StatusId, true);
	[JsonIgnore]
	public ListUser User => GetListObject<ListUser>(_recipeWorkflowStep.WorkflowStepUserId, true);
	[JsonIgnore]
	public NorrorelImage Icon => _recipeWorkflowStep.IsProceeded ? BestmixImage.Approve : NorrorelImage.Unchecked;
	[JsonIgnore]
	public string StatusDescription => string.Join(string.Empty, ["<b>", Status.DescriptionOrNoDescription, "</b>"]);
	
	[JsonIgnore]
	public string ProceededByUserName => _recipeWorkflowStep.WorkflowStepUserId == null ? string.Empty : $" - {User.Name}";
	
	[JsonIgnore]
	public string PreviousStepProceedingTime => _recipeWorkflowStep.WorkflowStepTime == null ? string.Empty : $" - {_recipeWorkflowStep.WorkflowStepTime.Value.ToLocalTime():dd/MM/yyyy HH:mm}";
	
	[JsonIgnore]
	public string StatusDetails => string.Join(string.Empty, [StatusDescription, ProceededByUserName, PreviousStepProceedingTime]);
	
	[JsonIgnore]
	public NorrorelTranslateToken StatusDetailsToken => _isWorkflowClosed ? string.Join(string.Empty, ["<color name=\"Grey\">", StatusDetails, "</color>"]).AsToken() : StatusDetails.AsToken();
	
	[JsonIgnore]
	public NorrorelTranslateToken ReasonForChange =>
		_recipeWorkflowStep.IsProceeded
			? BestmixToken.ReasonForProceeding.WithParams(_recipeWorkflowStep.ReasonForChange)
			: _recipeWorkflowStep.IsRejected
				? BestmixToken.ReasonForRejecting.WithParams(_recipeWorkflowStep.ReasonForChange, _recipeWorkflowStep.RejectingTimeDisplayValue)
				: string.Empty.AsToken();
	
	[JsonIgnore]
	public bool IsReasonForChangeVisible => _recipeWorkflowStep.ShowReasonForChange && !string.IsNullOrWhiteSpace(_recipeWorkflowStep.ReasonForChange);
	
	[JsonIgnore]
	public NorrorelTranslateToken ComplianceWarningToken => IsComplianceWarningMessageVisible ? BestmixToken.MsgBox_WarningForComplianceFramework.WithParams(_recipeWorkflowStep.RecipeComplianceRecord?.ComplianceFramework?.DescriptionOrNoDescription) : null;
	
	[JsonIgnore]
	public NorrorelTranslateToken ComplianceWarningMessageLogs => (_complianceWarningLog ?? string.Empty).AsToken();
	
	[JsonIgnore]
	public bool IsComplianceWarningMessageVisible => !string.IsNullOrWhiteSpace(_complianceWarningLog);
}
