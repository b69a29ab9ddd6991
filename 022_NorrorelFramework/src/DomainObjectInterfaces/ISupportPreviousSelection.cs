namespace Norrorel.Framework.DomainObjectInterfaces
{
  /// <summary>
  /// Marks a list type whose multi-select pickers save the checked ids in the user settings and
  /// offer to load that previous selection again.
  /// </summary>
  public interface ISupportPreviousSelection
  {
  }
}
