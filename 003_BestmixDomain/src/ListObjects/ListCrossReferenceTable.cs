using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// Cross reference table object
    /// </summary>
    public sealed class ListCrossReferenceTable : ListObjectWithCodeDescFolder<CrossReferenceTable>, IHasDomainSubType<BestmixCrossReferenceTableType>, IHasDomainSubType
    {
        #region Properties

        /// <summary>
        /// Domain key of cross reference table
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, DomainSubTypeName);

        /// <summary>
        /// Security depends on folder only, whereas the domain key also includes the sub type.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        #endregion

        #region IHasDomainSubType

        /// <summary>
        /// Part of DomainKey, so two tables with the same code but different sub types get
        /// different keys.
        /// </summary>
        private string _domainSubTypeName;
        public string DomainSubTypeName
        {
            get => _domainSubTypeName;
            // DomainKey must be re-notified here because it is built from this name.
            set =>
                SetProperty(ref _domainSubTypeName, value,
                    name => NotifyOfPropertyChange(nameof(DomainKey)),
                    name => NotifyOfPropertyChange(nameof(DomainSubType)),
                    name => NotifyOfPropertyChange(nameof(DomainSubTypeName)));
        }

        /// <summary>
        /// Domain sub type of cross reference table
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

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
