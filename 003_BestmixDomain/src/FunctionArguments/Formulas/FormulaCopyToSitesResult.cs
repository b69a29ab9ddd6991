/*
 * Collects the outcome of a copy to sites in three lists of log entries: permission, duplicate and
 * link-not-possible. A message is shown when any of the three lists has an entry. Each log entry
 * wraps a row built from the formula together with the product master's code and site code. The
 * domain type is rebuilt from its serialized name.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaCopyToSitesResult : CustomFunctionArgument
	{
		/// <summary>
		/// All three lists start empty, so ShowMessageWithLogs is false until an entry is added.
		/// </summary>
		public List<FormulaCopyToSitesLog> PermissionLogs { get; set; } = new List<FormulaCopyToSitesLog>();
		public List<FormulaCopyToSitesLog> DuplicateLogs { get; set; } = new List<FormulaCopyToSitesLog>();
		public List<FormulaCopyToSitesLog> LinkNotPossibleLogs { get; set; } = new List<FormulaCopyToSitesLog>();

		public FormulaCopyToSitesResult(string domainTypeName)
		{
			DomainTypeName = domainTypeName;
		}

		public FormulaCopyToSitesResult() { }

		public string DomainTypeName { get; set; }

		[Newtonsoft.Json.JsonIgnore]
		public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

		[Newtonsoft.Json.JsonIgnore]
		public bool ShowMessageWithLogs => PermissionLogs.Any() || DuplicateLogs.Any() || LinkNotPossibleLogs.Any();
	}

	public class FormulaCopyToSitesLog
	{
		/// <summary>
		/// Builds the row through the Formula constructor, so its ActionName is null and its sub
		/// flags are false.
		/// </summary>
		public FormulaCopyToSitesLog(DomainObjects.Formulas.Formula formula, DomainObjects.ProductMaster productMaster)
		{
			FormulaDto = new FormulaCopyToSitesDto(formula);
			ProductMasterCode = productMaster.Code;
			ProductMasterSiteCode = productMaster.SiteCode;
		}

		public FormulaCopyToSitesLog() { }

		public FormulaCopyToSitesDto FormulaDto { get; set; }
		public string ProductMasterCode { get; set; }
		public string ProductMasterSiteCode { get; set; }
	}
}
