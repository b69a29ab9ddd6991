/*
 * Carries the request for copying formulas to sites. It holds the source-site-target entries, the
 * selection items, the domain type name, flags for copying recipes and sub-recipes to a new
 * version, an optional customer, the target sub-recipe ids, a reason for change and the records to
 * take no action on. Only the type name is serialized. The domain type is looked up from it on
 * each read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Bestmix.Domain.Dtos.Copy;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaCopyToSitesArg : CustomFunctionArgument
	{
		/// <summary>
		/// Starts as an empty set, but the full constructor replaces it with whatever set the
		/// caller passes.
		/// </summary>
		public HashSet<int> TargetSubRecipeIds { get; set; } = new HashSet<int>();

		public FormulaCopyToSitesArg() { }

		public FormulaCopyToSitesArg(List<Tuple<int, int, int?>> sourceIdsWithSiteAndTarget, List<FormulaSelectionItem> selectionItems, string domainTypeName, bool copyRecipesToNewVersion, bool copySubRecipesToNewVersion, int? customerId, HashSet<int> targetSubRecipeIds, string reasonForChange, List<NoActionRecipeIdSiteRecordId> noActionRecords)
		{
			SourceIdsWithSiteAndTarget = sourceIdsWithSiteAndTarget;
			SelectionItems = selectionItems;
			DomainTypeName = domainTypeName;
			CopyRecipesToNewVersion = copyRecipesToNewVersion;
			CopySubRecipesToNewVersion = copySubRecipesToNewVersion;
			CustomerId = customerId;
			TargetSubRecipeIds = targetSubRecipeIds;
			ReasonForChange = reasonForChange;
			NoActionRecords = noActionRecords;
		}

		/// <summary>
		/// JsonIgnore keeps this out of JSON, so only DomainTypeName travels. Each read calls
		/// GetByName again.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

		public string DomainTypeName { get; set; }

		/// <summary>
		/// Each entry is a tuple of three ints, and the third may be null.
		/// </summary>
		public List<Tuple<int, int, int?>> SourceIdsWithSiteAndTarget { get; set; }

		public List<FormulaSelectionItem> SelectionItems { get; set; }
		public bool CopyRecipesToNewVersion { get; set; }
		public bool CopySubRecipesToNewVersion { get; set; }
		public int? CustomerId { get; set; }

		public string ReasonForChange { get; set; }
		public List<NoActionRecipeIdSiteRecordId> NoActionRecords { get; set; }
	}

	/// <summary>
	/// As a record, two instances with the same SourceId and SiteId compare equal.
	/// </summary>
	public record NoActionRecipeIdSiteRecordId(int SourceId, int SiteId);
}
