using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// Contract template object
    /// </summary>
    public sealed class ListContractTemplate : ListObjectWithCodeDescFolder<ContractTemplate>, IHasDomainSubType<BestmixContractSubType>, IHasDomainSubType, IPermissionNoneAllowed, ICanBeBlockedBySecurity
    {
        #region Properties

        /// <summary>
        /// Domain key of contract template
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Unlike contracts, the template's security key depends only on the folder.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        /// <summary>
        /// Null means the template is not tied to a site.
        /// </summary>
        private int? _siteId;
        public int? SiteId
        {
            get => _siteId;
            set => SetProperty(ref _siteId, value);
        }

        private int? _statusId;
        public int? StatusId
        {
            get => _statusId;
            set => SetProperty(ref _statusId, value);
        }

        #endregion

        #region IHasDomainSubType

        /// <summary>
        /// Domain sub type of contract template
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        private string _domainSubTypeName;
        public string DomainSubTypeName
        {
            get => _domainSubTypeName;
            // DomainSubType is looked up by this name and must be re-notified on change.
            set => SetProperty(ref _domainSubTypeName, value,
                name => NotifyOfPropertyChange(nameof(DomainSubType)),
                name => NotifyOfPropertyChange(nameof(DomainSubTypeName)));
        }

        #endregion

        #region IPermissionNoneAllowed

        /// <summary>
        /// True only when the Create flag is set in Permission; other flags do not grant it.
        /// </summary>
        [JsonIgnore]
        public bool HasCreatePermission => Permission.HasFlag(EntityPermission.Create);

        #endregion

        #region Property setters

        /// <summary>
        /// Stores the value and notifies the calling property, unless the value is unchanged.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value)) return;
            field = value;
            NotifyOfPropertyChange(propertyName);
        }

        /// <summary>
        /// Stores the value and runs the given notifications in order, unless the value is
        /// unchanged.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, params Action<string>[] notifications)
        {
            SetProperty(ref field, value, null, notifications);
        }

        /// <summary>
        /// Stores the value, runs afterChange, then the given notifications in order, unless the
        /// value is unchanged.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, Action afterChange, params Action<string>[] notifications)
        {
            if (Equals(field, value)) return;
            field = value;
            afterChange?.Invoke();
            foreach (var notification in notifications)
            {
                notification(null);
            }
        }

        /// <summary>
        /// For a property stored elsewhere: runs the setter, then the given notifications, unless
        /// the value equals the current one.
        /// </summary>
        private void SetProperty<T>(T currentValue, T value, Action setter, params Action[] notifications)
        {
            if (Equals(currentValue, value)) return;
            setter();
            foreach (var notification in notifications)
            {
                notification();
            }
        }

        #endregion
    }
}
