/*
 * Presents one user's approval in a workflow for display. It builds translate tokens from the
 * approval record, a flag saying whether the workflow is closed, and an optional compliance
 * warning log. Every property declared here is computed each time it is read and left out of JSON.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas;

public class WorkflowVisualizationApprovedByUser : OverwritableObjectWithListObjects
{
	private readonly ApprovedByUser _approvedByUser;
	private readonly bool _isWorkflowClosed;
	private readonly string _complianceWarningLog;

	public WorkflowVisualizationApprovedByUser(ApprovedByUser approvedByUser, bool isWorkflowClosed, string complianceWarningLog = null)
	{
		_approvedByUser = approvedByUser;
		_isWorkflowClosed = isWorkflowClosed;
		_complianceWarningLog = complianceWarningLog;
	}

	/// <summary>
	/// Looks up the ListUser by the approval's UserId through the base class on every read.
	/// </summary>
	[JsonIgnore]
	public ListUser User => GetListObject<ListUser>(_approvedByUser.UserId, true);

	/// <summary>
	/// Converts the stored approving time to local time and formats it as day/month/year with
	/// 24-hour time, after the user's name and a dash.
	/// </summary>
	[JsonIgnore]
	public string ApprovalDetails => $"{User.Name} - {_approvedByUser.ApprovingTime.ToLocalTime():dd/MM/yyyy HH:mm}";

	/// <summary>
	/// In a closed workflow the same text is wrapped in a Grey color tag; otherwise it is used
	/// unchanged.
	/// </summary>
	[JsonIgnore]
	public NorrorelTranslateToken ApprovalDetailsToken => _isWorkflowClosed
		? $"<color name=\"Grey\">{ApprovalDetails}</color>".AsToken()
		: ApprovalDetails.AsToken();

	/// <summary>
	/// Returns null unless the log is non-blank. The null-conditional access yields a null
	/// framework description when the record or its framework is null.
	/// </summary>
	[JsonIgnore]
	public NorrorelTranslateToken ComplianceWarningToken =>
		!IsComplianceWarningMessageVisible
			? null
			: BestmixToken.MsgBox_WarningForComplianceFramework.WithParams(((FormulaComplianceRecord)_approvedByUser.RecipeComplianceRecord)?.ComplianceFramework?.DescriptionOrNoDescription);

	/// <summary>
	/// A null log becomes an empty string before it is turned into a token.
	/// </summary>
	[JsonIgnore]
	public NorrorelTranslateToken ComplianceWarningMessageLogs => (_complianceWarningLog ?? string.Empty).AsToken();

	/// <summary>
	/// A log that is empty or only whitespace counts as absent, which hides the warning and makes
	/// ComplianceWarningToken null.
	/// </summary>
	[JsonIgnore]
	public bool IsComplianceWarningMessageVisible => !string.IsNullOrWhiteSpace(_complianceWarningLog);
}
