/*
 * Decides whether a form field is shown in new or edit forms, or is mandatory, by combining the
 * system setting derived from the field key with the user's stored setting found under the key's
 * Name. Each method returns false when no stored setting exists, even if the system marks the
 * field mandatory. Otherwise, being system mandatory or user mandatory makes a field both visible
 * and mandatory, and only when neither holds does the specific visibility flag decide.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Attributes;

namespace Bestmix.Domain.Blobs;

public class FormPropertySettingCollection : BlobValueCollection<FormPropertySetting>
{
    public bool IsPropertyVisibleForNew(BestmixFormFieldKey formFieldKey, NorrorelDomainType? domainType = null,
        NorrorelDomainSubType? domainSubType = null)
    {
        var systemSetting = formFieldKey.GetFormFieldSetting(domainType, domainSubType);
        var setting = GetByDomainKey(formFieldKey.Name);
        // Example: a stored setting with IsVisibleNew false but IsUserMandatory true yields true,
        // because a mandatory field must appear on the new form.
        return setting is not null &&
               (systemSetting.Mandatory == MandatorySetting.SystemMandatory || setting.IsUserMandatory ||
                setting.IsVisibleNew);
    }
    
    public bool IsPropertyVisibleForEdit(BestmixFormFieldKey formFieldKey, NorrorelDomainType? domainType = null,
        NorrorelDomainSubType? domainSubType = null)
    {
        var systemSetting = formFieldKey.GetFormFieldSetting(domainType, domainSubType);
        var setting = GetByDomainKey(formFieldKey.Name);
        // Same rule as for new forms, with IsVisibleEdit in place of IsVisibleNew.
        return setting is not null &&
               (systemSetting.Mandatory == MandatorySetting.SystemMandatory || setting.IsUserMandatory ||
                setting.IsVisibleEdit);
    }
    
    public bool IsPropertyMandatory(BestmixFormFieldKey formFieldKey, NorrorelDomainType? domainType = null,
        NorrorelDomainSubType? domainSubType = null)
    {
        var systemSetting = formFieldKey.GetFormFieldSetting(domainType, domainSubType);
        var setting = GetByDomainKey(formFieldKey.Name);
        // Visibility flags play no part here; only system or user mandatory status counts, still
        // gated on a stored setting existing.
        return setting is not null &&
               (systemSetting.Mandatory == MandatorySetting.SystemMandatory || setting.IsUserMandatory);
    }
}
