/*
 * Two-value archive filter, all or active, marked ComVisible so script hosts can see it, with
 * typed lookup helpers.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Runtime.InteropServices;

  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;

  /// <summary>
  /// This type is exposed to javascript/visualbasic and therefore this has to be in pascal case
  /// </summary>
  [ComVisible(true)]
  public class BestmixArchiveFilter : NorrorelEnum, IHasTranslateToken
  {
    #region Translatable Properties

    [DefaultTranslation("All")]
    public static BestmixArchiveFilter All;
    [DefaultTranslation("Active")]
    public static BestmixArchiveFilter Active;

    #endregion

    #region Properties

    /// <summary>
    /// EditorBrowsableState.Never hides this member and the static helpers below from editor
    /// completion lists; they stay public and callable from code.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion

    /// <summary>
    /// Typed wrapper over the base GetByName, returning the result as a BestmixArchiveFilter.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static BestmixArchiveFilter GetByName(string name)
    {
      return GetByName<BestmixArchiveFilter>(name);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static List<BestmixArchiveFilter> GetAll()
    {
      return GetAll<BestmixArchiveFilter>();
    }
  }
}
