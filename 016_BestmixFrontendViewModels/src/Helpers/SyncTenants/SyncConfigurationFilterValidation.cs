/*
 * Validates per-table sync filter rows before saving. Each row's filter group is validated first,
 * and its error token is written back to the row so it can be shown. A row that has duplicate
 * conditions receives a custom error.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Management.SyncTenants;

namespace Bestmix.Frontend.ViewModels.Helpers.SyncTenants;

public static class SyncConfigurationFilterValidation
{
	  public static bool ValidateFiltersBeforeSave( NorrorelObservableCollection<SyncConfigurationFilterTableViewModel> tableFilters )
	  {
	      // Returns on the first failing row, so rows after it are neither checked nor given error
	      // tokens.
	      foreach ( var tabFilter in tableFilters )
	      {
	          if ( !IsFilterGroupValid( tabFilter ) )
	          {
	              return false;
	          }

	          if ( SyncConfigurationFilterJsonMapper.HasFilterDuplicateConditions( tabFilter.SelectedTable, tabFilter.FilterQueryDefinitionViewModel ) )
	          {
	              tabFilter.FilterQueryDefinitionViewModel.SetCustomError( BestmixToken.ErrMsg_SyncFilterDuplicateClausesNotAllowed );

	              return false;
	          }

	          // A row with no clauses or groups is marked unchanged, so an empty filter does not
	          // count as a pending edit.
	          if ( !tabFilter.FilterQueryDefinitionViewModel.FilterGroup.FilterClauseOrGroupCollection.Any() )
	          {
	              tabFilter.FilterQueryDefinitionViewModel.SetStateToNoChanges();
	          }
	      }

	      return true;
	  }

	  /// <summary>
	  /// Runs validation on the group first, because HasErrors and ErrorMessageToken are read
	  /// afterwards; returns null when the group is valid.
	  /// </summary>
	  public static NorrorelTranslateToken? ValidateFilterGroup( FilterGroupViewModel filterGroup )
	  {
	      filterGroup.Validate();

	      return filterGroup.HasErrors ? filterGroup.ErrorMessageToken : null;
	  }

	  private static bool IsFilterGroupValid( SyncConfigurationFilterTableViewModel tabFilter )
	  {
	      var validationError = ValidateFilterGroup( tabFilter.FilterQueryDefinitionViewModel.FilterGroup );

	      // Assigned even when the result is null, which clears an error left from an earlier
	      // attempt.
	      tabFilter.FilterQueryDefinitionViewModel.ErrorMessageToken = validationError;

	      return validationError == null;
	  }
}
