/*
 * Adds per-domain-type display settings to form field keys. Initialize must run before any lookup,
 * because it creates SettingsByDomainType. It reads the field's FormFieldSetting attributes into
 * that dictionary and merges each attribute's extra field names into
 * AlsoApplyCheckedForFieldNames. Each setting is keyed by its domain type name, by a composite of
 * domain type and subtype, or by the general key. GetFormFieldSetting then picks one setting per
 * key, and GetAllForDomainType runs it over every key of a subclass.
 */
using Norrorel.Framework.NorrorelEnums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Attributes;

namespace Bestmix.Domain.NorrorelEnums.FormFieldKeys
{
    public class BestmixFormFieldKey : NorrorelFormFieldKey
    {
        /// <summary>
        /// Dictionary key for settings whose attribute names no domain type, and the fallback for
        /// every lookup.
        /// </summary>
        private const string GeneralKey = "General";
        /// <summary>
        /// Contains info about how to display the field.
        /// Key is domainType (optionally combined with domainSubType) or GeneralKey (in case of no specific domainType)
        /// </summary>
        public Dictionary<string, FormFieldSettingAttribute> SettingsByDomainType;

        /// <summary>
        /// Field names gathered from all of this key's setting attributes, without duplicates, in
        /// first-seen order.
        /// </summary>
        public List<string> AlsoApplyCheckedForFieldNames { get; set; } = new();


        /// <summary>
        /// A subtype only counts together with a domain type. With domain type A and subtype B the
        /// lookup tries "A_ST_B", and if that yields null it goes straight to the general key,
        /// never to "A" alone.
        /// </summary>
        public FormFieldSettingAttribute GetFormFieldSetting(NorrorelDomainType domainType = null, NorrorelDomainSubType domainSubType = null)
        {
            FormFieldSettingAttribute result = null;
            if (domainType != null) //{DomainObject}.null
            {
                var key = domainType.Name;
                if (domainSubType != null) //{DomainObject}.{DomainSubType}
                {
                    key = DomainTypeKeyToDomainTypeWithSubTypeKey(key, domainSubType.Name);
                }
                result = SettingsByDomainType.GetValueForKey(key);
            }
            result ??= SettingsByDomainType.GetValueForKey(GeneralKey);

            return result;
        }

        /// <summary>
        /// A key is left out when it has neither a matching setting nor a general setting.
        /// </summary>
        public static Dictionary<TKeyEnum, FormFieldSettingAttribute> GetAllForDomainType<TKeyEnum>(NorrorelDomainType domainType = null, NorrorelDomainSubType domainSubType = null)
            where TKeyEnum : BestmixFormFieldKey
        {
            var result = new Dictionary<TKeyEnum, FormFieldSettingAttribute>();
            foreach (var key in NorrorelEnum.GetAll<TKeyEnum>())
            {
                var setting = key.GetFormFieldSetting(domainType, domainSubType);
                if (setting != null)
                {
                    result.Add(key, setting);
                }
            }

            return result;
        }

        /// <summary>
        /// Matches on the property named by the key's RepresentsProperty. SingleOrDefault returns
        /// null when no key matches and throws when more than one does.
        /// </summary>
        public static TKeyEnum GetByPropertyName<TKeyEnum>(string propertyName)
            where TKeyEnum : BestmixFormFieldKey
        {
            return NorrorelEnum.GetAll<TKeyEnum>().SingleOrDefault(x => x.RepresentsProperty.PropertyName == propertyName);
        }

        public override void Initialize(FieldInfo field)
        {
            base.Initialize(field);

            var settings = field.GetCustomAttributes<FormFieldSettingAttribute>().ToList();
            SettingsByDomainType = new Dictionary<string, FormFieldSettingAttribute>();
            // Seeded with the names already in the list, so the merge below appends each name only
            // once.
            var alsoApplyCheckedForFieldNames = new HashSet<string>(AlsoApplyCheckedForFieldNames);
            foreach (var setting in settings)
            {
                var key = setting.DomainTypeName ?? GeneralKey;
                if (setting.DomainSubTypeName != null)
                {
                    if (setting.DomainTypeName == null)
                    {
                        throw new InvalidOperationException("Can not have a DomainSubTypeName without a DomainTypeName.");
                    }
                    key = DomainTypeKeyToDomainTypeWithSubTypeKey(key, setting.DomainSubTypeName);
                }

                // Dictionary.Add throws if two attributes on the same field resolve to the same
                // key.
                SettingsByDomainType.Add(key, setting);

                setting.AlsoApplyCheckedForFieldNames.ForEach(fn =>
                {
                    if (alsoApplyCheckedForFieldNames.Add(fn))
                    {
                        AlsoApplyCheckedForFieldNames.Add(fn);
                    }
                });
            }
        }

        private static string DomainTypeKeyToDomainTypeWithSubTypeKey(string domainTypeKey, string domainSubTypeName)
        {
            return domainTypeKey + "_ST_" + domainSubTypeName;
        }

    }
}
