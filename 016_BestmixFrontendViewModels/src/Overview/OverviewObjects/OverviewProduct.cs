/*
 * Carries the display values of one product version row for an overview list as settable
 * properties with no logic. The strings are annotated non-nullable, yet no constructor sets them,
 * so they are null until assigned. Value types fall back to their defaults, such as 0 and false.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;

#nullable enable

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
	public class OverviewProduct : OverviewObject
	{
		public string Code { get; set; }

		public string Description { get; set; }

		public string ExtendedDescription { get; set; }

		public string FolderDisplayValue { get; set; }

		public string SiteDescriptionOrNoDescription { get; set; }

		public string CustomerDescriptionOrNoDescription { get; set; }

		public string DomainSubTypeShort { get; set; }

		public int Version { get; set; }

		public string RecipeDisplayValue { get; set; }

		public string AnimalTypeDescriptionOrNoDescription { get; set; }

		public string StatusDescriptionOrNoDescription { get; set; }

		public string ProductMasterTemplateDescriptionOrNoDescription { get; set; }

		public string ReportCustomerDescriptionOrNoDescription { get; set; }

		public bool ActiveVersion { get; set; }

		public string VersionInformation { get; set; }

		/// <summary>
		/// This is nullable, unlike the created and modified stamps, so a missing validity bound
		/// reads as null rather than DateTime.MinValue.
		/// </summary>
		public DateTime? ValidFromLocal { get; set; }

		public DateTime? ValidTillLocal { get; set; }

		public string ApprovalStatus { get; set; }

		public string CommunicationStatus { get; set; }

		public string ModifiedByUserName { get; set; }

		public DateTime ModifiedOnLocalTime { get; set; }

		public string CreatedByUserName { get; set; }

		public DateTime CreatedOnLocalTime { get; set; }

		public string ArticleCode { get; set; }

		public string ArticleDescription { get; set; }

		public string DebugValue { get; set; }

		/// <summary>
		/// This is nullable, so an unset rate reads as null and stays distinct from a real rate of
		/// 0.
		/// </summary>
		public double? InclusionRateForOverview { get; set; }
	}
}
