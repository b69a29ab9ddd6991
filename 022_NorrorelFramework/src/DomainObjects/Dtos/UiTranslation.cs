namespace Norrorel.Framework.DomainObjects.Dtos
{
  /// <summary>
  /// Translation Dto for translations that are Ui only.
  /// </summary>
  public class UiTranslation
  {
    /// <summary>
    /// TokenCode identifies the entry; Value and Tooltip are the texts shown for it.
    /// </summary>
    public string TokenCode { get; set; }
    public string Value { get; set; }
    public string Tooltip { get; set; }
  }
}
