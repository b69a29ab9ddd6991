using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Attributes;

namespace Bestmix.Frontend.ViewModels.Interfaces;

/// <summary>
/// Provides runtime overrides for form field settings.
/// </summary>
public interface IRuntimeFormFieldSettingOverrideProvider
{
    /// <summary>
    /// Optionally overrides the FormFieldSettingAttribute for one specific field.
    /// Return false to keep original attribute.
    /// </summary>
    bool TryOverride(BestmixFormFieldKey key, FormFieldSettingAttribute original, out FormFieldSettingAttribute overridden);
}
