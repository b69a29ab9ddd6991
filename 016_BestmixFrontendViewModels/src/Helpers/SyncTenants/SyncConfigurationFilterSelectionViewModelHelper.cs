/*
 * Turns stored sync filters into query-definition filters for editing, and turns the per-table
 * filter rows back into filters for saving. Building and splitting are delegated to
 * SyncConfigurationFilterJsonMapper, and validation to SyncConfigurationFilterValidation. Saving
 * builds one filter per table, marks each row's query definition as unchanged, and then converts
 * the whole list into the form used by the plugin.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs.SyncTenants;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Management.SyncTenants;

namespace Bestmix.Frontend.ViewModels.Helpers.SyncTenants;

public static class SyncConfigurationFilterSelectionViewModelHelper
{
	  public static NorrorelObservableCollection<Filter> CreateFiltersForQueryDefinitions( FilterCollection filters )
	  {
	      var createdFilters = SyncConfigurationFilterJsonMapper.CreateFiltersForQueryDefinition( filters.ToList() );

	      // The built filters are split by value before they are wrapped in an observable
	      // collection for binding.
	      var splittedFilters = SyncConfigurationFilterJsonMapper.SplitFilterValues( createdFilters );

	      return new NorrorelObservableCollection<Filter>( splittedFilters );
	  }

	  public static bool ValidateFilters( NorrorelObservableCollection<SyncConfigurationFilterTableViewModel> tableFilters )
	  {
	      return SyncConfigurationFilterValidation.ValidateFiltersBeforeSave( tableFilters );
	  }

	  public static List<Filter> PrepareFiltersForSave( NorrorelObservableCollection<SyncConfigurationFilterTableViewModel> tableFilters )
	  {
	      List<Filter> filters = [];

	      foreach ( var tableFilter in tableFilters )
	      {
	          var filter = SyncConfigurationFilterJsonMapper.CreateFilterConfiguration( tableFilter.SelectedTable, tableFilter.FilterQueryDefinitionViewModel );

	          // Rows are matched by table name, so only one filter exists per table. If two rows
	          // both select table A, the second row's conditions replace the first's.
	          var existingFilter = filters.FirstOrDefault( x => x.Table == tableFilter.SelectedTable );

	          if ( existingFilter == null )
	          {
	              filters.Add( filter );
	          }
	          else
	          {
	              existingFilter.Conditions = filter.Conditions;
	          }

	          // Each row is marked unchanged as soon as it is processed, whether its filter was
	          // added or merged.
	          tableFilter.FilterQueryDefinitionViewModel.SetStateToNoChanges();
	      }

	      filters = SyncConfigurationFilterJsonMapper.CreateFiltersForPlugin( filters );

	      return filters;
	  }
}
