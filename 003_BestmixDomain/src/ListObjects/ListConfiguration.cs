/*
 * Holds one configuration entry in a list, keyed by Code plus an optional owning user, and
 * classifies it by up to seven type names stored as plain strings. Each name has a typed lookup
 * property, and all seven together resolve to a single composed type through
 * BestmixConfigurationComposedType.GetByTypes. Because every lookup property is computed on read,
 * each name setter raises change notifications for the derived properties that read it.
 * DomainType2Name and DomainType3Name are second names for SubDomainTypeName and
 * OverlayDomainTypeName and share their backing fields.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// Both keys include UserId, so two entries with the same Code stay distinct when they belong
    /// to different users or when one is public.
    /// </summary>
    [Serializable]
    public sealed class ListConfiguration : ListObjectWithCodeDescFolder<Configuration>, IHasIsPrivate, IHasConfigurationComposedTypeName
    {
        /// <summary>
        /// Key value for addressing the ListObject. From OverwritableObject. Returns a string concatenation of Code.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, UserId);

        /// <summary>
        /// Key value for addressing privileges to one ListObject. From OverwritableObject. Returns FolderId.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, UserId);

        /// <summary>
        /// A null value makes the entry public; any value, including 0, makes it private to that
        /// user.
        /// </summary>
        private int? userId;
        public int? UserId
        {
            get => userId;
            set
            {
                if (userId == value) return;
                userId = value;
                // DomainKey and SecurityKey are built from UserId, so they are announced as
                // changed together with IsPrivate and IsPublic.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("SecurityKey");
                NotifyOfPropertyChange("IsPrivate");
                NotifyOfPropertyChange("IsPublic");
                NotifyOfPropertyChange("UserId");
            }
        }

        /// <summary>
        /// Only HasValue is tested, so the numeric value of the user id plays no part here.
        /// </summary>
        [JsonIgnore]
        public bool IsPrivate => UserId.HasValue;

        [JsonIgnore]
        public bool IsPublic => !IsPrivate;

        /// <summary>
        /// Combines the configuration type, the five domain type names and the custom type name;
        /// when GetByTypes finds no match the result is null rather than an exception.
        /// </summary>
        [JsonIgnore]
        public string ConfigurationComposedTypeName =>
            BestmixConfigurationComposedType.GetByTypes(ConfigurationTypeName, DomainTypeName, DomainType2Name, DomainType3Name, DomainType4Name, DomainType5Name, CustomTypeName)?.Name;

        /// <summary>
        /// Resolves on every read from the composed name, so it follows any change to the seven
        /// underlying names without cached state.
        /// </summary>
        [JsonIgnore]
        public BestmixConfigurationComposedType ConfigurationComposedType => BestmixConfigurationComposedType.GetByName(ConfigurationComposedTypeName);

        private string configurationTypeName;
        public string ConfigurationTypeName
        {
            get => configurationTypeName;
            set
            {
                // Ordinal comparison means a change in letter case counts as a new value and
                // raises notifications, while assigning null over null raises none.
                if (String.Equals(configurationTypeName, value, StringComparison.Ordinal)) return;
                configurationTypeName = value;
                // The composed name and composed type depend on this value, so they are announced
                // before the property itself.
                NotifyOfPropertyChange("ConfigurationComposedTypeName");
                NotifyOfPropertyChange("ConfigurationComposedType");
                NotifyOfPropertyChange("ConfigurationType");
                NotifyOfPropertyChange("ConfigurationTypeName");
            }
        }

        /// <summary>
        /// Looked up by name on every read; the stored string is the only persisted state.
        /// </summary>
        [JsonIgnore]
        public BestmixConfigurationType ConfigurationType => BestmixConfigurationType.GetByName(ConfigurationTypeName);

        private string domainTypeName;
        public string DomainTypeName
        {
            get => domainTypeName;
            set
            {
                if (String.Equals(domainTypeName, value, StringComparison.Ordinal)) return;
                domainTypeName = value;
                NotifyOfPropertyChange("ConfigurationComposedTypeName");
                NotifyOfPropertyChange("ConfigurationComposedType");
                NotifyOfPropertyChange("DomainType");
                NotifyOfPropertyChange("DomainTypeName");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

        /// <summary>
        /// Shares its value with DomainType2Name, and both property names are raised when it
        /// changes.
        /// </summary>
        private string subDomainTypeName;

        public string SubDomainTypeName
        {
            get => subDomainTypeName;
            set
            {
                if (String.Equals(subDomainTypeName, value, StringComparison.Ordinal)) return;
                subDomainTypeName = value;
                // Bindings to the alias DomainType2Name are refreshed here because the alias reads
                // this same field.
                NotifyOfPropertyChange("DomainType2Name");
                NotifyOfPropertyChange("ConfigurationComposedTypeName");
                NotifyOfPropertyChange("ConfigurationComposedType");
                NotifyOfPropertyChange("DomainType2");
                NotifyOfPropertyChange("SubDomainTypeName");
            }
        }

        /// <summary>
        /// Has no field of its own; reading returns SubDomainTypeName and writing goes through that
        /// property's setter.
        /// </summary>
        public string DomainType2Name
        {
            get => SubDomainTypeName;
            set
            {
                // Compares against the current value through the getter, so an unchanged value
                // stops before the inner setter runs and nothing is raised.
                if (String.Equals(DomainType2Name, value, StringComparison.Ordinal)) return;
                SubDomainTypeName = value;
                NotifyOfPropertyChange("ConfigurationComposedTypeName");
                NotifyOfPropertyChange("ConfigurationComposedType");
                NotifyOfPropertyChange("DomainType2Name");
            }
        }

        /// <summary>
        /// Reads SubDomainTypeName directly, which gives the same result as reading the alias.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType2 => NorrorelDomainType.GetByName(SubDomainTypeName);

        /// <summary>
        /// Stored once and exposed again as DomainType3Name; both names are serialized because
        /// neither carries JsonIgnore, and both write the same field when read back.
        /// </summary>
        private string overlayDomainTypeName;
        public string OverlayDomainTypeName
        {
            get => overlayDomainTypeName;
            set
            {
                if (String.Equals(overlayDomainTypeName, value, StringComparison.Ordinal)) return;
                overlayDomainTypeName = value;
                NotifyOfPropertyChange("DomainType3Name");
                NotifyOfPropertyChange("ConfigurationComposedTypeName");
                NotifyOfPropertyChange("ConfigurationComposedType");
                NotifyOfPropertyChange("DomainType3");
                NotifyOfPropertyChange("OverlayDomainTypeName");
            }
        }

        /// <summary>
        /// Works like DomainType2Name: the inner OverlayDomainTypeName setter raises its own
        /// notifications, then the composed properties and this name are raised a second time.
        /// </summary>
        public string DomainType3Name
        {
            get => OverlayDomainTypeName;
            set
            {
                if (String.Equals(DomainType3Name, value, StringComparison.Ordinal)) return;
                OverlayDomainTypeName = value;
                NotifyOfPropertyChange("ConfigurationComposedTypeName");
                NotifyOfPropertyChange("ConfigurationComposedType");
                NotifyOfPropertyChange("DomainType3Name");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType3 => NorrorelDomainType.GetByName(OverlayDomainTypeName);

        /// <summary>
        /// The fourth and fifth domain names have no alias and follow the same pattern as
        /// DomainTypeName.
        /// </summary>
        private string domainType4Name;
        public string DomainType4Name
        {
            get => domainType4Name;
            set
            {
                if (String.Equals(domainType4Name, value, StringComparison.Ordinal)) return;
                domainType4Name = value;
                NotifyOfPropertyChange("ConfigurationComposedTypeName");
                NotifyOfPropertyChange("ConfigurationComposedType");
                NotifyOfPropertyChange("DomainType4");
                NotifyOfPropertyChange("DomainType4Name");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType4 => NorrorelDomainType.GetByName(DomainType4Name);

        private string domainType5Name;
        public string DomainType5Name
        {
            get => domainType5Name;
            set
            {
                if (String.Equals(domainType5Name, value, StringComparison.Ordinal)) return;
                domainType5Name = value;
                NotifyOfPropertyChange("ConfigurationComposedTypeName");
                NotifyOfPropertyChange("ConfigurationComposedType");
                NotifyOfPropertyChange("DomainType5");
                NotifyOfPropertyChange("DomainType5Name");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType5 => NorrorelDomainType.GetByName(DomainType5Name);

        /// <summary>
        /// Takes part in the composed type lookup like the domain names, but resolves to
        /// BestmixConfigurationCustomType instead of a domain type.
        /// </summary>
        private string customTypeName;
        public string CustomTypeName
        {
            get => customTypeName;
            set
            {
                if (String.Equals(customTypeName, value, StringComparison.Ordinal)) return;
                customTypeName = value;
                NotifyOfPropertyChange("ConfigurationComposedTypeName");
                NotifyOfPropertyChange("ConfigurationComposedType");
                NotifyOfPropertyChange("CustomType");
                NotifyOfPropertyChange("CustomTypeName");
            }
        }

        /// <summary>
        /// Looked up by name on each read, so an empty or unknown CustomTypeName gives whatever
        /// GetByName returns for it.
        /// </summary>
        [JsonIgnore]
        public BestmixConfigurationCustomType CustomType => BestmixConfigurationCustomType.GetByName(CustomTypeName);
    }
}
