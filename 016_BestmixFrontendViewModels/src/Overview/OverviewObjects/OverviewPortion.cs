/*
 * Holds the display values of one portion row for an overview list as plain settable properties.
 * Both DateTime stamps read as DateTime.MinValue until assigned.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;

#nullable enable

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
	public class OverviewPortion : OverviewObject
	{
		public string Code { get; set; }

		public string Description { get; set; }

		public string ExtendedDescription { get; set; }

		public string FolderDisplayValue { get; set; }

		public string ModifiedByUserName { get; set; }

		public DateTime ModifiedOnLocalTime { get; set; }

		public string CreatedByUserName { get; set; }

		public DateTime CreatedOnLocalTime { get; set; }

		public string DebugValue { get; set; }
	}
}
