/*
 * Builds editable rows that pair a form field key, its FormFieldSettingAttribute and the stored
 * FormPropertySetting, and derives from them whether a field is mandatory and whether its
 * availability can be edited. FromSettings maps each stored setting to a key by its property name;
 * the overload that takes an override provider lets that provider replace the attribute for a key.
 * Each row listens to its setting's PropertyChanged and calls Refresh, so computed flags such as
 * IsMandatory are re-read when the user changes IsUserMandatory.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Dtos.TemplateSettings
{
    public class FormPropertySettingRow : PropertyChangedBase
    {
        #region Constructor

        /// <summary>
        /// Setting must be non-null because the subscription dereferences it; the handler keeps
        /// this row referenced for as long as the setting lives.
        /// </summary>
        public FormPropertySettingRow(BestmixFormFieldKey key, FormFieldSettingAttribute keySetting, FormPropertySetting setting)
        {
            Key = key;
            KeySetting = keySetting;
            Setting = setting;

            Setting.PropertyChanged += (sender, args) => Refresh();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Rows come out in collection order, one per setting; domainType and subType default to
        /// null and are passed on unchanged to GetFormFieldSetting.
        /// </summary>
        public static List<FormPropertySettingRow> FromSettings<TFormFieldKey>(FormPropertySettingCollection settings, NorrorelDomainType domainType = null, NorrorelDomainSubType subType = null)
            where TFormFieldKey : BestmixFormFieldKey
        {
            var rows = new List<FormPropertySettingRow>(settings.Count);
            foreach (var setting in settings)
            {
                var key = NorrorelEnum.GetByName<TFormFieldKey>(setting.PropertyName);
                var keySetting = key.GetFormFieldSetting(domainType, subType);

                rows.Add(new FormPropertySettingRow(key, keySetting, setting));
            }
            return rows;
        }

        public static List<FormPropertySettingRow> FromSettings<TFormFieldKey>(FormPropertySettingCollection settings, NorrorelDomainType domainType, NorrorelDomainSubType subType, IRuntimeFormFieldSettingOverrideProvider runtimeOverrideProvider)
            where TFormFieldKey : BestmixFormFieldKey
        {
            var rows = new List<FormPropertySettingRow>(settings.Count);
            foreach (var setting in settings)
            {
                var key = NorrorelEnum.GetByName<TFormFieldKey>(setting.PropertyName);
                var keySetting = key.GetFormFieldSetting(domainType, subType);

                // The provider may be null; the attribute is replaced only when TryOverride
                // returns true, otherwise the static setting is kept.
                if (runtimeOverrideProvider != null && runtimeOverrideProvider.TryOverride(key, keySetting, out var overridden))
                {
                    keySetting = overridden;
                }

                rows.Add(new FormPropertySettingRow(key, keySetting, setting));
            }
            return rows;
        }

        #endregion

        #region Properties

        public BestmixFormFieldKey Key { get; }

        public FormFieldSettingAttribute KeySetting { get; }

        public FormPropertySetting Setting { get; }

        /// <summary>
        /// SystemMandatory makes IsMandatory and IsMandatoryReadonly true regardless of the user's
        /// choice.
        /// </summary>
        public bool IsSystemMandatory => KeySetting.Mandatory == MandatorySetting.SystemMandatory;

        public bool CanBeMandatory => KeySetting.Mandatory == MandatorySetting.Enabled;

        /// <summary>
        /// With Enabled and IsUserMandatory false the field is not mandatory and the choice stays
        /// editable; with any value other than SystemMandatory or Enabled it is neither mandatory
        /// nor editable.
        /// </summary>
        public bool IsMandatory => IsSystemMandatory || (CanBeMandatory && Setting.IsUserMandatory);

        public bool IsMandatoryReadonly => IsSystemMandatory || !CanBeMandatory;

        /// <summary>
        /// DecidedByMandatory locks the field only while it is mandatory; Disabled always locks it.
        /// </summary>
        public bool IsSettingReadOnlyForNew => KeySetting.AvailabilityForNew == AvailabilitySetting.Disabled
                                               || (KeySetting.AvailabilityForNew == AvailabilitySetting.DecidedByMandatory && IsMandatory);

        /// <summary>
        /// Only Disabled counts here; for example DecidedByMandatory on a mandatory field gives
        /// ReadOnlyForNew true but DisabledForNew false.
        /// </summary>
        public bool IsSettingDisabledForNew => KeySetting.AvailabilityForNew == AvailabilitySetting.Disabled;

        /// <summary>
        /// Same rule as for new items, applied to AvailabilityForEdit.
        /// </summary>
        public bool IsSettingReadOnlyForEdit => KeySetting.AvailabilityForEdit == AvailabilitySetting.Disabled
                                                || (KeySetting.AvailabilityForEdit == AvailabilitySetting.DecidedByMandatory && IsMandatory);

        public bool IsSettingDisabledForEdit => KeySetting.AvailabilityForEdit == AvailabilitySetting.Disabled;
        #endregion
    }
}
