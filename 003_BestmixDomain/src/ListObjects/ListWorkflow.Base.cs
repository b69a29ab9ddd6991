/*
 * Holds the list-level entry for a Workflow, with a domain key built from Code alone and a
 * security key built from FolderId alone. It also keeps an active flag and a sub-type stored as a
 * plain name string. Each setter stores a new value only when it differs from the current one, and
 * only then calls NotifyOfPropertyChange.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Newtonsoft.Json;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListWorkflow : ListObjectWithCodeDescFolder<Workflow>, IHasDomainSubType<BestmixWorkflowType>
    {
        private string _bestmixWorkflowType;

        private bool _isActive;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        public string DomainSubTypeName
        {
            get => _bestmixWorkflowType;
            set
            {
                // The ordinal comparison is case-sensitive, so a change of letter case alone still
                // counts as a change; an unchanged value returns here with no notification.
                if (string.Equals(_bestmixWorkflowType, value, StringComparison.Ordinal)) return;
                _bestmixWorkflowType = value;
                // DomainSubType is looked up from the name on every read, so it is notified
                // together with the name.
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }

        [JsonIgnore] public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                NotifyOfPropertyChange(nameof(IsActive));
            }
        }
    }
}
