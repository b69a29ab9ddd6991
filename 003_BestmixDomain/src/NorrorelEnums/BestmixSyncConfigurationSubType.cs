/*
 * Declares Field and Filter as the subtypes of a sync configuration, in a COM-visible
 * NorrorelDomainSubType with singular and plural default labels and typed lookups hidden from
 * editor completion.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums {
  [ComVisible(true)]
  public class BestmixSyncConfigurationSubType: NorrorelDomainSubType {
    /// <summary>
    /// Each subtype sets ImageName to null, so neither declares an image; unlike the NorrorelEnum
    /// classes nearby, this class has no TranslateToken property.
    /// </summary>
    [DefaultTranslation("Field")]
    [DefaultTranslationPlural("Fields")]
    [ImageName(null)]
    public new static BestmixSyncConfigurationSubType Field;

    [DefaultTranslation("Filter")]
    [DefaultTranslationPlural("Filters")]
    [ImageName(null)]
    public new static BestmixSyncConfigurationSubType Filter;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static BestmixSyncConfigurationSubType GetByName(string name) => GetByName<BestmixSyncConfigurationSubType>(name);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static List<BestmixSyncConfigurationSubType> GetAll() => GetAll<BestmixSyncConfigurationSubType>();
  }
}
