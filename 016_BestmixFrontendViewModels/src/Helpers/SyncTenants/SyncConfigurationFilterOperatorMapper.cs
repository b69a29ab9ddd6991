/*
 * Supplies the default filter operator names, Contains for strings and IsIn for foreign keys, and
 * replaces a missing operator name with the matching default.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

namespace Bestmix.Frontend.ViewModels.Helpers.SyncTenants;

internal static class SyncConfigurationFilterOperatorMapper
{
	  public static string DefaultStringOperatorName
	  {
	      get { return StringFilterOperator.Contains.Name; }
	  }

	  public static string DefaultForeignKeyOperatorName
	  {
	      get { return ForeignKeyFilterOperator.IsIn.Name; }
	  }

	  /// <summary>
	  /// Null, empty or whitespace names become the default; any other text is returned unchanged
	  /// and is not checked against known operators.
	  /// </summary>
	  public static string NormalizeStringOperator( string operatorName )
	  {
	      return string.IsNullOrWhiteSpace( operatorName ) ? DefaultStringOperatorName : operatorName;
	  }

	  public static string NormalizeForeignKeyOperator( string operatorName )
	  {
	      return string.IsNullOrWhiteSpace( operatorName ) ? DefaultForeignKeyOperatorName : operatorName;
	  }
}
