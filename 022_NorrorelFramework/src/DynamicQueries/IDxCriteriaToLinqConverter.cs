namespace Norrorel.Framework.DynamicQueries;

/// <summary>
/// Implementations of this interface convert DevExpress or any other
/// criteria to expressions that can be used with the dynamic linq api of 
/// libraries as llblgenpro (the library used in Norrorel Framework) and System.Linq.Dynamic.Core
/// </summary>
public interface IDxCriteriaToLinqConverter
{
  /// <summary>
  /// Takes criteria text and returns a dynamic LINQ expression string.
  /// </summary>
  string ConvertToLinq(string dxCriteria);
}
