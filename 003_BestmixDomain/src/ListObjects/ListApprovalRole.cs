/*
 * List entry for an approval role that keeps two subtype names as strings and exposes each one
 * resolved by name: the domain subtype through NorrorelDomainSubType and the approval-role subtype
 * through NorrorelEnum. Setters skip strings that are ordinal-equal and notify the resolved
 * property together with the name. Keys come from Code and FolderId.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListApprovalRole : ListObjectWithCodeDescFolder<ApprovalRole>, IHasDomainSubType<BestmixApprovalRoleType>
    {
        #region Fields

        private string? _domainSubTypeName;
        private string? _subTypeName;

        #endregion

        #region Properties

        [Newtonsoft.Json.JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [Newtonsoft.Json.JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        public string? DomainSubTypeName
        {
            get => _domainSubTypeName;
            set
            {
                if(string.Equals(_domainSubTypeName, value, StringComparison.Ordinal)) return;

                _domainSubTypeName = value;
                // DomainSubType is derived from this name, so it is notified too and bindings
                // re-read it.
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        public string? SubTypeName
        {
            get => _subTypeName;
            set
            {
                if (string.Equals(_subTypeName, value, StringComparison.Ordinal)) return;

                _subTypeName = value;
                NotifyOfPropertyChange(nameof(SubType));
                NotifyOfPropertyChange(nameof(SubTypeName));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public BestmixApprovalRoleSubType SubType => NorrorelEnum.GetByName<BestmixApprovalRoleSubType>(SubTypeName);

        #endregion
    }
}
