/*
 * Recomputes, for each filter row, which table groups it may still choose, so that no two rows
 * offer a group another row has already taken.
 */
using Norrorel.Framework.Core;
using Bestmix.Frontend.ViewModels.Management.SyncTenants;

namespace Bestmix.Frontend.ViewModels.Helpers.SyncTenants;

public static class SyncConfigurationTableGroupAvailabilityHelper
{
	  public static void Refresh( NorrorelObservableCollection<string> tableGroups, NorrorelObservableCollection<SyncConfigurationFilterTableViewModel> tableFilters )
	  {
	      // Blank selections are left out, so rows with no table selected do not hide any group.
	      var selectedGroups = new HashSet<string>( tableFilters.Select( x => x.SelectedTable ).Where( x => !string.IsNullOrWhiteSpace( x ) ) );

	      foreach ( var tableFilter in tableFilters )
	      {
	          // Example: groups A, B and C with rows selecting A and nothing; the first row gets
	          // A, B, C and the second gets B, C.
	          var availableGroups = tableGroups
	              .Where( group => !selectedGroups.Contains( group ) || group == tableFilter.SelectedTable )
	              .ToList();

	          // If the selected table is no longer in tableGroups, it is put first in the list so
	          // the row's current selection stays available.
	          if ( !string.IsNullOrWhiteSpace( tableFilter.SelectedTable ) && !availableGroups.Contains( tableFilter.SelectedTable ) )
	          {
	              availableGroups.Insert( 0, tableFilter.SelectedTable );
	          }

	          tableFilter.AvailableTables = availableGroups;
	      }
	  }
}
