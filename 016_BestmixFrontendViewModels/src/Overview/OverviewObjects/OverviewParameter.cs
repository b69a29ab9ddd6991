/*
 * Carries one row of parameter data for an overview list. All but one member are plain settable
 * properties. The exception is AnalysisMethodDescription, whose getter passes the stored text
 * through the framework extension DescriptionOrNoDescriptionWithoutWhiteSpaces before returning
 * it.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;

#nullable enable

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
	public class OverviewParameter : OverviewObject
	{
		private string _analysisMethodDescription;

		public string Code { get; set; }

		public string Description { get; set; }

		public string AnalysisMethodDescription
		{
			get
			{
				// Each read writes the converted result back into the field. Later reads then
				// apply the extension to that converted text, not to the value last set.
				return _analysisMethodDescription = _analysisMethodDescription.DescriptionOrNoDescriptionWithoutWhiteSpaces();
			}
			set
			{
				_analysisMethodDescription = value;
			}
		}

		public string ExtendedDescription { get; set; }

		public string FolderDisplayValue { get; set; }

		public string DomainSubType { get; set; }

		public bool IsFieldList { get; set; }

		public string UnitType { get; set; }

		public bool UserExpressionStoredHasExpression { get; set; }

		public string UnitDescriptionOrNoDescription { get; set; }

		public string ModifiedByUserName { get; set; }

		public DateTime ModifiedOnLocalTime { get; set; }

		public string CreatedByUserName { get; set; }

		public DateTime CreatedOnLocalTime { get; set; }

		public string DebugValue { get; set; }
	}
}
