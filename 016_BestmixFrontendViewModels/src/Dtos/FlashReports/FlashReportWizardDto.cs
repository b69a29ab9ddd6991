/*
 * Holds the choices gathered by a flash report wizard for list objects of type TList: the selected
 * entity ids, an entity filter, a flash report filter and a selected key.
 */
using System.Collections.Generic;

using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos.FlashReports
{
	public class FlashReportWizardDto<TList>
		where TList : class, IListObject
	{
		public FlashReportWizardDto(List<int> selectedEntityIds, INorrorelFilter entityFilter, INorrorelFilter flashReportFilter, string selectedNstKey)
		{
			// A null id list becomes an empty one, so SelectedEntityIds is non-null after
			// construction. The filters and the key are stored as given, even when null.
			SelectedEntityIds = selectedEntityIds ?? new List<int>();
			EntityFilter = entityFilter;
			FlashReportFilter = flashReportFilter;
			SelectedNstKey = selectedNstKey;
		}

		public List<int> SelectedEntityIds { get; set; }
		public INorrorelFilter EntityFilter { get; set; }
		public INorrorelFilter FlashReportFilter { get; set; }
		public string SelectedNstKey { get; set; }
	}
}
