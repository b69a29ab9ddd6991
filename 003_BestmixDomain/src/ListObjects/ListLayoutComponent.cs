/*
 * Layout component list entry keyed by its code and secured by its folder. It carries a sub-type
 * name that is resolved to a domain sub type and a translated type label on each read. It also
 * holds two layout settings objects, GHS and combination, each raised as a notification only when
 * it is replaced.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    [Serializable]
    public sealed class ListLayoutComponent : ListObjectWithCodeDescFolder<LayoutComponent>, IHasDomainSubType<BestmixLayoutComponentType>, IHasDomainSubType, IPermissionNoneAllowed, ICanBeBlockedBySecurity
    {
        private string domainSubTypeName;

        public string DomainSubTypeName
        {
            get
            {
                return this.domainSubTypeName;
            }

            set
            {
                if (string.Equals(this.domainSubTypeName, value)) return;
                this.domainSubTypeName = value;
                // The property names here are string literals, not nameof, so renaming
                // DomainSubType, TypeName or DomainSubTypeName means updating these strings too.
                this.NotifyOfPropertyChange("DomainSubType");
                this.NotifyOfPropertyChange("TypeName");
                this.NotifyOfPropertyChange("DomainSubTypeName");
            }
        }

        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);
        [JsonIgnore]
        public string TypeName => DomainSubType.TranslateToken.TokenTranslatedValue ?? "";

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        private LayoutSettingsGhs layoutSettingsGhs;
        public LayoutSettingsGhs LayoutSettingsGhs
        {
            get { return layoutSettingsGhs; }
            set
            {
                // object.Equals handles null on either side and uses the type's own equality when
                // it has one. Only assigning a different object raises the notification; changes
                // made inside the existing settings instance never reach this setter.
                if (Equals(layoutSettingsGhs, value)) return;
                layoutSettingsGhs = value;
                NotifyOfPropertyChange(nameof(LayoutSettingsGhs));
            }
        }

        private LayoutSettingsCombination layoutSettingsCombination;
        public LayoutSettingsCombination LayoutSettingsCombination
        {
            get { return layoutSettingsCombination; }
            set
            {
                // Same rule as the GHS settings: a new notification needs a new instance, or one
                // that compares as unequal, to be assigned.
                if (Equals(layoutSettingsCombination, value)) return;
                layoutSettingsCombination = value;
                NotifyOfPropertyChange(nameof(LayoutSettingsCombination));
            }
        }
    }
}
