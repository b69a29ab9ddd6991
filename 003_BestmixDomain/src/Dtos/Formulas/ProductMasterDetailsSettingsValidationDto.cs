namespace Bestmix.Domain.Dtos.Formulas
{
  using Norrorel.Framework.Core;

  /// <summary>
  /// Result of checking the details settings of a product master, plus the ids and permission flags
  /// involved.
  /// </summary>
  public class ProductMasterDetailsSettingsValidationDto
  {
    /// <summary>
    /// An error is present exactly when ErrorToken is set. Clearing the token clears the error.
    /// </summary>
    public bool HasError
    {
      get { return this.ErrorToken != null; }
    }

    /// <summary>
    /// Using when HasError is true;
    /// In Translation.en-en contains the token, the parameters must be used when filling the token with content.
    /// </summary>
    public TokenWithParameters ErrorToken { get; set; }

    public int ProductMasterFolderId { get; set; }
    public int ProductMasterTemplateId { get; set; }

    /// <summary>
    /// Null when no configuration main id applies.
    /// </summary>
    public int? ConfigurationMainId { get; set; }

    public int? ConfigurationSubId { get; set; }

    public bool HasPermissionOnConfigurationMainId { get; set; }

    public bool HasPermissionOnConfigurationSubId { get; set; }
  }
}
